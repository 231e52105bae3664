/*
 * Reads and writes integers, floats, booleans, time values, fixed-point numbers and strings over a
 * wrapped Stream, in a byte order chosen per instance. Every multi-byte value passes through
 * ReadBytes or WriteBytes. These flip the bytes when the requested order differs from the host's,
 * so the typed methods only convert between values and host-order bytes. All reads and writes move
 * the wrapped stream's own position, which Position exposes for seeking. MemoryDataStream supplies
 * a MemoryStream as the wrapped stream and adds access to its contents and length.
 */
using System;
using System.IO;
using System.Text;

namespace Obtanix.Utility
{
    public class DataStream : IDisposable
    {
        private readonly Stream _encodedStream;
        /// <summary>
        /// True when the stream's byte order differs from the host's. For example, a big-endian
        /// stream on a little-endian host gives true ^ false = true, so bytes are reversed on every
        /// multi-byte read and write.
        /// </summary>
        private bool _orderReversed;
        /// <summary>
        /// Only WriteString consults this; ReadString stops at the first NUL it finds in either
        /// mode.
        /// </summary>
        private readonly bool _stringsNullTerminated;
        
        public DataStream(Stream encodedStream, bool isLittleEndian, bool stringsNullTerminated)
        {
            _encodedStream = encodedStream;
            _orderReversed = BitConverter.IsLittleEndian ^ isLittleEndian;
            _stringsNullTerminated = stringsNullTerminated;
        }

        public void Dispose()
        {
            _encodedStream.Dispose();
        }

        public Stream EncodedStream
        {
            get
            {
                return _encodedStream;
            }
        }

        public bool IsLittleEndian
        {
            get
            {
                return _orderReversed ^ BitConverter.IsLittleEndian;
            }
            set
            {
                _orderReversed = BitConverter.IsLittleEndian ^ value;
            }
        }

        public long Position
        {
            get 
            { 
                return _encodedStream.Position; 
            }
            set 
            { 
                _encodedStream.Position = value;
            }
        }

        public long Length 
        {
            get 
            { 
                return _encodedStream.Length; 
            }
        }

        public byte ReadUInt8()
        {
            // Checks the remaining bytes first so that reading past the end throws, instead of
            // ReadByte returning -1, which the cast would turn into 255.
            if (_encodedStream.Length - _encodedStream.Position < 1)
            {
                throw new IOException("Stream too short");
            }
            return (byte)_encodedStream.ReadByte();
        }

        public void WriteUInt8(byte value)
        {
            _encodedStream.WriteByte(value);
        }

        public sbyte ReadInt8()
        {
            if (_encodedStream.Length - _encodedStream.Position < 1)
            {
                throw new IOException("Stream too short");
            }
            return (sbyte)ReadUInt8();
        }

        public void WriteInt8(sbyte value)
        {
            WriteUInt8((byte)value);
        }

        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadBytes(sizeof(ushort)), 0);
        }

        public void WriteUInt16(ushort value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        public short ReadInt16()
        {
            return (short)ReadUInt16();
        }

        public void WriteInt16(short value)
        {
            WriteUInt16((ushort)value);
        }

        public uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadBytes(sizeof(uint)), 0);
        }

        public void WriteUInt32(uint value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        public int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public void WriteInt32(int value)
        {
            WriteUInt32((uint)value);
        }

        public float ReadSingle()
        {
            return BitConverter.ToSingle(ReadBytes(sizeof(float)), 0);
        }

        public void WriteSingle(float value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        public TimeSpan ReadTimer(float resolution)
        {
            // Scales a count of resolution-sized units to ticks; resolution 0.5 and a count of 3
            // give 0.5 × 10,000,000 × 3 = 15,000,000 ticks, or 1.5 seconds.
            long ticks = (long)(Math.Round(resolution * (double)TimeSpan.TicksPerSecond * ReadUInt32()));
            return new TimeSpan(ticks);
        }

        public void WriteTimer(TimeSpan value, float resolution)
        {
            // Rounds up to whole units, so 1.2 seconds at resolution 0.5 is written as
            // ceiling(2.4) = 3.
            WriteUInt32((uint)Math.Ceiling(value.TotalSeconds / resolution));
        }

        public TimeSpan ReadWgTime()
        {
            const double NumberOfMicroSecondsInASecond = 1000000.0;

            // Two consecutive 32-bit fields, whole seconds then microseconds; 3 and 250000 read as
            // 3.25 seconds.
            double timeInSeconds = ReadUInt32();
            double timeInMicroSeconds = ReadUInt32();

            return TimeSpan.FromSeconds(timeInSeconds + timeInMicroSeconds / NumberOfMicroSecondsInASecond);
        }

        public void WriteWgTime(TimeSpan value)
        {
            WriteUInt32((uint)value.TotalSeconds);
            // The second field is the millisecond component scaled to microseconds, so 2.5 seconds
            // is written as 2 and 500000, and anything finer than a millisecond is not kept.
            WriteUInt32((uint)(value.Milliseconds * 1000));
        }

        public string ReadString(Encoding encoding)
        {
            // Decodes everything from the current position to the end, then trims at the first
            // NUL. Without a NUL the whole remainder is returned and the position stays at the
            // end.
            byte[] buffered = new byte[_encodedStream.Length - _encodedStream.Position];
            _encodedStream.Read(buffered, 0, buffered.Length);
            string value = encoding.GetString(buffered, 0, buffered.Length);
            int i = value.IndexOf('\0');
            if (i >= 0)
            {
                value = value.Substring(0, i);
                // Steps back over the bytes that follow the NUL. For example, 10 remaining bytes
                // holding "abc\0" and six more, in a one-byte encoding, move back 10 − 4 = 6,
                // leaving the position just after the NUL.
                _encodedStream.Position -= buffered.Length - encoding.GetByteCount(value + '\0');
            }
            return value;
        }

        public void WriteString(string value, Encoding encoding)
        {
            // With null termination on, a NUL is appended before encoding so ReadString can find
            // where the string ends.
            string toWrite = _stringsNullTerminated ? value + '\0' : value;
            byte[] bytes = encoding.GetBytes(toWrite);
            _encodedStream.Write(bytes, 0, bytes.Length);
        }

        public decimal ReadFixed16x16()
        {
            // The signed 32-bit value carries 16 fractional bits; 98304 (0x00018000) divided by
            // 65536 gives 1.5.
            return decimal.Divide(ReadInt32(), 1 << 16);
        }

        public void WriteFixed16x16(decimal value)
        {
            // Scales by 65536, and the cast truncates toward zero: 1.5 writes 98304, and fractions
            // finer than 1/65536 are lost. Values outside the int range make the cast throw
            // OverflowException.
            WriteInt32((int)decimal.Multiply(value, 1 << 16));
        }

        public bool ReadBoolean8()
        {
            if (_encodedStream.Length - _encodedStream.Position < 1)
            {
                throw new IOException("Stream too short");
            }
            return (_encodedStream.ReadByte() != 0);
        }

        public void WriteBoolean8(bool value)
        {
            const byte TrueValue = 0x01;
            const byte FalseValue = 0x00;
            _encodedStream.WriteByte(value ? TrueValue : FalseValue);
        }

        public void MoveBytesTo(Stream stream, int byteCount)
        {
            // A single Read may return fewer than byteCount bytes, so only the bytes actually read
            // are copied on.
            byte[] data = new byte[byteCount];
            int actual = _encodedStream.Read(data, 0, byteCount);
            stream.Write(data, 0, actual);
        }

        public override bool Equals(object obj)
        {
            DataStream other = obj as DataStream;
            if (other == null)
            {
                return false;
            }
            // Instances with different byte order, string mode or length are unequal without any
            // bytes being read.
            if (_orderReversed != other._orderReversed || _stringsNullTerminated != other._stringsNullTerminated ||
                _encodedStream.Length != other._encodedStream.Length)
            {
                return false;
            }

            // Returns before reading, because for one stream both ReadByte calls in the loop would
            // take alternate bytes from the same position.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            bool result = true;
            // Compares from the start of each stream, then rewinds both to 0 whatever their
            // position was before.
            _encodedStream.Position = 0;
            other._encodedStream.Position = 0;
            for (int i = 0; i < _encodedStream.Length; i++)
            {
                if (_encodedStream.ReadByte() != other._encodedStream.ReadByte())
                {
                    result = false;
                    break;
                }
            }
            _encodedStream.Position = 0;
            other._encodedStream.Position = 0;
            return result;
        }

        public override int GetHashCode()
        {
            // Equal streams have equal lengths, so the length keeps the hash in step with Equals.
            return _encodedStream.Length.GetHashCode();
        }

        private byte[] ReadBytes(int byteCount)
        {
            if (_encodedStream.Length - _encodedStream.Position < byteCount)
            {
                throw new IOException("Stream too short");
            }
            byte[] bytes = new byte[byteCount];
            _encodedStream.Read(bytes, 0, byteCount);
            if (_orderReversed)
            {
                // The data arrives in the stream's order; reversing puts it into host order for
                // BitConverter.
                Array.Reverse(bytes, 0, byteCount);
            }
            return bytes;
        }

        private void WriteBytes(byte[] bytes)
        {
            if (_orderReversed)
            {
                // Reverses in place. Every caller passes a fresh array from BitConverter.GetBytes,
                // so no caller's own data changes.
                Array.Reverse(bytes);
            }
            _encodedStream.Write(bytes, 0, bytes.Length);
        }
    }

    public class MemoryDataStream : DataStream
    {
        public MemoryDataStream(bool isLittleEndian, bool stringsNullTerminated) : base(new MemoryStream(), isLittleEndian, stringsNullTerminated)
        {
        }

        public MemoryDataStream(int capacity, bool isLittleEndian, bool stringsNullTerminated) :
            base(new MemoryStream(capacity), isLittleEndian, stringsNullTerminated)
        {
        }

        /// <summary>
        /// The array-backed stream is created non-writable, so write calls on this instance throw
        /// NotSupportedException.
        /// </summary>
        public MemoryDataStream(byte[] data, bool isLittleEndian, bool stringsNullTerminated) :
            base(new MemoryStream(data, false), isLittleEndian, stringsNullTerminated)
        {
        }

        public byte[] EncodedData
        {
            get
            {
                // ToArray copies the whole buffer regardless of Position.
                return MemoryStream.ToArray();
            }
        }

        public void SetLength(long newLength)
        {
            MemoryStream.SetLength(newLength);
        }

        private MemoryStream MemoryStream
        {
            get
            {
                return (MemoryStream)EncodedStream;
            }
        }
    }
}
