/*
 * Reads one ELF32 section header: ten 32-bit fields in the standard header order. It then answers
 * questions about the section, mapping a memory address inside it to a file position and reporting
 * its file extent. The second constructor also resolves the section's name through a string table,
 * so the name stays empty when the first constructor is used on its own.
 */
namespace Obtanix.ObjectFile.ELF
{
    internal class ElfSectionHeader
    {
        public enum SectionTypes : uint
        {
            ProgramBits = 0x1,
            SymbolTable = 0x2,
            StringTable = 0x3,
            NoBits = 0x8
        }
        public ElfSectionHeader(ObjectFileStream inStream)
        {
            _sectionNameIndex = inStream.ReadUnsignedInteger32();
            _sectionType = inStream.ReadUnsignedInteger32();
            _flags = inStream.ReadUnsignedInteger32();
            _sectionAddress = inStream.ReadUnsignedInteger32();
            _sectionOffset = inStream.ReadUnsignedInteger32();
            _sectionSize = inStream.ReadUnsignedInteger32();
            _sectionHeaderLink = inStream.ReadUnsignedInteger32();
            _info = inStream.ReadUnsignedInteger32();
            _addressAlignment = inStream.ReadUnsignedInteger32();
            _sectionEntrySize = inStream.ReadUnsignedInteger32();
        }
        public ElfSectionHeader(ObjectFileStream inStream, ElfStringTable stringTable)
            : this(inStream)
        {
            _sectionName = stringTable.StringAt(_sectionNameIndex);
        }
        #region Properties
        public string Name
        {
            get { return _sectionName; }
        }
        public uint SectionBeginOffset
        {
            get { return _sectionOffset; }
        }
        /// <summary>
        /// Offset one past the last byte of the section in the file.
        /// </summary>
        public uint SectionEndOffset
        {
            get { return _sectionOffset + _sectionSize; }
        }
        public SectionTypes SectionType
        {
            get { return (SectionTypes)_sectionType; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// The range is half-open: a section at 0x1000 of size 0x10 contains 0x100F but not 0x1010.
        /// </summary>
        public bool SectionContains(uint address)
        {
            return (address >= _sectionAddress) && (address < (_sectionAddress + _sectionSize));
        }
        /// <summary>
        /// NoBits sections occupy no file space, so they have no value to read. The stream position
        /// is saved and restored, so the caller's read position is unchanged.
        /// </summary>
        private string ValueAt(uint address, Dwarf.DataType dataType, ObjectFileStream stream)
        {
            if (SectionType == SectionTypes.NoBits) return null;
            long position = stream.Position;
            stream.Position = GetStreamPositionOf(address);
            string result = dataType.ReadValueFrom(stream);
            stream.Position = position;
            return result;
        }
        /// <summary>
        /// Throws ArgumentException for an address outside the section. For example, address 0x1010
        /// in a section at 0x1000 with file offset 0x200 maps to position 0x210.
        /// </summary>
        public long GetStreamPositionOf(uint address)
        {
            if (!SectionContains(address))
                throw new System.ArgumentException();
            return _sectionOffset + address - _sectionAddress;
        }

        #endregion Methods
        #region Instance Variables 
        private readonly uint _sectionNameIndex;
        private readonly string _sectionName = string.Empty;
        private readonly uint _sectionType;
        private readonly uint _flags;
        private readonly uint _sectionAddress;
        private readonly uint _sectionOffset;
        private readonly uint _sectionSize;
        private readonly uint _sectionHeaderLink;
        private readonly uint _info;
        private readonly uint _addressAlignment;
        private readonly uint _sectionEntrySize;
        #endregion
    }



}
