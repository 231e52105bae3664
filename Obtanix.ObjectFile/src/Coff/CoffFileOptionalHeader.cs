namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// The optional (a.out) header after the file header. Its fields are not used; it is read so
	/// the section headers that follow start at the right place.
	/// </summary>
	public class CoffFileOptionalHeader
	{
		private readonly byte[] _content;

		public CoffFileOptionalHeader(CoffFileHeader header, CoffFileInputStream inputStream)
		{
			_content = inputStream.ReadBytes(header.OptionalHeaderSize);
		}
	}
}
