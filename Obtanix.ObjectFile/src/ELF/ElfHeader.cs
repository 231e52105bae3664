/*
 * Reads the header and section headers of a 32-bit ELF executable, then walks the DWARF
 * .debug_info section to report entries to a listener. The constructor sets the stream's byte
 * order and loads every section header with its name. ParseDebugInfo reads compilation units one
 * after another, and each built entry gets this object so it can call ValueAt, which reads a value
 * at an address.
 */
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF
{
	internal class ElfHeader : IElfHeader
    {
        private const uint FS_ELF_IDENTIFIER = 0x7F454C46; // First byte 0x7F then "ELF"
		private const ushort EXECUTABLE = 2;
		private const uint SUPPORTED_ELF_VERSION = 1;
                
		private uint _versionId;
        private ushort _stringTableSectionHeaderIndex;
        private ushort _sectionHeaderCount;
        private ushort _sectionHeaderSize;
        private uint _sectionHeaderTableOffset;
        private readonly ObjectFileStream _objStream;
        private readonly List<ElfSectionHeader> _sectionHeaders = new List<ElfSectionHeader>();

		public ElfHeader(ObjectFileStream inStream)
		{
            _objStream = inStream;

			MsbByteEncoder msbEncoder = new MsbByteEncoder(inStream.Stream);
            // The identifier is read big-endian whatever the file's byte order, so it compares
            // against 0x7F454C46 as written.
            uint identifier = msbEncoder.ReadUnsignedInteger32();
			// Byte 4 (class) is skipped, byte 5 gives the data encoding, and the last ten
			// identification bytes are skipped, ending at offset 16.
			inStream.SkipBytes(1);
            byte byteOrder = msbEncoder.ReadByte();
	        inStream.SkipBytes(10);
			// Big-endian files switch the stream to the MSB encoder; otherwise the stream keeps
			// the encoder it was created with.
			if ((byte)ByteOrder.MSB == byteOrder)
			{
				inStream.ByteEncoder = msbEncoder;
			}

			ushort fileType = inStream.ReadUnsignedInteger16();
			// Skips the machine field. The file must be an executable (type 2) with ELF version 1,
			// or a FormatException is thrown.
			inStream.SkipBytes(2);
			_versionId = inStream.ReadUnsignedInteger32();
			if (identifier != FS_ELF_IDENTIFIER || fileType != EXECUTABLE || _versionId != SUPPORTED_ELF_VERSION)
            {
				throw new FormatException();
            }
			inStream.SkipBytes(8); //Skip 8 bytes of Program Header, only Section coding is supported
			_sectionHeaderTableOffset = inStream.ReadUnsignedInteger32();
			// Skips the flags, header size, program header entry size and program header count
			// (4+2+2+2 bytes).
			inStream.SkipBytes(10);
			_sectionHeaderSize = inStream.ReadUnsignedInteger16();
			_sectionHeaderCount = inStream.ReadUnsignedInteger16();
			_stringTableSectionHeaderIndex = inStream.ReadUnsignedInteger16();

			ReadSectionHeaders(inStream);
		}

		public void ParseDebugInfo(IObjectFileParserListener listener)
		{
            DebugAbbrevSection abbrevSection = new DebugAbbrevSection(_objStream, GetSectionHeaderByName(".debug_abbrev"));

            ElfSectionHeader infoSection = GetSectionHeaderByName(".debug_info");
            StringSectionHeader stringSection = new StringSectionHeader(_objStream, GetSectionHeaderByName(".debug_str"));

            // Units are read back to back until the stream reaches the end of .debug_info.
            _objStream.Seek(infoSection.SectionBeginOffset);
            while (_objStream.Position < infoSection.SectionEndOffset)
            {
                ParseCompilationUnit(abbrevSection, stringSection, listener);
            }
		}

        public string ValueAt(uint address, DataType dataType)
        {
            foreach (ElfSectionHeader sectionHeader in _sectionHeaders)
            {
                if (sectionHeader.SectionContains(address))
                {
                    // NoBits sections such as .bss take no file bytes, so there is no value to
                    // read.
                    if (sectionHeader.SectionType == ElfSectionHeader.SectionTypes.NoBits)
                    {
                        return null; // No backing in file for this section
                    }

                    // Saving and restoring the position matters because callers can be partway
                    // through reading .debug_info.
                    long currentPosition = _objStream.Position;
                    _objStream.Position = sectionHeader.GetStreamPositionOf(address);

                    string value = dataType.ReadValueFrom(_objStream);

                    _objStream.Position = currentPosition;

                    return value;
                }
            }
            throw new ArgumentException("invalid address");
        }


        private void ParseCompilationUnit(DebugAbbrevSection abbrevSection, StringSectionHeader stringSection, IObjectFileParserListener listener)
        {
            long startOfHeader = _objStream.Position;
            // The unit length counts the bytes after itself, so the end is taken from the position
            // just after reading it.
            uint unitLength = _objStream.ReadUnsignedInteger32();
            long endOfCompileUnit = _objStream.Position + unitLength;
            _objStream.ReadUnsignedInteger16(); // uint16_t version;  Discarded
            uint abbreviationOffset = _objStream.ReadUnsignedInteger32();
            _objStream.SkipBytes(1); // uint8_t pointerSize; // Only supports 32-bit targets

            // The first entry must be the compile unit. Its name, with dots doubled, prefixes
            // every later entry, e.g. main.c gives main..c.
            CompileUnitCompilationEntry compUnit = abbrevSection.CreateCompilationEntry(_objStream, startOfHeader, abbreviationOffset, stringSection, new LEB128Value(_objStream, false)) as CompileUnitCompilationEntry;
            if (compUnit == null)
            {
                throw new FormatException("Missing compile unit debug entry in compilation unit.");
            }

            while (_objStream.Position < endOfCompileUnit)
            {
                LEB128Value abbreviationCode = new LEB128Value(_objStream, false);
                // Empty abbreviation codes are skipped without building an entry.
                if (!abbreviationCode.IsEmpty)
                {
                    CompilationEntry entry = abbrevSection.CreateCompilationEntry(_objStream, startOfHeader, abbreviationOffset, stringSection, abbreviationCode);
                    if (entry != null)
                    {
                        string compilationUnitName = compUnit.Name.Replace(".", "..") + ".";
                        entry.Build(compilationUnitName, listener, this);
                    }
                }
            }
        }

        private void ReadSectionHeaders(ObjectFileStream inStream)
        {
            // Read the section header string section first.
            inStream.Seek(_stringTableSectionHeaderIndex * _sectionHeaderSize + _sectionHeaderTableOffset);
            ElfSectionHeader nameStringSectionHeader = new ElfSectionHeader(inStream);
            ElfStringTable stringTable = new ElfStringTable(inStream, nameStringSectionHeader);

            inStream.Seek(_sectionHeaderTableOffset); // Reset to first header
            for (int i = 0; i < _sectionHeaderCount; i++)
            {
                ElfSectionHeader header = new ElfSectionHeader(inStream, stringTable);
                _sectionHeaders.Add(header);
            }
        }


        private ElfSectionHeader GetSectionHeaderByName(string name)
        {
            // Exact, case-sensitive match: the first match wins, and null is returned when none
            // matches.
            foreach (ElfSectionHeader header in _sectionHeaders)
            {
                if (header.Name.Equals(name))
                {
                    return header;
                }
            }
            return null;
        }



	    private enum ByteOrder
        {
            LSB = 0x1, // least significant byte first (little endian)
            MSB = 0x2, // most significant byte first (big endian)
        }
	}
}
