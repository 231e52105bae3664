/*
 * Decodes one LEB128 number from the stream into a 32-bit int, signed or unsigned, and compares
 * instances by decoded value. Each byte adds its low 7 bits, least significant group first, and a
 * set high bit means another byte follows.
 */
namespace Obtanix.ObjectFile.ELF.Dwarf
{
    internal class LEB128Value : System.IEquatable<LEB128Value>
    {
        public LEB128Value(ObjectFileStream inStream, bool signed)
        {
            if (signed)
            {
                DecodeSignedValue(inStream);
                return;
            }
            DecodeUnsignedValue(inStream);
        }
        public bool Equals(LEB128Value other)
        {
            return (other._value == _value);
        }
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType()) return false; 
            return Equals((LEB128Value)obj); 
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public bool IsEmpty
        {
            get
            {
                return (_value == 0);
            }
        }
        public int Value
        {
            get
            {
                return _value;
            }

        }
        /// <summary>
        /// The "x2" format gives at least two hex digits; for example, 5 prints as "0x05".
        /// </summary>
        public override string ToString()
        {
            return "0x" + _value.ToString("x2");

        }
        /// <summary>
        /// For example, the bytes E5 8E 26 give 0x65 + (0x0E &lt;&lt; 7) + (0x26 &lt;&lt; 14) = 101
        /// + 1792 + 622592 = 624485.
        /// </summary>
        private void DecodeUnsignedValue(ObjectFileStream inStream)
        {
            int shift = 0;
            _value = 0;
            for (;;)
            {
                byte valueByte = inStream.ReadByte();
                _value = _value | (valueByte & 0x7f) << shift;
                if ((valueByte & 0x80) == 0) break;
                shift += 7;
            }
        }
        private void DecodeSignedValue(ObjectFileStream inStream)
        {
            // Bits per byte = 7
            // Least significant byte first.
            int shift = 0;
            int size = 32;
            _value = 0;
            byte valueByte = 0;
            do
            {
                valueByte = inStream.ReadByte();
                _value = _value | (valueByte & 0x7f) << shift;
                shift += 7;
            } while ((valueByte & 0x80) != 0);
            // Bit 0x40 of the last byte is the sign. When it is set, every bit from the current
            // shift upward is filled with ones; for example, the single byte 7F gives 127 | -128 =
            // -1. No extension is applied once 32 or more bits have been read.
            if (shift < size && (valueByte & 0x40) == 0x40)
            {
                _value = _value | -(1 << shift);
            }
        }
        private int _value;

    }
}
