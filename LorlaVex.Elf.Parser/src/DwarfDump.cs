/*
 * Turns vendor-range DWARF attribute and tag codes into display names, and holds the hooks that
 * DwarfReaderV2 calls as it walks compilation unit headers, attributes and abbreviation starts.
 * Both name methods are pure switches: each listed code returns a fixed name, and any other code
 * falls back to a generated hex name. The three dump hooks have empty bodies, so calling them
 * changes no parser state.
 */
using System;

namespace LorlaVex.Elf.Parser
{
    public partial class DwarfReaderV2
    {
        public static class DwarfDump
        {
            /// <summary>
            /// The offset passed in is the header's start relative to the beginning of .debug_info,
            /// not a file offset.
            /// </summary>
            public static void DumpCompilationUnitHeader(CompilationUnitHeader header, uint offset)
            {
            }

            /// <summary>
            /// The offset is where the attribute's value begins, relative to the .debug_info start.
            /// </summary>
            public static void DumpAttribute(AttributeEntry attribute, uint offset)
            {
            }

            public static String FormVendorSpecificAttributeName(uint attribute)
            {
                // The switch's default covers every unlisted code, so this empty value is always
                // replaced and never returned.
                string stringValue = string.Empty;

                // Refer to the linux "source/include/linux/dwarf.h" for these items
                switch (attribute)
                {
                    // SGI/MIPS Extensions
                    case 0x2001:
                        // One code carries two vendor names, so both are returned rather than
                        // choosing one.
                        stringValue = "DW_AT_MIPS_fde or DW_AT_HP_unmodifiable";
                        break;

                    case 0x2003:
                        stringValue = "DW_AT_MIPS_tail_loop_begin";
                        break;

                    case 0x2004:
                        stringValue = "DW_AT_MIPS_epilog_begin";
                        break;

                    case 0x2005:
                        stringValue = "DW_AT_MIPS_loop_unroll_factor";
                        break;

                    case 0x2006:
                        stringValue = "DW_AT_MIPS_software_pipeline_depth";
                        break;

                    case 0x2007:
                        stringValue = "DW_AT_MIPS_linkage_name";
                        break;

                    case 0x2008:
                        stringValue = "DW_AT_MIPS_stride";
                        break;

                    case 0x2009:
                        stringValue = "DW_AT_MIPS_abstract_name";
                        break;

                    case 0x200a:
                        stringValue = "DW_AT_MIPS_clone_origin";
                        break;

                    case 0x200b:
                        stringValue = "DW_AT_MIPS_has_inlines";
                        break;

                    // HP Extensions
                    case 0x2014:
                        stringValue = "DW_AT_HP_opt_level";
                        break;


                    // GNU extensions
                    case 0x2111:
                        stringValue = "DW_AT_GNU_call_site_value";
                        break;

                    case 0x2115:
                        stringValue = "DW_AT_GNU_tail_call";
                        break;

                    case 0x2116:
                        stringValue = "DW_AT_GNU_all_tail_call_sites";
                        break;

                    case 0x2117:
                        stringValue = "DW_AT_GNU_all_call_sites";
                        break;

                    case 0x2137:
                        stringValue = "DW_AT_GNU_locviews";
                        break;
                    case 0x2138:
                        stringValue = "DW_AT_GNU_entry_view";
                        break;

                    default:
                        // The x format gives lowercase hex with no prefix or padding, so 0x2abc
                        // yields "VendorSpecific_2abc".
                        stringValue = String.Format("VendorSpecific_{0:x}", attribute);
                        break;
                }

                return stringValue;
            }

            /// <summary>
            /// The reader passes its entry-stack depth as the first argument (0 for the root entry)
            /// and the entry's .debug_info-relative offset as the second.
            /// </summary>
            public static void DumpAbbrevStart(uint compilationUnitIndex, uint compilationUnitPosition, uint abbrevIndex, uint dwTag)
            {
            }

            public static String FormVendorSpecificTagName(uint dwTag)
            {
                string stringValue = string.Empty;
                switch (dwTag)
                {
                    // These two user codes get a label that repeats the raw value instead of a
                    // symbolic name.
                    case 0x4080:
                        stringValue = "User TAG value: 0x4080";
                        break;

                    case 0x4082:
                        stringValue = "User TAG value: 0x4082";
                        break;

                    case 0x4109:
                        stringValue = "DW_TAG_GNU_call_site";
                        break;

                    case 0x410a:
                        stringValue = "DW_TAG_GNU_call_site_parameter";
                        break;

                    default:
                        // Uses the same format as attribute names, so a tag and an attribute with
                        // equal codes print identical text.
                        stringValue = String.Format("VendorSpecific_{0:x}", dwTag);
                        break;
                }

                return stringValue;
            }
        }
    }
}
