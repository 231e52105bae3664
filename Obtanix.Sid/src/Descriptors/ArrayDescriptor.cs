namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Linq;

    /// <summary>
    /// A fixed number of elements of one basic type.
    /// XML: &lt;Array Length="16"&gt;&lt;Integer Size="8" IsSigned="false"/&gt;&lt;/Array&gt;.
    /// A value lists up to Length elements separated by spaces.
    /// </summary>
    [Serializable]
    public class ArrayDescriptor : IArrayDescriptor
    {
        private readonly IBasicDataTypeDescriptor _elementDescriptor;
        private readonly int _elementCount;

        public ArrayDescriptor(IBasicDataTypeDescriptor elementDescriptor, int elementCount)
        {
            _elementDescriptor = elementDescriptor;
            _elementCount = elementCount;
        }

        public IBasicDataTypeDescriptor ElementDescriptor
        {
            get { return _elementDescriptor; }
        }

        public int ElementCount
        {
            get { return _elementCount; }
        }

        public int ByteCount
        {
            get { return _elementDescriptor.ByteCount * _elementCount; }
        }

        /// <summary>
        /// The limits hold for each element.
        /// </summary>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return _elementDescriptor.DefaultMinimumRangeLimit();
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return _elementDescriptor.DefaultMaximumRangeLimit();
        }

        /// <summary>
        /// Each element must be a value of the element type; more elements than Length throw.
        /// </summary>
        public TextValue CreateValue(string value)
        {
            string[] elements = new TextValue(value).AsSpaceDelimitedElements();
            if (elements.Length == 0 || elements.Length > _elementCount)
            {
                throw new ArgumentException("Invalid value");
            }

            return TextValue.FromSpaceDelimited(string.Join(" ", elements.Select(element => _elementDescriptor.CreateValue(element).AsString()).ToArray()));
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ArrayDescriptor;
            return other != null && other._elementCount == _elementCount && Equals(other._elementDescriptor, _elementDescriptor);
        }

        public override int GetHashCode()
        {
            return _elementCount;
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]", _elementDescriptor, _elementCount);
        }
    }
}
