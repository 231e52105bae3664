using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// The string table after the symbol table: a 4-byte total size (counting itself), then
	/// zero-terminated names. Offsets count from the start of the size field. The file position is
	/// left where it was.
	/// </summary>
	public class StringTable
	{
		private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();

		public StringTable(FileStream file, int offset)
		{
			long position = file.Position;
			try
			{
				if (offset + 4 > file.Length)
				{
					return;
				}

				file.Seek(offset, SeekOrigin.Begin);
				var reader = new BinaryReader(file);
				int size = reader.ReadInt32();
				byte[] content = reader.ReadBytes(System.Math.Max(0, size - 4));
				int start = 0;
				for (int i = 0; i < content.Length; i++)
				{
					if (content[i] == 0)
					{
						_strings[start + 4] = Encoding.ASCII.GetString(content, start, i - start);
						start = i + 1;
					}
				}
			}
			finally
			{
				file.Position = position;
			}
		}

		/// <summary>
		/// An offset that does not start a string throws KeyNotFoundException.
		/// </summary>
		public string StringAt(int offset)
		{
			return _strings[offset];
		}
	}
}
