using System;
using System.IO;

namespace Obtanix.ObjectFile
{
	/// <summary>
	/// Big-endian reader: the bytes of each value are read in order and then reversed.
	/// </summary>
	internal class MsbByteEncoder : ByteEncoder
	{
		public MsbByteEncoder(Stream stream)
			: base(stream)
		{
		}

		/// <summary>
		/// Consumes exactly count bytes from the stream.
		/// </summary>
		private byte[] ReadReversed(int count)
		{
			var bytes = new byte[count];
			// Filling the array from the end reverses the bytes. For example, 0x12 0x34 becomes
			// [0x34, 0x12], which BitConverter on a little-endian host reads as 0x1234.
			for (int i = count - 1; i >= 0; i--)
			{
				bytes[i] = ReadByte();
			}

			return bytes;
		}

		public override short ReadInteger16()
		{
			return BitConverter.ToInt16(ReadReversed(2), 0);
		}

		public override int ReadInteger32()
		{
			return BitConverter.ToInt32(ReadReversed(4), 0);
		}

		public override ushort ReadUnsignedInteger16()
		{
			return BitConverter.ToUInt16(ReadReversed(2), 0);
		}

		public override uint ReadUnsignedInteger32()
		{
			return BitConverter.ToUInt32(ReadReversed(4), 0);
		}

		public override ulong ReadUnsignedInteger64()
		{
			return BitConverter.ToUInt64(ReadReversed(8), 0);
		}

		public override float ReadSingle()
		{
			return BitConverter.ToSingle(ReadReversed(4), 0);
		}
	}
}
