/*
 * Describes a string data type by its encoding, byte limit and null termination. It validates
 * values, writes input hints, creates values, and reads and writes them on a DataStream. The XML
 * constructor reads MaximumSize and Encoding, defaults to ASCII, and always sets null termination.
 * BuildDescriptor maps the stream type id to a 128-byte ASCII string. CanParse,
 * IsPartialInputValid and CreateValue all rely on the one check in IsValid.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Xml;
    using Obtanix.Utility;

    [Serializable]
    public class StringDescriptor : IBasicDataTypeDescriptor
    {
        /// <summary>
        /// Byte limit given to descriptors built from a type id.
        /// </summary>
        private const int MaximumByteCount = 128;
        private const byte StringServlinkTypeId = 0x50; // ComTypeStringId = 80

        public StringDescriptor(Encoding encoding, int maxSize, bool nullTerminated)
        {
            _encoding = encoding;
            _maxSize = maxSize;
            _nullTerminated = nullTerminated;
        }

        public StringDescriptor(Encoding encoding, int maxSize)
            : this(encoding, maxSize, true)
        { }

        public StringDescriptor(XmlNode dataTypeNode)
        {
            string encodingString = "ASCII";

            foreach (XmlNode dataTypeNodeAttr in dataTypeNode.Attributes)
            {
                if (dataTypeNodeAttr.Name.Equals("MaximumSize"))
                {
                    // If MaximumSize is absent the size stays 0. HasWriteCapacity is then false,
                    // and IsValid rejects every value, since even an empty terminated string needs
                    // one byte.
                    _maxSize = XmlConvert.ToInt32(dataTypeNodeAttr.Value);
                }
                else if (dataTypeNodeAttr.Name.Equals("Encoding"))
                {
                    encodingString = dataTypeNodeAttr.Value;
                }
                else
                {
                    Trace.WriteLine(
                        "Unexpected attribute in String definition.",
                        "SID Parser");
                }
            }

            // Encoding names are resolved through EncodingMap, and EncodingAsSidString maps them
            // back.
            _encoding = EncodingMap.GetEncoding(encodingString);
            _nullTerminated = true;
        }

        public int MaxSize
        {
            get { return _maxSize; }
        }

        #region IDataTypeDescriptor Members

        public int ByteCount
        {
            get { return this.MaxSize; }
        }

        public override bool Equals(object other)
        {
            var otherAsString = other as StringDescriptor;

            // All three fields must match. GetHashCode leaves out the null-termination flag, which
            // still makes equal descriptors hash alike.
            if ((otherAsString != null)
                && otherAsString._maxSize.Equals(_maxSize)
                && otherAsString._encoding.Equals(_encoding)
                && otherAsString._nullTerminated.Equals(_nullTerminated))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return _encoding.GetHashCode() ^ _maxSize;
        }

        public override string ToString()
        {
            return String.Format(
                "{0} - Encoding: {1}, MaxSize: {2}",
                base.ToString(),
                _encoding,
                _maxSize);
        }

        #endregion

        public string EncodingAsSidString()
        {
            return EncodingMap.GetEncodingString(_encoding);
        }

        #region IDataItemDescriptor Members

        /// <summary>
        /// A value fails if a round trip through the encoding changes it, meaning some character
        /// cannot be encoded. A value passes if the preamble and its bytes, plus a null byte when
        /// terminated, fit within MaxSize. Example: in ASCII with MaxSize 8, "abcdefg" is 7 bytes plus 1 and fits.
        /// </summary>
        public bool IsValid(string value)
        {
            if (!value.Equals(_encoding.GetString(_encoding.GetBytes(value))))
            {
                return false;
            }

            // The preamble counts against the limit. For example, UTF-16 with a 2-byte preamble,
            // MaxSize 8 and value "abc" gives 2 + (3+1)*2 = 10 > 8, so the value fails.
            int byteCount = _encoding.GetPreamble().Length + _encoding.GetByteCount(_nullTerminated ? (value + '\0') : value);

            return (byteCount <= _maxSize);
        }

        public string WriteConstraintAsString()
        {
            // UTF-8 uses 1 to 3 bytes per character here, so the hint gives a range. With MaxSize
            // 32 and no preamble it reads "Enter up to 9..31 characters."
            if (_encoding is UTF8Encoding)
            {
                return String.Format(
                    "Enter up to {0}..{1} characters.  Limit varies with different characters.", 
                    this.MaxCharCount(3),
                    this.MaxCharCount(1)
                    );
            }

            // Other encodings get a single count; ASCII with MaxSize 128 and no preamble gives
            // 127.
            return String.Format("Enter up to {0} characters.", this.MaxCharCount(this.BytesPerCharacter));
        }

        public bool HasWriteCapacity
        {
            get { return _maxSize > 0; }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return null;
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }
        #endregion

        #region IBasicDataTypeDescriptor Members

        public bool CanParse(TextValue inputValue)
        {
            return IsValid(inputValue.AsString());
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Partial input is held to the same rule as a finished value.
            return IsValid(inputValue.AsString());
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // No validation here; the DataStream writes the text in this descriptor's encoding.
            dataStream.WriteString(value.AsString(), _encoding);
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            return new TextValue(dataStream.ReadString(_encoding));
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(StringServlinkTypeId);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // String.Compare(string, string) uses current-culture ordering.
            return String.Compare(value1.AsString(), value2.AsString());
        }

        #endregion

        #region IDataTypeDescriptor Members

        public TextValue CreateValue(string value)
        {
            var textValue = new TextValue(value);

            // CanParse applies IsValid, so CreateValue throws ArgumentException for text the
            // encoding cannot hold or that exceeds MaxSize.
            if (!CanParse(textValue))
            {
                throw new ArgumentException("Invalid value");
            }

            return textValue;
        }

        #endregion

        #region IDataTypeDescriptor Members

        public bool SupportsTextSearch
        {
            get { return true; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsString();
        }

        #endregion

        private int MaxCharCount(int bytesPerCharacter)
        {
            // Subtracts the preamble, divides by bytes per character and drops one character for
            // the terminator, with integer division rounding down. For ASCII with MaxSize 16 and
            // no preamble: 16/1 - 1 = 15.
            return ((_maxSize - _encoding.GetPreamble().Length) / bytesPerCharacter) - 1;
        }

        private int BytesPerCharacter
        {
            get
            {
                if (_encoding is ASCIIEncoding)
                {
                    return 1;
                }
                else
                {
                    return 2; // Assuming Unicode2, no way to determine Unicode3 or above from raw data.
                }
            }
        }

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            // Any other type id gives null.
            if (servlinkTypeId == StringServlinkTypeId)
            {
                return new StringDescriptor(Encoding.ASCII, MaximumByteCount);
            }

            return null;
        }

        private readonly int _maxSize;
        private readonly bool _nullTerminated;
        private readonly Encoding _encoding = Encoding.ASCII;
    }
}
