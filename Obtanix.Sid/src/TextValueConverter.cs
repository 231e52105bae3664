/*
 * Converts between TextValue and string for TypeConverter-based callers. When a string becomes a
 * TextValue, the culture passed with that conversion is used.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.Sid
{
    public class TextValueConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only an exact TextValue instance is handled here, not a subclass; everything else
            // goes to the base converter.
            if (destinationType == typeof(string) && value != null && value.GetType() == typeof(TextValue))
            {
                return ((TextValue)value).AsString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as string;
            // Null goes to the base converter. Any other non-string object yields null below,
            // since str is then null.
            if (value == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            if (!String.IsNullOrEmpty(str))
            {
                return new TextValue(str, culture);
            }
            // An empty string also yields null rather than a TextValue.
            return null;
        }

        /// <summary>
        /// There is no CreateInstance support and there are no sub-properties, so the value is
        /// handled only as a whole string.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
