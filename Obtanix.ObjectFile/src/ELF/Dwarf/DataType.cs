/*
 * Wraps a DWARF base type, given by encoding and byte size, and reads its values as strings. A
 * static table maps each supported pair, packed into one int by DataTypeHash, to a reader method.
 * The constructor rejects pairs not in the table, and ReadValueFrom looks the reader up again on
 * every call. CalculateArrayAddress turns element indices into an address using the element size.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf
{
    public enum DataTypeEncodings
    {
        Invalid,
        Float,
        SignedInteger,
        UnsignedInteger
    };

    internal class DataType : IDataType
    {
        private delegate string ReadElementDelegate(ObjectFileStream inStream);
        /// <summary>
        /// Keyed by DataTypeHash. The supported pairs are 1-byte chars and integers, 2- and 4-byte
        /// integers, and 4-byte floats.
        /// </summary>
        private static readonly IDictionary<int, ReadElementDelegate> ReadElementDelegates;

        private int _byteSize;
        private AbbreviationAttribute.BaseTypeEncodings _encoding;
        private string _typeName = string.Empty;



        static DataType()
        {
            ReadElementDelegates = new SortedList<int, ReadElementDelegate>();

            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed_char, 1), ReadSignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned_char, 1), ReadUnsignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, 1), ReadSignedInteger8);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned, 1), ReadUnsignedInteger8);

            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, 2), ReadSignedInteger16);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned, 2), ReadUnsignedInteger16);

            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, 4), ReadSignedInteger32);
            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned, 4), ReadUnsignedInteger32);

            ReadElementDelegates.Add(DataTypeHash(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_float, 4), ReadSingle);
        }



        public DataType(AbbreviationAttribute.BaseTypeEncodings encoding, int byteSize, string name)
        {
            // Unsupported pairs fail here rather than later in ReadValueFrom.
            int hash = DataTypeHash(encoding, byteSize);
            if (!ReadElementDelegates.ContainsKey(hash))
                throw new System.NotImplementedException(encoding.ToString() + " " + byteSize + " not supported");

            _encoding = encoding;
            _byteSize = byteSize;
            _typeName = name;
        }

        public uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
        {
            // This assumes the array is always last dimension major
            int offsetIndex = 0;
            // Each index is scaled by the product of all later dimension sizes. For example,
            // dimensions [3, 4], indices [2, 1] and 2-byte elements give 2*4 + 1*1 = 9 elements,
            // so the address is arrayAddress + 18.
            for (int index = arrayElementIndices.Length - 1; index >= 0; index--)
            {
                int dimensionSize = 1;
                for (int dimIndex = index + 1; dimIndex < dimensionSizes.Length; dimIndex++)
                {
                    dimensionSize *= dimensionSizes[dimIndex];
                }
                offsetIndex += arrayElementIndices[index] * dimensionSize;
            }

            // The uint cast truncates the sum to 32 bits.
            return (uint)(arrayAddress + _byteSize * offsetIndex);
        }

        public DataTypeEncodings DataTypeEncoding
        {
            get
            {
                // Char encodings fold into the integer categories, and any other encoding gives
                // Invalid.
                switch (_encoding)
                {
                    // Numeric encoding handler
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_float:
                        return DataTypeEncodings.Float;
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed:
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed_char:
                        return DataTypeEncodings.SignedInteger;
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned:
                    case AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned_char:
                        return DataTypeEncodings.UnsignedInteger;
                    default:
                        return DataTypeEncodings.Invalid;
                }
            }
        }

        public int BitCount
        {
            get { return _byteSize * 8; }
        }

        public string TypeName
        {
            set { _typeName = value; }
        }

        /// <summary>
        /// Setting SizeInBytes or Encoding to a pair not in the table makes ReadValueFrom throw
        /// KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public int SizeInBytes
        {
            get { return _byteSize; }
            set { _byteSize = value; }
        }

        public AbbreviationAttribute.BaseTypeEncodings Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        public string ReadValueFrom(ObjectFileStream inStream)
        {
            // Reads one value at the stream's current position.
            ReadElementDelegate readElement = ReadElementDelegates[DataTypeHash(_encoding, _byteSize)];
            return readElement(inStream);
        }

        private static int DataTypeHash(AbbreviationAttribute.BaseTypeEncodings encoding, int byteSize)
        {
            // Packs the encoding above the low eight bits, so pairs stay distinct while byteSize
            // is below 256. For example, encoding 5 with size 4 gives 5*256 + 4 = 1284.
            return ((int)encoding << 8) + byteSize; 
        }

        private static string ReadSignedInteger8(ObjectFileStream inStream)
        {
            // The readers differ only in how the bytes are interpreted, and each returns the
            // number formatted with ToString.
            return inStream.ReadSignedByte().ToString();
        }

        private static string ReadUnsignedInteger8(ObjectFileStream inStream)
        {
            return inStream.ReadByte().ToString();
        }

        private static string ReadSignedInteger16(ObjectFileStream inStream)
        {
            return inStream.ReadInteger16().ToString();
        }

        private static string ReadUnsignedInteger16(ObjectFileStream inStream)
        {
            return inStream.ReadUnsignedInteger16().ToString();
        }

        private static string ReadSignedInteger32(ObjectFileStream inStream)
        {
            return inStream.ReadInteger32().ToString();
        }

        private static string ReadUnsignedInteger32(ObjectFileStream inStream)
        {
            return inStream.ReadUnsignedInteger32().ToString();
        }

        private static string ReadSingle(ObjectFileStream inStream)
        {
            // ToString uses the current culture, so the decimal separator can differ between
            // machines.
            return inStream.ReadSingle().ToString();
        }
    }
}
