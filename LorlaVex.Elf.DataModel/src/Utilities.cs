/*
 * Parses the number strings found in address attributes and elements into UInt64.
 */
using System;

namespace LorlaVex.Elf.DataModel
{
    public static class Utilities
    {
        /// <summary>
        /// A 0x prefix in either case selects hex, so "0X1F" gives 31. Text containing a dot is
        /// parsed with NumberStyles.Number, so "16.00" gives 16 where '.' is the decimal separator.
        /// Null text, a bare "0x", negative text or a nonzero fraction all throw.
        /// </summary>
        public static UInt64 ParseNumber(string value)
        {
            // numbers will either be in hex format (0xXXXXXX) or base 10
            if (value.ToLower().StartsWith("0x"))
            {
                return UInt64.Parse(value.Substring(2),System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                if (value.Contains("."))
                    return UInt64.Parse(value, System.Globalization.NumberStyles.Number);
                else
                    return UInt64.Parse(value);
            }
        }
    }
}
