/*
 * Wraps a seekable stream for object file parsing. Numeric reads go through a swappable
 * ByteEncoder, which defaults to a little-endian one over the same stream. Byte-array reads, seeks
 * and position go straight to the stream. The encoder and this wrapper share one stream position.
 */
using System.IO;

namespace Obtanix.ObjectFile
{
	internal class ObjectFileStream
	{
		private readonly Stream _stream;
		private ByteEncoder _byteEncoder;

		public ObjectFileStream(Stream stream)
		{
			_stream = stream;
			_byteEncoder = new LsbByteEncoder(_stream);
		}

		public ObjectFileStream(Stream stream, ByteEncoder encoder)
			: this(stream)
		{
			// The chained constructor first builds the default encoder, which is replaced here.
			_byteEncoder = encoder;
		}

		public Stream Stream
		{
			get { return _stream; }
		}

		public ByteEncoder ByteEncoder
		{
			get { return _byteEncoder; }
			set { _byteEncoder = value; }
		}

		public void Read(byte[] b)
		{
			// The count Stream.Read returns is discarded, so fewer bytes than requested may be
			// read without notice.
			_stream.Read(b, 0, b.Length);
		}

		public void Read(byte[] b, int offset, int count)
		{
			_stream.Read(b, offset, count);	
		}

		/// <summary>
		/// Reads bytes up to a zero byte, turning each byte directly into a char with no text
		/// decoding. The zero byte is consumed but not included, so the bytes 'a', 'b', 0 give
		/// "ab".
		/// </summary>
		public string ReadString()
		{
			byte character = ReadByte();
			var result = string.Empty;
			while (character != 0)
			{
				result = result + ((char)character);
				character = ReadByte();
			}

			return result;
		}

		public short ReadInteger16()
		{		
			return _byteEncoder.ReadInteger16();
		}

		public int ReadInteger32()
		{			
			return _byteEncoder.ReadInteger32();
		}

		public sbyte ReadSignedByte()
		{			
			// Reinterprets the byte as signed, so 0xFF becomes -1.
			return (sbyte)_byteEncoder.ReadByte();
		}

		public byte ReadByte()
		{						
			return _byteEncoder.ReadByte();
		}

		public ushort ReadUnsignedInteger16()
		{			
			return _byteEncoder.ReadUnsignedInteger16();
		}

		public uint ReadUnsignedInteger32()
		{
			return _byteEncoder.ReadUnsignedInteger32();
		}

		public ulong ReadUnsignedInteger64()
		{
			return _byteEncoder.ReadUnsignedInteger64();
		}

		public float ReadSingle()
		{
			return _byteEncoder.ReadSingle();
		}

		public void Seek(long pos)
		{
			_stream.Seek(pos, SeekOrigin.Begin);
		}

		public void SkipBytes(int n)
		{
			// Seeks relative to the current position, so a negative n moves backwards.
			_stream.Seek(n, SeekOrigin.Current);
		}

		public long Position
		{
			get { return _stream.Position; }
			set { _stream.Position = value; }
		}
	}	//class ObjectFileStream
}
