namespace Obtanix.ObjectFile.Coff
{
    /// <summary>
    /// Implements a symbol table entry containing an aux entry for an array. If byte array is null a default 18
    /// byte array is created and used. 
    /// </summary>
    /// <remarks>
    /// Each symbol table entry is 18 bytes long, and is composed of 2 consequetive byte arrays.  The
    /// first byte array contains the information for the symbol. The second byte array is 18 bytes
    /// long polymorphically handled here. Each symbol table entry may have zero to one auxillary reference. 
    /// Note that the default contents of the second byte array non-null is irrelavant as the StorageClass and Type
    /// fields should be used to determine if the reference is valid. 
    /// </remarks>
    public class AuxArrayEntry : SymbolAuxEntry
    {
        /// <summary>
        /// Constructs an Aux Array Entry.
        /// </summary>
        public AuxArrayEntry() : base() { }
        /// <summary>
        /// Constructs an Aux Array Entry with preinitialized byte stream.
        /// </summary>
        public AuxArrayEntry(byte[] auxEntryStream) : base(auxEntryStream) { }

        /// <summary>
        /// Gets the array dimmension count.
        /// </summary>
        public int ArrayDimensionCount
        {
            // Counts dimensions from the first until a zero or negative one; at most four are
            // stored, so the count is 0 to 4.
            get
            {
                int dimmensionCount = 0;
                int dimension  = 0;
                do
                {
                    dimension  = GetArrayDimension(dimmensionCount + 1);
                    if (dimension  > 0) dimmensionCount++;
                }
                while (dimension   > 0);
                return dimmensionCount;
            }
        }
        /// <summary>
        /// Gets the array of array dimension ints. 
        /// </summary>
        public int[] ArrayDimensions
        {
            get
            {
                // The count is recomputed here, so the aux bytes are scanned twice per call.
                int[] dimensions = new int[ArrayDimensionCount];
                for (int i = 0; i < dimensions.Length; i++) dimensions[i] = GetArrayDimension(i + 1);
                return dimensions;
            }
        }

        /// <summary>
        /// Gets the size of the array in bytes.
        /// </summary>
        public short ArraySize
        {
            get
            {
                // The array size is a 16-bit value at byte offset 6 of the aux entry.
                return SymbolTableEntryInputStream.ExtractInt16(_auxEntryStream, 6);
            }
        }
        /// <summary>
        /// Gets the Nth array dimension. 
        /// </summary>
        public short GetArrayDimension(int dimNum)
        {
            // Dimension numbers outside 1 to 4 return 0, which also ends the count loop above.
            if ((dimNum <= 0) || (dimNum > 4)) return 0;
            // Dimensions are 16-bit values from byte 8 on. Example: dimension 3 sits at offset 8 +
            // 2 * 2 = 12.
            return SymbolTableEntryInputStream.ExtractInt16(_auxEntryStream, 8 + 2 * (dimNum - 1));
        }

    }
}
