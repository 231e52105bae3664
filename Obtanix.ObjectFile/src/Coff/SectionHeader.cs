using System;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// A section header after its 8-byte name: physical and virtual address, size, file offsets of
	/// the raw data, relocations and line numbers, then the target-specific fields read by the
	/// subclasses, in that order.
	/// </summary>
	public abstract class SectionHeader
	{
		private const int STYP_BSS = 0x80;

		protected readonly string _name;
		protected readonly int _physicalAddress;
		protected readonly int _virtualAddress;
		protected readonly int _size;
		protected readonly int _offset;
		protected readonly int _relocationOffset;
		protected readonly int _lineNumberOffset;
		protected readonly int _relocationCount;
		protected readonly int _lineNumberEntryCount;
		protected readonly int _flags;
		protected readonly int _reserved;
		protected readonly int _memoryPageNumber;

		protected SectionHeader(string name, CoffFileInputStream inputStream)
		{
			_name = name;
			_physicalAddress = inputStream.ReadInteger32();
			_virtualAddress = inputStream.ReadInteger32();
			_size = inputStream.ReadInteger32();
			_offset = inputStream.ReadInteger32();
			_relocationOffset = inputStream.ReadInteger32();
			_lineNumberOffset = inputStream.ReadInteger32();
			_relocationCount = ReadRelocation(inputStream);
			_lineNumberEntryCount = ReadLineNumberEntryCount(inputStream);
			_flags = ReadFlags(inputStream);
			_reserved = ReadReserved(inputStream);
			_memoryPageNumber = ReadMemoryPageNumber(inputStream);
		}

		public static SectionHeader Create(CoffFileHeader header, string name, CoffFileInputStream inputStream)
		{
			switch (header.VersionId)
			{
				case CoffFileHeader.TI_COFF_1_TYPE:
					return new TICoff1.TICoff1SectionHeader(name, inputStream);
				case CoffFileHeader.TI_COFF_2_TYPE:
					return new TICoff2.TICoff2SectionHeader(name, inputStream);
				case CoffFileHeader.PIC_COFF_TYPE:
					return new Pic.PicSectionHeader(name, inputStream);
				default:
					throw new FormatException();
			}
		}

		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// True when the file holds the section's contents (raw data, not an uninitialized
		/// section).
		/// </summary>
		public bool HasInitializedData()
		{
			return _offset > 0 && _size > 0 && (_flags & STYP_BSS) == 0;
		}

		/// <summary>
		/// The file offset of the value at a target address in this section.
		/// </summary>
		public abstract int GetDataOffset(int parameterAddress);

		public abstract int ReadReserved(CoffFileInputStream inputStream);

		public abstract int ReadRelocation(CoffFileInputStream inputStream);

		public abstract int ReadLineNumberEntryCount(CoffFileInputStream inputStream);

		public abstract int ReadFlags(CoffFileInputStream inputStream);

		public abstract int ReadMemoryPageNumber(CoffFileInputStream inputStream);
	}
}
