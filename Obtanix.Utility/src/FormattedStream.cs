/*
 * Wraps a stream whose content follows a 10-byte header: an 8-byte format identifier, then a
 * 2-byte version, both little-endian. One constructor reads the header from the stream's current
 * position; the others write it, so the stream must already sit where the header belongs.
 * Afterwards, Position, Length, Seek and SetLength are offset by the header size so that callers
 * see only the payload. Read and Write pass straight through to the wrapped stream.
 */
using System;
using System.IO;

namespace Obtanix.Utility
{
    public class FormattedStream : System.IO.Stream
    {
        private const int SizeOfFormat = sizeof(ulong);
        private const int SizeOfVersion = sizeof(ushort);
        private const int SizeOfFormatInfo = SizeOfFormat + SizeOfVersion;

        public enum FormatTypes : ulong
        {
            Setting = 14004345274117732884ul,
            ToolDocument = 14004345274117732885ul,
            GZipXmlSid = 14004345274117732886ul,
            Bindings = 14004345274117732887ul,
            ApplicationProperties = 14004345274117732888ul,
            SealedTool = 14004345274117732889ul,
            DataLog = 14004345274117732896ul,
            DataLogRecovery = 14004345274117732897ul,
            Application = 14004345274117732898ul,
            Monarch = Application
        }

        private readonly Stream _stream;

        private ushort _version = default(ushort);

        private FormatTypes _formatType;

        public FormattedStream(Stream stream)
        {
            _stream = stream;
            ReadFormat();
        }

        public FormattedStream(Stream stream, FormatTypes formatType, ushort version)
            : this(stream, stream, formatType, version)
        {
        }

        /// <summary>
        /// The header goes to baseStream, which may be a different stream from the one that carries
        /// all later reads and writes.
        /// </summary>
        public FormattedStream(Stream baseStream, Stream stream, FormatTypes formatType, ushort version)
        {
            _stream = stream;
            _formatType = formatType;
            _version = version;
            WriteFormat(baseStream);
        }

        public ushort Version
        {
            get
            {
                return _version;
            }
        }

        public FormatTypes FormatType
        {
            get
            {
                return _formatType;
            }
        }

        public override bool CanRead
        {
            get
            {
                return _stream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return _stream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return _stream.CanWrite;
            }
        }

        public override long Position
        {
            // Payload-relative: an underlying position of 10 is payload position 0, and setting 5
            // puts the underlying stream at 15.
            get { return _stream.Position - SizeOfFormatInfo; }
            set { _stream.Position = value + SizeOfFormatInfo; }
        }

        public override long Length
        {
            get { return _stream.Length - SizeOfFormatInfo; }
        }

        public override void Close()
        {
            _stream.Close();
        }

        private void WriteFormat(Stream stream)
        {
            // The header is always little-endian; bytes from BitConverter are reversed only on a
            // big-endian host.
            byte[] bytes = BitConverter.GetBytes((ulong)_formatType);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(_version);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        private void ReadFormat()
        {
            // Reads the identifier then the version, in the order WriteFormat writes them. Any
            // 64-bit identifier is accepted, including one that no FormatTypes member names.
            byte[] bytes = new byte[SizeOfFormat];
            _stream.Read(bytes, 0, bytes.Length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            _formatType = (FormatTypes)BitConverter.ToUInt64(bytes, 0); 
            bytes = new byte[SizeOfVersion];
            _stream.Read(bytes, 0, bytes.Length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            _version = BitConverter.ToUInt16(bytes, 0);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Only Begin needs the header offset; Current and End are already relative to the real
            // position and end. The result is payload-relative, as Position reports it.
            return (origin == SeekOrigin.Begin ? _stream.Seek(offset + SizeOfFormatInfo, origin) : _stream.Seek(offset, origin)) - SizeOfFormatInfo;
        }

        public override void SetLength(long value)
        {
            // Keeps room for the header: a payload length of 0 leaves the underlying stream 10
            // bytes long.
            _stream.SetLength(SizeOfFormatInfo + value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // No header offset is applied, because construction has already left the underlying
            // position past the header.
            return _stream.Read(buffer, offset, count);
        }
    }
}
