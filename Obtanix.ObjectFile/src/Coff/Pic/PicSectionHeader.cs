namespace Obtanix.ObjectFile.Coff.Pic
{
    /// <summary>
    ///     Section header used by PIC coff files. 
    /// </summary>
    /// 
    public class PicSectionHeader : SectionHeader
    {
        /// <summary>
        /// Constructs a pic pcoff section header
        /// </summary>
        /// <param name="name">Name of the section being constructed.</param>
        /// <param name="inputStream">Open coff file.</param> 
        public PicSectionHeader(string name, CoffFileInputStream inputStream)
            : base(name, inputStream)
        { }
  
       /// <summary>
       /// Gets the offfset into the file where data is located for a given parameter. 
       /// </summary>
       /// <param name="parameterAddress">Address of teh parameter.</param>
       /// <returns>Absolute file offset where data is located. </returns>
        public override int GetDataOffset(int parameterAddress)
        {
            // Maps a parameter address to a file offset by its distance from the section's
            // physical start. Example: physical 0x100, offset 0x400, parameter 0x10A gives 0x40A.
            // No range check is made here.
            return parameterAddress - _physicalAddress + _offset;
        }

      
        /// <summary>
        /// PIC section headers store this field in one byte, not the wider field of the base
        /// layout.
        /// </summary>
        public override int ReadReserved(CoffFileInputStream inputStream)
        {
            return inputStream.ReadInteger8();
        }
        /// <summary>
        /// Reads the relocation.
        /// </summary>
        public override int ReadRelocation(CoffFileInputStream inputStream)
        {
            // The relocation count is read as an unsigned 16-bit value, so it is never negative.
            return inputStream.ReadUnsignedInteger16();
        }
        /// <summary>
        /// Reads the line number entry count. 
        /// </summary>
        public override int ReadLineNumberEntryCount(CoffFileInputStream inputStream)
        {
            // Line number entry count is unsigned 16-bit, range 0 to 65535.
            return inputStream.ReadUnsignedInteger16();
        }
        /// <summary>
        /// Reads the flags.
        /// </summary>
        /// <param name="inputStream">Open coff file.</param>
        public override int ReadFlags(CoffFileInputStream inputStream )
        {
            // Flags are 16 bits wide in the PIC layout.
            return inputStream.ReadUnsignedInteger16();
        }
        /// <summary>
        /// Reads the memory page number.
        /// </summary>
        public override int ReadMemoryPageNumber(CoffFileInputStream inputStream)
        {
            // The memory page number takes one byte, so the read order of the header fields must
            // stay as the base constructor calls them.
            return inputStream.ReadInteger8();
        }

    }
}
