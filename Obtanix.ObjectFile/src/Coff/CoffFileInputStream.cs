using System.IO;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Little-endian reads from a COFF file. The 16-bit unsigned read gives a short, as the header
	/// keeps such fields in shorts.
	/// </summary>
	public class CoffFileInputStream
	{
		private readonly Stream _stream;
		private readonly BinaryReader _reader;

		public CoffFileInputStream(Stream stream)
		{
			_stream = stream;
			_reader = new BinaryReader(stream);
		}

		public void Close()
		{
			_stream.Close();
		}

		public void Seek(long position)
		{
			_stream.Seek(position, SeekOrigin.Begin);
		}

		public int ReadInteger8()
		{
			return _reader.ReadSByte();
		}

		public short ReadInteger16()
		{
			return _reader.ReadInt16();
		}

		public short ReadUnsignedInteger16()
		{
			return (short)_reader.ReadUInt16();
		}

		public int ReadInteger32()
		{
			return _reader.ReadInt32();
		}

		public int ReadUnsignedInteger32()
		{
			return (int)_reader.ReadUInt32();
		}

		public byte[] ReadBytes(int count)
		{
			return _reader.ReadBytes(count);
		}
	}
}
