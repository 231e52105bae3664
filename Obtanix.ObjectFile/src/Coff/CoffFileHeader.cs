/*
 * Parses a COFF file header field by field, in the order the fields sit in the stream. The version
 * ID must be one of three accepted values, and the symbol table offset and entry count must be
 * non-negative; otherwise a FormatException is thrown. A target ID is read only for the two TI
 * variants. When the optional header size is positive, the optional header is parsed straight
 * after, from the same stream. Accessors return the counts and offsets, and the string table
 * offset is derived from them.
 */
using System;

namespace Obtanix.ObjectFile.Coff
{
	public class CoffFileHeader
	{
		internal const short TI_COFF_1_TYPE = 0x00c1;
		internal const short TI_COFF_2_TYPE = 0x00c2;
		internal const short PIC_COFF_TYPE = 0x1234;

		private int _sectionCount;
		private int _createdTime;
		private int _symbolTableOffset;
		private int _symbolTableEntryCount;
		private short _optionalHeaderSize;
		private int _flags;
		private int _targetId;
		private CoffFileOptionalHeader _optionalHeader;
		private short _versionId;

		public CoffFileHeader(CoffFileInputStream inputStream)
		{
			_versionId = inputStream.ReadUnsignedInteger16();
			// The check runs before any other field is read, so an unknown version stops parsing
			// at once.
			if(_versionId != TI_COFF_1_TYPE && _versionId!= TI_COFF_2_TYPE && _versionId!= PIC_COFF_TYPE)
			{
				throw new FormatException();
			}
			_sectionCount = inputStream.ReadUnsignedInteger16();
			_createdTime = inputStream.ReadInteger32();
			_symbolTableOffset = inputStream.ReadInteger32();
			if(_symbolTableOffset<0)
			{
				throw new FormatException();
			}
			_symbolTableEntryCount = inputStream.ReadInteger32();
			if(_symbolTableEntryCount<0)
			{
				throw new FormatException();
			}
			_optionalHeaderSize = inputStream.ReadUnsignedInteger16();
			_flags = inputStream.ReadUnsignedInteger16();
			// The PIC variant has no target ID field, so its header is two bytes shorter and
			// _targetId stays 0.
			if (_versionId == TI_COFF_1_TYPE || _versionId == TI_COFF_2_TYPE)										
			{
				_targetId = inputStream.ReadUnsignedInteger16();
			}			
			if(_optionalHeaderSize>0)
			{
				// The optional header is given this header and the stream positioned right after
				// the fields read above.
				_optionalHeader = new CoffFileOptionalHeader(this, inputStream);
			}
		}
		
		public short OptionalHeaderSize
		{
			get { return _optionalHeaderSize; }
		}

		public short VersionId
		{
			get { return _versionId; }
		}

		public void PrintToConsole()
		{
			Console.Out.WriteLine("Version ID: " + _versionId);
			Console.Out.WriteLine("Section Count: " + _sectionCount);
			Console.Out.WriteLine("Created Time: " + _createdTime);
			Console.Out.WriteLine("Symbol Table Offset: " + _symbolTableOffset);
			Console.Out.WriteLine("Symbol Table Entry Count: " + _symbolTableEntryCount);
			Console.Out.WriteLine("Optional Header Size: " + _optionalHeaderSize);
			Console.Out.WriteLine("Flags: " + _flags);
			Console.Out.WriteLine("Target ID: " + _targetId);		
		}

		public int SectionHeaderCount()
		{
			return _sectionCount;
		}

		/// <summary>
		/// The string table follows the symbol table, whose entries are 18 bytes each. For example,
		/// offset 1000 with 10 entries gives 1000 + 10 × 18 = 1180.
		/// </summary>
		public int StringTableOffset()
		{
			const int symbolTableEntrySize = 18;
			return _symbolTableOffset + (_symbolTableEntryCount * symbolTableEntrySize);
		}

		public int SymbolTableEntryCount()
		{
			return _symbolTableEntryCount;
		}

		public int SymbolTableOffset()
		{
			return _symbolTableOffset;
		}
	}
}
