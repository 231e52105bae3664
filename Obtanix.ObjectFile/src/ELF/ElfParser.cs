using System.IO;

namespace Obtanix.ObjectFile.ELF
{
	/// <summary>
	/// Reads the variables of a 32-bit ELF executable from its DWARF (versions 2 to 4) debug
	/// information and reports them to a listener.
	/// </summary>
	public class ElfParser
	{
		private readonly Stream _stream;

		public ElfParser(Stream stream)
		{
			_stream = stream;
		}

		public void Parse(IObjectFileParserListener listener)
		{
			var header = new ElfHeader(new ObjectFileStream(_stream));
			header.ParseDebugInfo(listener);
		}
	}
}
