/*
 * TI COFF2 section header. Reserved and memory page fields are 16-bit, relocation, line-number
 * count and flags are 32-bit, and addresses count 2-byte words.
 */
namespace Obtanix.ObjectFile.Coff.TICoff2
{
	public class TICoff2SectionHeader:SectionHeader
	{
		public TICoff2SectionHeader(string name, CoffFileInputStream inputStream) : base(name, inputStream)
		{
		}
		
		public override int GetDataOffset(int parameterAddress) {
		    // For example, physical address 0x100, data offset 0x400 and address 0x104 give 4*2 +
		    // 0x400 = 0x408.
		    return (parameterAddress - _physicalAddress) * _wordSizeInBytes + _offset;
		}
		
		
		public override int  ReadReserved(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger16();
		}
		
		public override int  ReadRelocation(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger32();
		}
		
		public override int  ReadLineNumberEntryCount(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger32();
		}
		
		public override int  ReadFlags(CoffFileInputStream inputStream)
		{
			return inputStream.ReadUnsignedInteger32();
		}

		public override int  ReadMemoryPageNumber(CoffFileInputStream inputStream)
		{
			return inputStream.ReadInteger16();
		}

	    private static int _wordSizeInBytes = 2;
	}
}
