/*
 * Reads typed values out of a DynamicEntity's property bag. Each reader first checks that the
 * property is present, then casts it to the SDK wrapper type for that getter and unwraps its
 * value. A missing property gives a fallback value instead of throwing: an empty string,
 * Guid.Empty, or the MinValue of the return type. Callers must therefore compare against that
 * fallback, not against null. A property that is present but holds another wrapper type makes the
 * cast throw InvalidCastException. ApplyActionTo just runs a delegate on the entity and returns
 * nothing.
 */
namespace Microsoft.CRM.ThirdParty.Extensions
{
    using System;
    using Microsoft.Crm.Sdk;

    public static class DynamicEntityExtensions
    {
        public static string GetStringValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                // There is no cast here, so the result is whatever the stored object's ToString
                // gives, which may differ from the unwrapped value the typed getters return.
                return entity.Properties[property].ToString();
            }

            return string.Empty;
        }

        public static string GetKeyAsStringValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.Key)entity.Properties[property]).Value.ToString();
            }

            return string.Empty;
        }

        public static Guid GetKeyAsGuidValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                // The key's value is turned into text and parsed back, so text that is not in a
                // Guid format makes the Guid constructor throw FormatException.
                return new Guid(((Microsoft.Crm.Sdk.Key)entity.Properties[property]).Value.ToString());
            }

            return Guid.Empty;
        }

        public static int GetIntegerValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.CrmNumber)entity.Properties[property]).Value;
            }

            // int.MinValue marks a missing property, so a stored value equal to int.MinValue looks
            // the same as an absent one.
            return int.MinValue;
        }

        public static int GetPicklistValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.Picklist)entity.Properties[property]).Value;
            }

            return int.MinValue;
        }

        public static string GetPicklistNameOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                // This returns the picklist's display name, while GetPicklistValueOfPropertyFor
                // returns its numeric value.
                return ((Microsoft.Crm.Sdk.Picklist)entity.Properties[property]).name;
            }

            return string.Empty;
        }

        public static double GetFloatValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.CrmFloat)entity.Properties[property]).Value;
            }

            // Both float and double getters use double.MinValue as the fallback, so callers test
            // for it the same way.
            return double.MinValue;
        }

        public static double GetDoubleValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.CrmDouble)entity.Properties[property]).Value;
            }

            return double.MinValue;
        }

        public static decimal GetDecimalValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.CrmDecimal)entity.Properties[property]).Value;
            }

            return decimal.MinValue;
        }

        public static decimal GetMoneyValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Microsoft.Crm.Sdk.CrmMoney)entity.Properties[property]).Value;
            }

            return decimal.MinValue;
        }

        public static DateTime GetDateTimeValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                // UserTime is returned, so the result is the user-facing time rather than a
                // universal one.
                return ((Microsoft.Crm.Sdk.CrmDateTime)entity.Properties[property]).UserTime;
            }

            return DateTime.MinValue;
        }

        public static void ApplyActionTo(this DynamicEntity entity, Action<DynamicEntity> action)
        {
            // A null action throws NullReferenceException here.
            action(entity);
        }
    }
}
