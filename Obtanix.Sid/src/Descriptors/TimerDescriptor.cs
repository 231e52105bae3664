/*
 * Describes an unsigned timer data type, built from a SID XML node, from explicit size and
 * resolution, or from a wire type id, and moves its values between text and a DataStream. Text is
 * checked by CanParse, and CreateValue accepts only text that CanParse accepts. Writing and
 * reading both pass the resolution to the stream's timer methods. The Size-based default limits
 * feed IsRangeConstrained, which reports a constraint whenever the given limits differ from them.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Obtanix.Utility;

    /// <summary>
    /// An unsigned timer counted in steps of Resolution seconds. Size is in bits, so ByteCount is
    /// Size / 8.
    /// </summary>
    [Serializable]
    public class TimerDescriptor : IBasicDataTypeDescriptor
    {
        private const byte TimerServlinkTypeId = 0x42; // ComTypeTimerId = 66

                    
        const float _defaultResSec = 1f;

        /// <summary>
        /// Attributes that are absent keep Size 0 and a resolution of 1 second.
        /// </summary>
        public TimerDescriptor(XmlNode timerNode)
        {
            foreach (XmlNode timerAttr in timerNode.Attributes)
            {
                if (timerAttr.Name.Equals("Size"))
                {
                    // XmlConvert throws FormatException on text that is not an integer, and the
                    // exception is not caught here, so one bad attribute aborts the whole
                    // descriptor.
                    _size = XmlConvert.ToInt32(timerAttr.Value);
                }
                else if (timerAttr.Name.Equals("Resolution"))
                {
                    _resSec = XmlConvert.ToSingle(timerAttr.Value);
                }
                else
                {
                    Trace.WriteLine(
                        "Unexpected attribute in Timer definition.", 
                        "SID Parser");
                }
            }
        }

        public TimerDescriptor(int size, float resolutionSeconds)
        {
            _size = size;
            _resSec = resolutionSeconds;
        }

        public int Size
        {
            get { return _size; }
        }

        #region IDataTypeDescriptor Members

        public int ByteCount
        {
            // Integer division truncates: a Size of 12 gives 1 byte, and a node without a Size
            // attribute gives 0.
            get { return this.Size / 8; }
        }

        public float Resolution
        {
            get { return _resSec; }
        }
    #endregion

        #region IDataItemDescriptor Members

        /// <summary>
        /// Only sizes 8, 16 and 32 have default limits. Other sizes give null.
        /// </summary>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            switch (this.Size)
            {
                case 8:
                    // Every supported size has the same inclusive minimum of "0", while the
                    // maximums are "255", "65535" and "4294967295".
                    return new RangeLimitDescriptor(true, new TextValue(Byte.MinValue.ToString()));

                case 16:
                    return new RangeLimitDescriptor(true, new TextValue(UInt16.MinValue.ToString()));

                case 32:
                    return new RangeLimitDescriptor(true, new TextValue(UInt32.MinValue.ToString()));

                default:
                    return null;
            }
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            switch (this.Size)
            {
                case 8:
                    return new RangeLimitDescriptor(true, new TextValue(Byte.MaxValue.ToString()));

                case 16:
                    return new RangeLimitDescriptor(true, new TextValue(UInt16.MaxValue.ToString()));

                case 32:
                    return new RangeLimitDescriptor(true, new TextValue(UInt32.MaxValue.ToString()));

                default:
                    return null;
            }
        }
        #endregion

        #region IBasicDataTypeDescriptor Members

        public bool CanParse(TextValue inputValue)
        {
            // Accepts only an optional culture plus sign followed by digits, so negative numbers,
            // decimals and group separators are rejected.
            string pattern = @"^" + Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) + "?\\d+$";
            // Regex.Escape matters because a plus sign is a regex quantifier. Example: "+42" and
            // "42" match, while "-1", "1.5" and "1,000" do not.
            return (Regex.IsMatch(inputValue.AsString(), pattern));
        }

        /// <summary>
        /// For a size with no defaults (null), any given limit counts as a constraint.
        /// </summary>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // Each pair is compared with object.Equals, so null matches only null. Example: for
            // Size 8, an inclusive "0" and an inclusive "255" give false, because
            // RangeLimitDescriptor.Equals compares inclusiveness, value and parameter name.
            return (!object.Equals(this.DefaultMinimumRangeLimit(), minimum) ||
                !object.Equals(this.DefaultMaximumRangeLimit(), maximum));
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Reading passes the same _resSec, so a value written and then read back with one
            // descriptor uses one resolution both ways.
            dataStream.WriteTimer(value.AsTimeSpan(), _resSec);
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            return TextValue.FromSpaceDelimited(dataStream.ReadTimer(_resSec).ToString());
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(TimerServlinkTypeId);
        }
        #endregion

        #region IDataTypeDescriptor Members

        public TextValue CreateValue(string value)
        {
            var textValue = new TextValue(value);

            if (!CanParse(textValue))
            {
                // Text that CanParse rejects, such as "-5", never becomes a TextValue here.
                throw new ArgumentException("Invalid value");
            }

            return textValue;
        }

        #endregion

        #region IDataTypeDescriptor Members

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            // The result is in plain seconds and does not depend on the resolution.
            return value.AsTimeSpan().TotalSeconds;
        }

        #endregion

        private readonly int _size;
        /// <summary>
        /// This initializer runs before either constructor body, so the XML constructor replaces it
        /// only when a Resolution attribute exists, and the size-and-resolution constructor always
        /// replaces it.
        /// </summary>
        private readonly float _resSec = _defaultResSec;

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            if (servlinkTypeId == TimerServlinkTypeId)
            {
                // Currently only supported as 32bit = 4 bytes
                return new TimerDescriptor(32, 250f);

            }
            // Any other id returns null, so the caller can try another descriptor type.
            return null;
        }
    }
}
