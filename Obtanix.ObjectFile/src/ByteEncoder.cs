/*
 * Reads primitive values from a stream through a single BinaryReader, which reads in little-endian
 * order. Every read method is virtual, so a subclass can change how values are decoded. Each call
 * advances the wrapped stream, so reads must follow the file's field order.
 */
using System.IO;

namespace Obtanix.ObjectFile
{
	public abstract class ByteEncoder
	{
		private readonly Stream _stream;
		private readonly BinaryReader _reader;

		protected internal ByteEncoder(Stream stream)
		{
			_stream = stream;
			// The reader is created over the same stream that callers seek on, so a seek on that
			// stream moves where the next read here starts.
			_reader = new BinaryReader(_stream);
		}

		public virtual short ReadInteger16()
		{
			return _reader.ReadInt16();
		}

		public virtual int ReadInteger32()
		{
			return _reader.ReadInt32();
		}

		public virtual byte ReadByte()
		{
			return _reader.ReadByte();
		}

		public virtual ushort ReadUnsignedInteger16()
		{
			return _reader.ReadUInt16();
		}

		public virtual uint ReadUnsignedInteger32()
		{
			return _reader.ReadUInt32();
		}

		public virtual ulong ReadUnsignedInteger64()
		{
			return _reader.ReadUInt64();
		}

		public virtual float ReadSingle()
		{
			return _reader.ReadSingle();
		}
	}
}
