/*
 * Auxiliary symbol entry whose first four bytes, read as a 32-bit integer, give the tag index.
 */
namespace Obtanix.ObjectFile.Coff
{

	public class AuxTagEntry : SymbolAuxEntry
	{
		public AuxTagEntry()
		{
		}

		public AuxTagEntry(byte[] auxEntryStream)
			: base(auxEntryStream)
		{
		}

		public int TagIndex
		{
			get { return SymbolTableEntryInputStream.ExtractInt32(_auxEntryStream, 0); }
		}
	}
}
