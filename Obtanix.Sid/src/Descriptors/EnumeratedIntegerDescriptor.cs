namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// An integer whose values are the items of an enumeration defined earlier in the file.
    /// XML: &lt;EnumeratedInteger Size="8" IsSigned="false" Enumeration="Mode"/&gt;
    /// </summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor : IntegerDescriptor
    {
        private readonly EnumerationDescriptor _enumeration;

        public EnumeratedIntegerDescriptor(int size, bool isSigned, EnumerationDescriptor enumeration)
            : base(size, isSigned)
        {
            _enumeration = enumeration;
        }

        /// <summary>
        /// The enumeration is looked up by its full name in the enumerations parsed so far.
        /// </summary>
        public EnumeratedIntegerDescriptor(XmlNode enumeratedIntegerNode, IDictionary enumerationDescriptors)
            : base(enumeratedIntegerNode)
        {
            XmlAttribute enumerationName = enumeratedIntegerNode.Attributes["Enumeration"];
            if (enumerationName == null)
            {
                throw new XmlException("Missing Enumeration in EnumeratedInteger definition.");
            }

            _enumeration = enumerationDescriptors == null ? null
                : enumerationDescriptors[new ParameterName(enumerationName.Value)] as EnumerationDescriptor;
            if (_enumeration == null)
            {
                throw new XmlException(string.Format("Unknown Enumeration ({0}).", enumerationName.Value));
            }
        }

        public EnumerationDescriptor Enumeration
        {
            get { return _enumeration; }
        }

        public override RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue(_enumeration.MinimumValue.ToString(CultureInfo.InvariantCulture)));
        }

        public override RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return new RangeLimitDescriptor(true, new TextValue(_enumeration.MaximumValue.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Accepts an item name or an item's number that also fits the integer.
        /// </summary>
        public override bool CanParse(TextValue inputValue)
        {
            return _enumeration.Contains(inputValue)
                && base.CanParse(new TextValue(_enumeration.GetValue(inputValue).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The value is stored as the item's number.
        /// </summary>
        public override TextValue CreateValue(string value)
        {
            var textValue = new TextValue(value);
            if (!CanParse(textValue))
            {
                throw new ArgumentException("Invalid value");
            }

            return new TextValue(_enumeration.GetValue(textValue).ToString(CultureInfo.InvariantCulture));
        }

        public override bool Equals(object obj)
        {
            var other = obj as EnumeratedIntegerDescriptor;
            return base.Equals(obj) && other != null && Equals(_enumeration, other._enumeration);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() + " of " + _enumeration;
        }
    }
}
