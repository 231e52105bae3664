namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// DWARF debugging information entry tags (DW_TAG_*) the reader acts on.
    /// </summary>
    public enum EntryTag : uint
    {
        /// <summary>
        /// These values are the tag codes as stored in the debug data. Renumbering one would stop
        /// entries of that tag from matching.
        /// </summary>
        DW_TAG_array_type = 0x01,
        DW_TAG_enumeration_type = 0x04,
        DW_TAG_formal_parameter = 0x05,
        DW_TAG_lexical_block = 0x0b,
        DW_TAG_member = 0x0d,
        DW_TAG_pointer_type = 0x0f,
        DW_TAG_reference_type = 0x10,
        DW_TAG_compilation_unit = 0x11,
        DW_TAG_string_type = 0x12,
        DW_TAG_structure_type = 0x13,
        DW_TAG_subroutine_type = 0x15,
        DW_TAG_typedef = 0x16,
        DW_TAG_union_type = 0x17,
        DW_TAG_subrange_type = 0x21,
        DW_TAG_base_type = 0x24,
        DW_TAG_const_type = 0x26,
        DW_TAG_enumerator = 0x28,
        DW_TAG_subprogram = 0x2e,
        DW_TAG_variable = 0x34,
        DW_TAG_volatile_type = 0x35,
        DW_TAG_unspecified_type = 0x3b,

        // TI vendor tags (user range from 0x4080)
        DW_TAG_ti_assign_type = 0x4082,
        DW_TAG_ti_restrict_type = 0x4084,
        DW_TAG_ti_shared_type = 0x4086,
        DW_TAG_ti_cregister_type = 0x4087,
        DW_TAG_ti_register_type = 0x4088
    }

    /// <summary>
    /// DWARF attribute names (DW_AT_*) the reader looks up.
    /// </summary>
    public enum Attribute : ushort
    {
        /// <summary>
        /// Attribute codes are compared as read from the abbreviation table. The ushort base holds
        /// every code listed here.
        /// </summary>
        DW_AT_location = 0x02,
        DW_AT_name = 0x03,
        DW_AT_byte_size = 0x0b,
        DW_AT_bit_offset = 0x0c,
        DW_AT_bit_size = 0x0d,
        DW_AT_low_pc = 0x11,
        DW_AT_high_pc = 0x12,
        DW_AT_language = 0x13,
        DW_AT_comp_dir = 0x1b,
        DW_AT_const_value = 0x1c,
        DW_AT_lower_bound = 0x22,
        DW_AT_producer = 0x25,
        DW_AT_stride_size = 0x2e,
        DW_AT_upper_bound = 0x2f,
        DW_AT_data_member_location = 0x38,
        DW_AT_declaration = 0x3c,
        DW_AT_type = 0x49
    }

    /// <summary>
    /// DWARF attribute value encodings (DW_FORM_*), DWARF 2 to 4.
    /// </summary>
    public enum AttributeForm : uint
    {
        DW_FORM_addr = 0x01,
        DW_FORM_block2 = 0x03,
        DW_FORM_block4 = 0x04,
        DW_FORM_data2 = 0x05,
        DW_FORM_data4 = 0x06,
        DW_FORM_data8 = 0x07,
        DW_FORM_string = 0x08,
        DW_FORM_block = 0x09,
        DW_FORM_block1 = 0x0a,
        DW_FORM_data1 = 0x0b,
        DW_FORM_flag = 0x0c,
        DW_FORM_sdata = 0x0d,
        /// <summary>
        /// The value is an offset into .debug_str, not inline text.
        /// </summary>
        DW_FORM_strp = 0x0e,
        DW_FORM_udata = 0x0f,
        /// <summary>
        /// An offset from the start of .debug_info. The ref1 to ref8 forms below are offsets from
        /// the start of the current compilation unit.
        /// </summary>
        DW_FORM_ref_addr = 0x10,
        DW_FORM_ref1 = 0x11,
        DW_FORM_ref2 = 0x12,
        DW_FORM_ref4 = 0x13,
        DW_FORM_ref8 = 0x14,
        /// <summary>
        /// These three forms come from DWARF 4. flag_present carries no data bytes; its presence
        /// alone means true.
        /// </summary>
        DW_FORM_sec_offset = 0x17,
        DW_FORM_exprloc = 0x18,
        DW_FORM_flag_present = 0x19
    }

    /// <summary>
    /// Source languages (DW_LANG_*) of a compilation unit.
    /// </summary>
    public enum Language : ushort
    {
        /// <summary>
        /// Only the C dialects are listed; the compilation unit's language attribute holds one of
        /// these codes.
        /// </summary>
        DW_LANG_C89 = 0x0001,
        DW_LANG_C = 0x0002,
        DW_LANG_C99 = 0x000c,
        DW_LANG_C11 = 0x001d
    }

    /// <summary>
    /// Location expression operations (DW_OP_*) the reader decodes.
    /// </summary>
    public enum LocationOpCode : byte
    {
        /// <summary>
        /// DW_OP_addr is followed by a target-sized address. DW_OP_plus_uconst is followed by a
        /// ULEB128 constant, as used in member offsets.
        /// </summary>
        DW_OP_addr = 0x03,
        DW_OP_plus_uconst = 0x23
    }
}
