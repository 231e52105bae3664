/*
 * Turns controller variable names into ASAP2 identifiers by string rewriting alone. ASAP2Ident is
 * the core step: it trims the name, replaces each disallowed character with an underscore, and
 * prefixes an underscore when the result starts with a digit or equals an entry in ASAP2Keywords.
 * EnumArrayElementName resolves a row value and a column value to enum item names through the
 * VarDec's two headers, passes both names through ASAP2Ident, and joins them to the variable's
 * name with dots. BitfieldBitName joins two names with a dot, untouched. The only shared state is
 * the public static keyword array, which ASAP2Ident reads on every call, and no call order is
 * required.
 */
using System;
using System.Text.RegularExpressions;

using LorlaVex.TDB.DataModel;

namespace LorlaVex.ASAP2
{
    /// <summary>
    /// Naming rules that turn controller variable names into valid ASAP2 identifiers.
    /// </summary>
    public static class Rules
    {
        /// <summary>
        /// Reserved words; an identifier equal to one of these gets a leading underscore in
        /// ASAP2Ident. The match is case-sensitive.
        /// </summary>
        public static string[] ASAP2Keywords = new string[] { 
            "/begin", 
            "/end",
            "A2ML",
            "ABSOLUTE",
            "ADDR_EPK", 
            "ADDRESS_MAPPING", 
            "ALIGNMENT_FLOAT32_IEEE", 
            "ALIGNMENT_FLOAT64_IEEE", 
            "ALIGNMENT_BYTE", 
            "ALIGNMENT_LONG", 
            "ALIGNMENT_WORD", 
            "ALTERNATE_CURVES", 
            "ALTERNATE_WITH_X", 
            "ALTERNATE_WITH_Y", 
            "ANNOTATION", 
            "ANNOTATION_LABEL", 
            "ANNOTATION_ORIGIN", 
            "ANNOTATION_TEXT", 
            "ARRAY_SIZE", 
            "ASAP2_VERSION", 
            "ASCII", 
            "AXIS_DESCR", 
            "AXIS_PTS", 
            "AXIS_PTS_Z", 
            "AXIS_PTS_REF", 
            "AXIS_PTS_X", 
            "AXIS_PTS_Y", 
            "AXIS_RESCALE_X", 
            "AXIS_RESCALE_Y", 
            "AXIS_RESCALE_Z",
            "BIG_ENDIAN",
            "BIT_MASK", 
            "BIT_OPERATION", 
            "BYTE", 
            "BYTE_ORDER",
            "CALIBRATION", 
            "CALIBRATION_ACCESS", 
            "CALIBRATION_HANDLE", 
            "CALIBRATION_METHOD", 
            "CALIBRATION_VARIABLES", 
            "CHARACTERISTIC", 
            "CHECKSUM", 
            "CODE",
            "COEFFS",
            "COLUMN_DIR", 
            "COM_AXIS", 
            "COMPARISON_QUANTITY", 
            "COMPU_METHOD", 
            "COMPU_TAB", 
            "COMPU_TAB_REF", 
            "COMPU_VTAB", 
            "COMPU_VTAB_RANGE",
            "CPU_TYPE", 
            "CUBOID", 
            "CURVE", 
            "CURVE_AXIS", 
            "CURVE_AXIS_REF", 
            "CUSTOMER", 
            "CUSTOMER_NO", 
            "DATA", 
            "DATA_SIZE", 
            "DEF_CHARACTERISTIC",
            "DEFAULT_VALUE",
            "DEPENDENT_CHARACTERISTIC",
            "DEPOSIT",
            "DERIVED", 
            "DIFFERENCE",
            "DIRECT",
            "DISPLAY_IDENTIFIER",
            "DIST_OP_X", 
            "DIST_OP_Y", 
            "DIST_OP_Z", 
            "DP_BLOB",
            "ECU", 
            "ECU_ADDRESS", 
            "ECU_ADDRESS_EXTENSION", 
            "ECU_CALIBRATION_OFFSET", 
            "EEPROM",
            "EPK", 
            "EPROM", 
            "ERROR_MASK", 
            "EVENT_GROUP", 
            "EXCLUDE_FROM_FLASH", 
            "EXTENDED_LIMITS",
            "EXTENDED_SI",
            "EXTERN", 
            "FIX_AXIS", 
            "FIX_AXIS_PAR", 
            "FIX_AXIS_PAR_DIST", 
            "FIX_AXIS_PAR_LIST", 
            "FIX_NO_AXIS_PTS_X", 
            "FIX_NO_AXIS_PTS_Y", 
            "FIX_NO_AXIS_PTS_Z", 
            "FLASH", 
            "FLOAT32_IEEE", 
            "FLOAT64_IEEE", 
            "FNC_VALUES", 
            "FORM", 
            "FORMAT", 
            "FORMULA", 
            "FORMULA_INV", 
            "FRAME", 
            "FRAME_MEASUREMENT", 
            "FUNCTION", 
            "FUNCTION_LIST", 
            "FUNCTION_VERSION", 
            "GROUP", 
            "GUARD_RAILS", 
            "HEADER", 
            "IDENTIFICATION", 
            "IF_DATA", 
            "INDEX_DECR", 
            "INDEX_INCR", 
            "INTERN", 
            "KP_BLOB", 
            "LITTLE_ENDIAN", 
            "LONG", 
            "MAP", 
            "MAP_LIST", 
            "MATRIX_DIM", 
            "MAX_GRAD", 
            "MAX_REFRESH", 
            "MEASUREMENT",
            "MEMORY_LAYOUT",
            "MEMORY_SEGMENT",
            "MOD_COMMON",
            "MOD_PAR", 
            "MODULE", 
            "MON_DECREASE", 
            "MON_INCREASE", 
            "MONOTONY",
            "MSB_FIRST",
            "MSB_LAST",
            "MULTIPLEX",
            "NO_AXIS_PTS_X",
            "NO_AXIS_PTS_Y",
            "NO_AXIS_PTS_Z",
            "NO_CALIBRATION",
            "NO_INPUT_QUANTITY",
            "NO_OF_INTERFACES",
            "NO_RESCALE_X", 
            "NO_RESCALE_Y", 
            "NO_RESCALE_Z", 
            "NOT_IN_MCD_SYSTEM", 
            "NUMBER", 
            "NUMERIC", 
            "OFFLINE_CALIBRATION", 
            "OFFLINE_DATA", 
            "OFFSET_X", 
            "OFFSET_Y", 
            "OFFSET_Z",
            "PA_BLOB",
            "PBYTE", 
            "PHONE_NO", 
            "PLONG", 
            "PRG_CODE", 
            "PRG_DATA", 
            "PRG_RESERVED", 
            "PROJECT", 
            "PROJECT_NO",
            "PWORD", 
            "QP_BLOB", 
            "RAM", 
            "RASTER", 
            "RAT_FUNC", 
            "READ_ONLY", 
            "READ_WRITE", 
            "RECORD_LAYOUT",
            "REF_CHARACTERISTIC", 
            "REF_MEASUREMENT", 
            "REF_MEMORY_SEGMENT", 
            "REF_UNIT", 
            "REGISTER", 
            "RESERVED", 
            "RIGHT_SHIFT", 
            "RIP_ADDR_W", 
            "RIP_ADDR_X", 
            "RIP_ADDR_Y", 
            "RIP_ADDR_Z", 
            "ROM", 
            "ROOT", 
            "ROW_DIR",
            "S_REC_LAYOUT",
            "SBYTE", 
            "SEED_KEY", 
            "SERAM",
            "SHIFT_OP_X", 
            "SHIFT_OP_Y", 
            "SHIFT_OP_Z", 
            "SI_EXPONENTS", 
            "SIGN_EXTEND", 
            "SLONG", 
            "SOURCE", 
            "SRC_ADDR_X", 
            "SRC_ADDR_Y", 
            "SRC_ADDR_Z", 
            "STD_AXIS",
            "STRICT_DECREASE", 
            "STRICT_INCREASE", 
            "SUPPLIER", 
            "SWORD", 
            "SYSTEM_CONSTANT", 
            "TAB_INTP", 
            "TAB_NOINTP", 
            "TAB_VERB", 
            "TP_BLOB", 
            "UBYTE", 
            "ULONG", 
            "UNIT", 
            "UNIT_CONVERSION", 
            "USER", 
            "USER_RIGHTS", 
            "UWORD", 
            "VAL_BLK", 
            "VALUE", 
            "VAR_ADDRESS", 
            "VAR_CHARACTERISTIC", 
            "VAR_CRITERION", 
            "VAR_FORBIDDEN_COMB", 
            "VAR_MEASUREMENT",
            "VAR_NAMING", 
            "VAR_SELECTION_CHARACTERISTIC", 
            "VAR_SEPARATOR", 
            "VARIABLES", 
            "VARIANT_CODING", 
            "VERSION", 
            "VIRTUAL", 
            "VIRTUAL_CHARACTERISTIC", 
            "WORD",
        };

        /// <summary>
        /// Example: ("Flags", "Bit3") gives "Flags.Bit3". Neither part is sanitised.
        /// </summary>
        public static string BitfieldBitName(
            string dataStoreName,
            string bitName)
        {
            // This is plain concatenation, and C# string concatenation treats a null operand as
            // empty, so (null, "Bit3") gives ".Bit3" rather than throwing.
            return dataStoreName + "." + bitName;
        }

        /// <summary>
        /// Looks up the row and column enum names for the given values. A value with no matching
        /// item leaves the lookup null, so the .Name access throws.
        /// </summary>
        public static string EnumArrayElementName(
            VarDec source,
            int instance,
            int field)
        {
            // Array.Find scans the row items in order and returns the first whose Value equals
            // instance, so if two items share a value the earlier item's name is used; a null
            // Items array makes Array.Find throw ArgumentNullException.
            var instanceName = Array.Find(
                source.RowHeader.EnumDef.Items,
                nv => nv.Value == instance);

            // The column lookup runs the same way but against ColHeader and the field value, and
            // it does not depend on the row lookup. Only the two item names are sanitised below;
            // source.Name is used as given, so a name "my-tbl" keeps its hyphen in the result.
            var fieldName = Array.Find(
                source.ColHeader.EnumDef.Items,
                nv => nv.Value == field);

            // Example: name "Tbl", row item "Cyl 1", column item "Gain" gives "Tbl.Cyl_1.Gain".
            return source.Name
                + "." + ASAP2Ident(instanceName.Name)
                + "." + ASAP2Ident(fieldName.Name);
        }

        /// <summary>
        /// Throws on null, and on input that is empty after trimming, because ident[0] is read.
        /// </summary>
        public static string ASAP2Ident(string source)
        {
            // Every character other than letters, digits, '.', '[' and ']' becomes '_'; e.g. " a-b
            // c " becomes "a_b_c".
            var ident = Regex.Replace(
                source.Trim(), @"[^a-zA-Z0-9\.\[\]]", "_");
            // A leading digit or an exact keyword match is prefixed with '_': "2x" gives "_2x" and
            // "MAP" gives "_MAP".
            if (char.IsDigit(ident[0])
                || Array.IndexOf(ASAP2Keywords, ident) >= 0)
            {
                // The underscore is added at most once, and no keyword in the list starts with
                // '_', so the prefixed result can never itself equal a keyword. The check runs on
                // the already rewritten string, so " MAP " first trims to "MAP" and then becomes
                // "_MAP". After the replacement only ASCII letters, digits, '.', '[' and ']'
                // remain, so char.IsDigit here can only see the digits 0-9.
                ident = '_' + ident;
            }
            // '.', '[' and ']' survive unchanged and are not treated as a leading digit, so
            // "a.b[2]" comes back as it is and ".5" stays ".5" with no prefix.
            return ident;
        }
    }
}
