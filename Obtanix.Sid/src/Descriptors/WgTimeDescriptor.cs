/*
 * Describes a time value stored as an offset from BaseTime and shown as either a date-time or a
 * time span. ToIComparable parses text into a DateTime or TimeSpan. It tries the raw "seconds
 * milliseconds" form first; otherwise the configured WgTimeType decides, and Unknown tries
 * date-time before time span. CreateValue and ReadValueFromStream format values back to text by
 * the same type rule. WriteValueToStream turns any parsed value into an offset before writing, and
 * range checks, comparison and conversion to primitives all go through ToIComparable.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Obtanix.Utility;

    [Serializable]
    public class WgTimeDescriptor : IFormatDescriptor
    {
        private const byte WgTimeServlinkTypeId = 0x40; // WgTypeTimeId = 64
        internal const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public enum WgTimeType
        {
            /// <summary>
            /// With Unknown, each value picks its form: offsets that stay within BaseTime's year
            /// show as time spans, later ones as date-times.
            /// </summary>
            Unknown,
            DateTime,
            TimeSpan
        }
        public static readonly DateTime BaseTime = new DateTime(1970, 1, 1);
        public WgTimeDescriptor()
        { }

        public WgTimeDescriptor(WgTimeType type)
        {
            _type = type;
        }

        public WgTimeDescriptor(XmlNode wgTimeNode)
        {
            // Only Type is read. A Type value other than DateTime or TimeSpan leaves the type
            // Unknown, with no trace message.
            foreach (XmlNode attribute in wgTimeNode.Attributes)
            {
                if (attribute.Name.Equals("Type"))
                {
                    if (attribute.Value.Equals("DateTime"))
                    {
                        _type = WgTimeType.DateTime;
                    }
                    else if (attribute.Value.Equals("TimeSpan"))
                    {
                        _type = WgTimeType.TimeSpan;
                    }
                }
                else
                {
                    Trace.WriteLine(
                        "Unexpected attribute in WgTime definition.",
                        "SID Parser");
                }
            }
        }

        public WgTimeType Type
        {
            get { return _type; }
        }

        private WgTimeType _type;

        #region IDataTypeDescriptor Members

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // The default minimum is BaseTime itself, formatted by CreateValue for this type; for
            // Unknown or TimeSpan that is "00:00:00".
            return new RangeLimitDescriptor(true, CreateValue(BaseTime));
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            // The max value of WgTime as DateTime, with fraction, as published in the raw data sequence.
            DateTime max = BaseTime.AddSeconds(UInt32.MaxValue);
            max = max.AddMilliseconds(UInt32.MaxValue);

            // Both default limits are inclusive; IsRangeConstrained compares given limits against
            // them.
            return new RangeLimitDescriptor(true, CreateValue(max));
        }

        public int ByteCount
        {
            get { return 8; } // 4 bytes for Whole Seconds + 4 bytes for fraction
        }
        #endregion

        #region IDataItemDescriptor Members

        public bool CanParse(TextValue inputValue)
        {
            // True when ToIComparable yields a DateTime or TimeSpan, and false when it yields
            // null.
            return ToIComparable(inputValue) != null;
        }

        private IComparable ToIComparable(TextValue inputValue)
        {
            // Matches how the value is written to the device.   
            string wgTimeInvariantPattern = @"^\d{1,10}\s\d{1,10}$";

            // The raw pattern is tried only for text with no culture or the invariant culture. It
            // needs two runs of 1 to 10 digits separated by one whitespace character.
            if (inputValue.CultureInfo == null ||
                inputValue.CultureInfo.Equals(System.Globalization.CultureInfo.InvariantCulture))
            {
                if (Regex.IsMatch(inputValue.AsString(), wgTimeInvariantPattern))
                {
                    string[] parts = inputValue.AsString().Split(' ');
                    // The second number is milliseconds, as in CreateValue(string): "5 500" is 5.5 s.
                    var dateTime = BaseTime.AddSeconds(double.Parse(parts[0]) + (double.Parse(parts[1])/1000.0));

                    // Example: "86400 0" is one day after BaseTime, still in its year, so it
                    // returns a one-day TimeSpan. "31536000 0" is 365 days on, which reaches the
                    // next year, so it returns a DateTime.
                    if (dateTime.Year == BaseTime.Year)
                        return new TimeSpan(dateTime.Subtract(BaseTime).Ticks);
                    
                    return dateTime;
                }
            }

            // Text not in the raw form, or carrying a non-invariant culture, is parsed according
            // to the type.
            switch ((_type))
            {
                case WgTimeType.DateTime:
                    return ParseAsDateTime(inputValue);

                case WgTimeType.TimeSpan:
                    return ParseAsTimeSpan(inputValue);

                default:
                    // With Unknown, a date-time reading wins whenever both would succeed.
                    return ParseAsDateTime(inputValue) ?? ParseAsTimeSpan(inputValue);
            }
        }

        private IComparable ParseAsDateTime(TextValue inputValue)
        {
            try
            {
                // Any exception is turned into null, so callers test a single result for failure.
                return inputValue.AsDateTime();
            }
            catch (Exception)
            {
                // Want to handle all exceptions with one clean function.
                return null;
            }
        }

        private IComparable ParseAsTimeSpan(TextValue inputValue)
        {
            try
            {
                return inputValue.AsTimeSpan();
            }
            catch (Exception)
            {
                // Want to handle all exceptions with one clean function.
                return null;
            }
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // A limit counts as a constraint when either end differs from its default under
            // RangeLimitDescriptor.Equals.
            return (!this.DefaultMinimumRangeLimit().Equals(minimum) ||
                !this.DefaultMaximumRangeLimit().Equals(maximum));
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            IComparable comparableValue = ToIComparable(value);

            if (comparableValue == null)
            {
                throw new ArgumentException("Value was invalid");
            }

            // A DateTime becomes its offset from BaseTime, so the stream always receives a
            // TimeSpan.
            TimeSpan timeSpan = (comparableValue is DateTime) ? 
                ToTimeSpan((DateTime)comparableValue) : (TimeSpan)comparableValue;

            dataStream.WriteWgTime(timeSpan);
        }

        public void WriteValueToStream(DateTime value, DataStream dataStream)
        {
            dataStream.WriteWgTime(ToTimeSpan(value));
        }

        private TimeSpan ToTimeSpan(DateTime value)
        {
            return value.Subtract(BaseTime);
        }
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            var timeSpan = dataStream.ReadWgTime();
            DateTime dateTime = BaseTime.Add(timeSpan);
            // The offset read from the stream goes back through CreateValue, so its text form
            // follows the descriptor's type.
            return CreateValue(dateTime);
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(WgTimeServlinkTypeId);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // Both values must parse, and to the same kind, because DateTime and TimeSpan compare
            // only with their own type.
            return ToIComparable(value1).CompareTo(ToIComparable(value2));
        }

        public string FormatValue(IFormattable value, System.Globalization.CultureInfo cultureInfo)
        {
            // Uses the same pattern CreateValue uses for date-times; cultureInfo controls the time
            // separator.
            return value.ToString(DateTimeFormat, cultureInfo);
        }

        public string Format(TextValue value, string formatString, IFormatProvider provider)
        {
            // A time span is shown as its offset from BaseTime, as ReadValueFromStream reads it.
            IComparable comparableValue = ToIComparable(value);
            DateTime dateTime = (comparableValue is TimeSpan) ?
                BaseTime.Add((TimeSpan)comparableValue) : value.AsDateTime();
            return dateTime.ToString(formatString, provider);
        }

        #endregion

        #region IDataTypeDescriptor Members

        public TextValue CreateValue(string value)
        {
            // Expects "seconds milliseconds". Text without a space leaves no parts[1], and
            // UInt32.Parse throws on negatives, non-digits and values above UInt32.MaxValue. For
            // example, "90 250" gives BaseTime plus 90.25 seconds.
            string [] parts = value.Split(' ');
            var dateTime = BaseTime.AddSeconds(UInt32.Parse(parts[0]));
            dateTime = dateTime.AddMilliseconds(UInt32.Parse(parts[1]));
            return CreateValue(dateTime);
        }

        public TextValue CreateValue(DateTime dateTime)
        {
            string formattedValue;
            switch (_type)
            {
                case WgTimeType.DateTime:
                    formattedValue = dateTime.ToString(DateTimeFormat);
                    break;

                case WgTimeType.TimeSpan:
                    // TimeSpan.ToString gives the constant format, for example "00:01:30.2500000"
                    // for 90.25 seconds.
                    formattedValue = dateTime.Subtract(BaseTime).ToString();
                    break;

                default:
                    // Same rule as the raw form in ToIComparable: within BaseTime's year the text
                    // is a span, otherwise a date-time.
                    if (dateTime.Year == BaseTime.Year)
                        formattedValue = dateTime.Subtract(BaseTime).ToString();
                    else
                        formattedValue = dateTime.ToString(DateTimeFormat);
                    break;
            }

            return new TextValue(formattedValue);
        }

        #endregion

        #region IDataTypeDescriptor Members

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            object dataValue = this.ToIComparable(value);
            if (dataValue is TimeSpan)
            {
                // Spans become total seconds as a double, for example 90.25; a DateTime is
                // returned as it is.
                return ((TimeSpan)dataValue).TotalSeconds;
            }
            return (IConvertible)dataValue;
        }

        #endregion

        public override bool Equals(object other)
        {
            var otherWgTimeDescriptor = other as WgTimeDescriptor;
            
            if (otherWgTimeDescriptor == null)
            {
                return false;
            }

            // Two descriptors are equal when their WgTimeType matches.
            return (_type == otherWgTimeDescriptor._type);
        }

        public override int GetHashCode()
        {
            return _type.GetHashCode();
        }

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            if (servlinkTypeId == WgTimeServlinkTypeId)
            {
                // A descriptor built from the type id has type Unknown, so each value chooses span
                // or date-time form by its year.
                return new WgTimeDescriptor();
            }
            return null;
        }

    }
}
