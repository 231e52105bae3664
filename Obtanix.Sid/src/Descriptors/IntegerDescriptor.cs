namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// A signed or unsigned integer of 8, 16 or 32 bits (Size is in bits).
    /// XML: &lt;Integer Size="16" IsSigned="false"/&gt;; IsSigned defaults to true.
    /// </summary>
    [Serializable]
    public class IntegerDescriptor : IBasicDataTypeDescriptor
    {
        private readonly int _size;
        private readonly bool _isSigned;

        public IntegerDescriptor(int size, bool isSigned)
        {
            // This check runs for every constructor, so a descriptor built in code cannot have
            // another size either.
            if (size != 8 && size != 16 && size != 32)
            {
                throw new XmlException(string.Format("Unsupported Integer size ({0})", size));
            }

            _size = size;
            _isSigned = isSigned;
        }

        public IntegerDescriptor(XmlNode integerNode)
            : this(ReadSize(integerNode), ReadIsSigned(integerNode))
        {
        }

        protected static int ReadSize(XmlNode integerNode)
        {
            XmlAttribute size = integerNode.Attributes["Size"];
            if (size == null)
            {
                throw new XmlException("Missing Size in " + integerNode.Name + " definition.");
            }

            return XmlConvert.ToInt32(size.Value);
        }

        protected static bool ReadIsSigned(XmlNode integerNode)
        {
            XmlAttribute isSigned = integerNode.Attributes["IsSigned"];
            // A missing IsSigned means signed; a value other than true, false, 1 or 0 throws
            // FormatException.
            return isSigned == null || XmlConvert.ToBoolean(isSigned.Value);
        }

        public int Size
        {
            get { return _size; }
        }

        public bool IsSigned
        {
            get { return _isSigned; }
        }

        public int ByteCount
        {
            // Whole bytes: 8, 16 and 32 bits give 1, 2 and 4.
            get { return _size / 8; }
        }

        public long MinimumValue
        {
            // E.g. a signed 16-bit integer gives -32768; unsigned is always 0.
            get { return _isSigned ? -(1L << (_size - 1)) : 0; }
        }

        public long MaximumValue
        {
            // Computed in long so that unsigned 32-bit fits: (1L << 32) - 1 = 4294967295. A signed
            // 8-bit integer gives 127.
            get { return _isSigned ? (1L << (_size - 1)) - 1 : (1L << _size) - 1; }
        }

        public virtual RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue(MinimumValue.ToString(CultureInfo.InvariantCulture)));
        }

        public virtual RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue(MaximumValue.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Accepts a whole number in the value's culture that fits the size and sign, e.g. 0..255
        /// for an unsigned 8-bit integer.
        /// </summary>
        public virtual bool CanParse(TextValue inputValue)
        {
            long value;
            // NumberStyles.Integer allows surrounding white space and a sign, but no decimal point
            // or group separators, so "1,000" and "2.0" are rejected.
            return Int64.TryParse(inputValue.AsString().Trim(), NumberStyles.Integer, inputValue.CultureInfo, out value)
                && value >= MinimumValue && value <= MaximumValue;
        }

        /// <summary>
        /// The value is stored in the invariant form.
        /// </summary>
        public virtual TextValue CreateValue(string value)
        {
            var textValue = new TextValue(value);
            if (!CanParse(textValue))
            {
                throw new ArgumentException("Invalid value");
            }

            return new TextValue(textValue.AsInt64().ToString(CultureInfo.InvariantCulture));
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsInt64();
        }

        public override bool Equals(object obj)
        {
            var other = obj as IntegerDescriptor;
            // Types must match exactly, so a derived descriptor never equals a plain one of the
            // same size and sign.
            return other != null && other.GetType() == GetType() && other._size == _size && other._isSigned == _isSigned;
        }

        public override int GetHashCode()
        {
            // All sizes are below 0x100, so the sign bit never collides with them.
            return _size ^ (_isSigned ? 0x100 : 0);
        }

        public override string ToString()
        {
            // E.g. "UnsignedInteger16" or "Integer32".
            return string.Format("{0}Integer{1}", _isSigned ? string.Empty : "Unsigned", _size);
        }
    }
}
