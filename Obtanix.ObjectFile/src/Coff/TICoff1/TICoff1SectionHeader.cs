/*
 * Reads a TI COFF1 section header through the base SectionHeader, whose overridden readers take
 * the reserved and page fields as single bytes and the counts and flags as 16 bits, and turns word
 * addresses into byte offsets into the file.
 */
namespace Obtanix.ObjectFile.Coff.TICoff1
{
	/// <summary>
	/// The 40-byte TI COFF1 section header: 16-bit counts and flags, one-byte reserved and page
	/// fields. Addresses count 16-bit words.
	/// </summary>
	public class TICoff1SectionHeader : SectionHeader
	{
		private const int WordSizeInBytes = 2;

		public TICoff1SectionHeader(string name, CoffFileInputStream inputStream)
			: base(name, inputStream)
		{
		}

		public override int GetDataOffset(int parameterAddress)
		{
			// Example: address 0x110 in a section at physical address 0x100 whose data starts at
			// file offset 0x200 gives 0x10 * 2 + 0x200 = 0x220.
			return (parameterAddress - _physicalAddress) * WordSizeInBytes + _offset;
		}

		public override int ReadReserved(CoffFileInputStream inputStream)
		{
			return inputStream.ReadInteger8();
		}

		public override int ReadRelocation(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger16();
		}

		public override int ReadLineNumberEntryCount(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger16();
		}

		public override int ReadFlags(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger16();
		}

		public override int ReadMemoryPageNumber(CoffFileInputStream inputStream)
		{
			return inputStream.ReadInteger8();
		}
	}
}
