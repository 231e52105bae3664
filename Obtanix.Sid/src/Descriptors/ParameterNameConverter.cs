/*
 * Lets component-model tools such as property grids convert a ParameterName to and from text.
 * Outgoing text is the name's EscapedName, and incoming text goes to the ParameterName string
 * constructor. Any other pair of types falls back to the TypeConverter base behaviour.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class ParameterNameConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((destinationType == typeof(string)) && value is ParameterName)
            {
                var parameterName = (ParameterName)value;

                return parameterName.EscapedName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var stringValue = value as string;

            // A null input goes to the base class, which reports the conversion as unsupported; a
            // string becomes a new ParameterName.
            if (value == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            else
            {
                return new ParameterName(stringValue);
            }
        }
    }
}
