using System;

namespace LorlaVex.TDB.DataModel
{
    public static class Utilities
    {
        /// <summary>
        /// Size in bytes of one element of the given type; unlisted types count as one byte.
        /// </summary>
        public static uint SizeOfTypeID(TypeID type)
        {
            switch (type)
            {
                case TypeID.UInt16:
                case TypeID.Int16:
                case TypeID.WordHex:
                case TypeID.Fixed16:
                    return 2;
                case TypeID.Uint24:
                    return 3;
                case TypeID.UInt32:
                case TypeID.Int32:
                case TypeID.Float:
                case TypeID.Fixed:
                    return 4;
                case TypeID.Double:
                case TypeID.TextArray:
                case TypeID.IntegerArray:
                    return 8;
            }
            return 1;
        }

        /// <summary>
        /// Accepts "0x" or "0X" followed by hex digits, otherwise a base-10 number.
        /// </summary>
        public static uint ParseNumber(string value)
        {
            if (value.ToLower().StartsWith("0x"))
            {
                return UInt32.Parse(value.Substring(2), System.Globalization.NumberStyles.HexNumber);
            }
            return UInt32.Parse(value);
        }
    }
}
