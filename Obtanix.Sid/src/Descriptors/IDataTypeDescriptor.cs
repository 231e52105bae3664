namespace Obtanix.Sid.Descriptors
{
    using System;

    /// <summary>
    /// The type of a SID value: its size in bytes, its default limits, and how text becomes a
    /// valid value of the type.
    /// </summary>
    public interface IDataTypeDescriptor
    {
        int ByteCount { get; }

        RangeLimitDescriptor DefaultMinimumRangeLimit();

        RangeLimitDescriptor DefaultMaximumRangeLimit();

        /// <summary>
        /// Throws ArgumentException when the text is not a value of the type.
        /// </summary>
        TextValue CreateValue(string value);

        bool SupportsTextSearch { get; }

        IConvertible ConvertToPrimitive(TextValue value);
    }

    /// <summary>
    /// A single (not array) value type that is read and written on its own.
    /// </summary>
    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        bool CanParse(TextValue inputValue);
    }

    /// <summary>
    /// A basic type whose values are shown through a format string, such as a date and time.
    /// </summary>
    public interface IFormatDescriptor : IBasicDataTypeDescriptor
    {
        string Format(TextValue value, string formatString, IFormatProvider provider);
    }

    /// <summary>
    /// A fixed number of elements of one basic type; the value lists them separated by spaces.
    /// </summary>
    public interface IArrayDescriptor : IDataTypeDescriptor
    {
        IBasicDataTypeDescriptor ElementDescriptor { get; }

        int ElementCount { get; }
    }
}
