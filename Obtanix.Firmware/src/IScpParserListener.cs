/*
 * Callback contract for parsed items: two identifiers, a begin address range, addressed data
 * writes, and an end.
 */
namespace Obtanix.Firmware
{
	public interface IScpParserListener
	{
		void SidIdentifierParsed(string sidIdentifier);

		void ProductIdParsed(string productId);

		void BeginCommandParsed(uint beginAddress, uint endAddress);

		void WriteCommandParsed(uint address, byte[] data);

		void EndCommandParsed();
	}
}
