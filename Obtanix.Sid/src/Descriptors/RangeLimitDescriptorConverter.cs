namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Shows a range limit in property grids as its constant value or its parameter name, and
    /// turns text back into an inclusive constant limit.
    /// </summary>
    public class RangeLimitDescriptorConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var rangeLimit = value as RangeLimitDescriptor;
            if (destinationType == typeof(string) && rangeLimit != null)
            {
                // A constant limit shows its value. A limit that refers to a parameter shows the
                // parameter's escaped name.
                return rangeLimit.IsConstant ? rangeLimit.ConstantValue.AsString() : rangeLimit.ParameterName.EscapedName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            // Any text, even a parameter name, comes back as a constant limit. It is read with the
            // culture passed in.
            return new RangeLimitDescriptor(true, new TextValue(text, culture));
        }
    }
}
