using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.Sid
{
    /// <summary>
    /// A parameter value held as text together with the culture it was written in. Values read
    /// from a SID file or a device use the invariant culture; array values list their elements
    /// separated by single spaces.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(TextValueConverter))]
    public class TextValue
    {
        private readonly string _value;
        private readonly CultureInfo _cultureInfo;

        public TextValue(string value)
            : this(value, CultureInfo.InvariantCulture)
        {
        }

        public TextValue(string value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _value = value;
            _cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Wraps text in the raw, space-delimited invariant form used on the wire and in the file.
        /// </summary>
        public static TextValue FromSpaceDelimited(string value)
        {
            return new TextValue(value, CultureInfo.InvariantCulture);
        }

        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
        }

        public string AsString()
        {
            return _value;
        }

        /// <summary>
        /// The elements of an array value, split at white space.
        /// </summary>
        public string[] AsSpaceDelimitedElements()
        {
            return _value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public long AsInt64()
        {
            return Int64.Parse(_value.Trim(), NumberStyles.Integer, _cultureInfo);
        }

        /// <summary>
        /// A plain number is a count of seconds; anything else is read as a time span text.
        /// </summary>
        public TimeSpan AsTimeSpan()
        {
            double seconds;
            if (Double.TryParse(_value, NumberStyles.Float, _cultureInfo, out seconds))
            {
                return TimeSpan.FromSeconds(seconds);
            }

            return TimeSpan.Parse(_value, _cultureInfo);
        }

        public DateTime AsDateTime()
        {
            return DateTime.Parse(_value, _cultureInfo);
        }

        public override bool Equals(object obj)
        {
            var other = obj as TextValue;
            return other != null && String.Equals(_value, other._value, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
