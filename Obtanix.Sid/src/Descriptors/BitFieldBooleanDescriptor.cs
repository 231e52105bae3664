namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Globalization;

    /// <summary>
    /// One bit of a BitVector data item, seen as a boolean ("True" or "False").
    /// </summary>
    [Serializable]
    public class BitFieldBooleanDescriptor : IBasicDataTypeDescriptor
    {
        private readonly bool _isSigned;
        private readonly ParameterName _baseParameterName;
        private readonly int _position;

        public BitFieldBooleanDescriptor(bool isSigned, ParameterName baseParameterName, int position)
        {
            _isSigned = isSigned;
            _baseParameterName = baseParameterName;
            _position = position;
        }

        public ParameterName BaseParameterName
        {
            get { return _baseParameterName; }
        }

        public int Position
        {
            get { return _position; }
        }

        /// <summary>
        /// The bit lives inside the base item, so it takes no bytes of its own.
        /// </summary>
        public int ByteCount
        {
            get { return 0; }
        }

        /// <summary>
        /// The bit's value within the base item's whole-number value; e.g. position 2 of "5" is
        /// "True".
        /// </summary>
        public string ExtractFieldValue(TextValue baseValue)
        {
            // For example, 5 is binary 101. Position 2 gives True, position 1 gives False.
            long value = baseValue.AsInt64();
            // The shift is arithmetic, so a negative base value such as -1 gives True at every
            // position.
            return ((value >> _position) & 1) == 1 ? Boolean.TrueString : Boolean.FalseString;
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue(Boolean.FalseString));
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue(Boolean.TrueString));
        }

        public bool CanParse(TextValue inputValue)
        {
            return ToBoolean(inputValue.AsString()).HasValue;
        }

        public TextValue CreateValue(string value)
        {
            bool? boolean = ToBoolean(value);
            if (!boolean.HasValue)
            {
                throw new ArgumentException("Invalid value");
            }

            // Normalises any accepted input to "True" or "False".
            return new TextValue(boolean.Value ? Boolean.TrueString : Boolean.FalseString);
        }

        private static bool? ToBoolean(string value)
        {
            // Accepts "true" or "false" in any case, and "1" or "0", after trimming. Anything else
            // gives null.
            string text = value.Trim();
            bool result;
            if (Boolean.TryParse(text, out result))
            {
                return result;
            }

            if (text == "1" || text == "0")
            {
                return text == "1";
            }

            return null;
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            // Unparseable text counts as false.
            return ToBoolean(value.AsString()) ?? false;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BitFieldBooleanDescriptor;
            return other != null && other._position == _position && other._isSigned == _isSigned
                && Equals(other._baseParameterName, _baseParameterName);
        }

        public override int GetHashCode()
        {
            // Only the position is hashed. Objects that are equal always share it, so this stays
            // consistent with Equals.
            return _position;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Bit{0} of {1}", _position, _baseParameterName);
        }
    }
}
