/*
 * Uses the base reader unchanged, so every read is little-endian.
 */
using System.IO;

namespace Obtanix.ObjectFile
{
	internal class LsbByteEncoder : ByteEncoder
	{
		public LsbByteEncoder(Stream stream)
			: base(stream)
		{
		}
	}
}
