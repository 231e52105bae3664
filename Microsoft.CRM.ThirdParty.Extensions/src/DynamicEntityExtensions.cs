/*
 * Reads and writes typed attribute values on a DynamicEntity's Properties collection by name. Each
 * getter first checks Contains, then casts the stored value to the expected SDK type. When the
 * property is absent, the getter returns a marker value: int.MinValue, double.MinValue,
 * decimal.MinValue, DateTime.MinValue, Guid.Empty or string.Empty. If the property is present but
 * holds another type, the cast throws InvalidCastException. Each assigner replaces the value
 * through the indexer when the name exists and otherwise adds a new typed Property object, so
 * assigning the same name twice leaves one entry. Three static helpers compare whether a property
 * is present in a current entity and an old one.
 */
using System;
using Microsoft.Crm.Sdk;

namespace Microsoft.CRM.ThirdParty.Extensions
{
    public static class DynamicEntityExtensions
    {
        /// <summary>
        /// Reads a Status property's numeric Value. int.MinValue marks a missing property, so
        /// callers must compare against that value and not against 0.
        /// </summary>
        public static int GetIntegerStatusValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Status)entity.Properties[property]).Value;
            }
            return int.MinValue;
        }

        /// <summary>
        /// Converts the Lookup's Value to text and parses it back into a Guid, so a present lookup
        /// yields its referenced id and a missing one yields Guid.Empty.
        /// </summary>
        public static Guid GetLookupAsGuidValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return new Guid(((Lookup) entity.Properties[property]).Value.ToString());
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Returns the name field of the stored Status, not its numeric Value, which
        /// GetIntegerStatusValueFor reads.
        /// </summary>
        public static string GetStringStatusValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Status)entity.Properties[property]).name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the other getters, this one does no cast: the result is whatever ToString of the
        /// stored object returns, so it gives the inner text only when that object's ToString
        /// provides it.
        /// </summary>
        public static string GetStringValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return entity.Properties[property].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the Key's Value as text; GetKeyAsGuidValueOfPropertyFor parses that same text
        /// into a Guid.
        /// </summary>
        public static string GetKeyAsStringValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Key) entity.Properties[property]).Value.ToString();
            }
            return string.Empty;
        }

        public static Guid GetKeyAsGuidValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return new Guid(((Key)entity.Properties[property]).Value.ToString());
            }
            return Guid.Empty;
        }

        /// <summary>
        /// This getter shares the int.MinValue marker with the picklist and status getters, so a
        /// stored value equal to int.MinValue cannot be told apart from a missing property.
        /// </summary>
        public static int GetIntegerValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((CrmNumber)entity.Properties[property]).Value;
            }
            return int.MinValue;
        }

        public static int GetPicklistValueOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Picklist)entity.Properties[property]).Value;
            }
            return int.MinValue;
        }

        public static string GetPicklistNameOfPropertyFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((Picklist)entity.Properties[property]).name;
            }
            return string.Empty;
        }

        /// <summary>
        /// GetFloatValueFor and GetDoubleValueFor both return double, but they cast to different
        /// SDK types, CrmFloat and CrmDouble. Calling the wrong one for a property throws
        /// InvalidCastException.
        /// </summary>
        public static double GetFloatValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((CrmFloat)entity.Properties[property]).Value;
            }
            return double.MinValue;
        }

        public static double GetDoubleValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((CrmDouble)entity.Properties[property]).Value;
            }
            return double.MinValue;
        }

        /// <summary>
        /// GetDecimalValueFor and GetMoneyValueFor both return decimal but expect CrmDecimal and
        /// CrmMoney respectively, so each must be matched to the property's actual type.
        /// </summary>
        public static decimal GetDecimalValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((CrmDecimal)entity.Properties[property]).Value;
            }
            return decimal.MinValue;
        }

        public static decimal GetMoneyValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                return ((CrmMoney)entity.Properties[property]).Value;
            }
            return decimal.MinValue;
        }

        public static DateTime GetDateTimeValueFor(this DynamicEntity entity, string property)
        {
            if (entity.Properties.Contains(property))
            {
                // UniversalTime mirrors AssignDateTimeValueForField, which stores through FromUniversal.
                return ((CrmDateTime)entity.Properties[property]).UniversalTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Runs the action on the entity once and at once; a null action throws
        /// NullReferenceException.
        /// </summary>
        public static void ApplyActionTo(this DynamicEntity entity, Action<DynamicEntity> action)
        {
            action(entity);
        }

        #region Comparing Entity Properties to Find Changes

        /// <summary>
        /// Tests to see if a property is in an old entity but not in a current entity.
        /// </summary>
        public static bool PropertyExistedButNotChanged(DynamicEntity current_entity,
                                                        DynamicEntity old_entity, string property)
        {
            bool written_in_previous = old_entity.Properties.Contains(property);
            bool written_in_now = current_entity.Properties.Contains(property);
            bool property_exists_with_changes = true;
            // Returns false only when the old entity has the property and the current one lacks
            // it. Every other combination returns true, including a property absent from both. For
            // example, old {name} and current {} gives false.
            if (written_in_previous && !written_in_now)
            {
                property_exists_with_changes = false;
            }
            return property_exists_with_changes;
        }

        /// <summary>
        /// Tests to see if a property exists in both a current entity and an old entity.
        /// </summary>
        public static bool BothContainProperty(DynamicEntity current_entity, DynamicEntity old_entity,
                                               string property)
        {
            bool written_in_current = current_entity.Properties.Contains(property);
            bool written_in_previous = old_entity.Properties.Contains(property);
            // Gives true only when both entities contain the property; if the current entity lacks
            // it, the old entity's state does not matter.
            if (written_in_current)
            {
                return written_in_previous;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tests to see if a property exists in a current entity but not in an old entity.
        /// </summary>
        public static bool PropertyAdded(DynamicEntity current_entity, DynamicEntity old_entity,
                                         string property)
        {
            bool written_in_previous = old_entity.Properties.Contains(property);
            bool written_in_now = current_entity.Properties.Contains(property);
            bool property_exists_with_changes = false;
            // Gives true only when the old entity lacks the property and the current one has it; a
            // property present in both gives false.
            if (!written_in_previous)
            {
                if (written_in_now)
                {
                    property_exists_with_changes = true;
                }
            }
            return property_exists_with_changes;
        }

        #endregion Comparing Entity Properties to Find Changes

        #region Assigning values to Dynamic Entities

        /// <summary>
        /// An existing entry is overwritten with the raw string through the indexer, while a
        /// missing one is added wrapped in a StringProperty.
        /// </summary>
        public static void AssignStringValueForField(this DynamicEntity entity, string property, string value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = value;
            }
            else
            {
                entity.Properties.Add(new StringProperty(property, value));
            }
        }

        /// <summary>
        /// Builds a new CrmBoolean from value in both branches; the other assigners follow the same
        /// pattern for their own SDK wrapper types.
        /// </summary>
        public static void AssignBooleanValueForField(this DynamicEntity entity, string property, bool value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = new CrmBoolean(value);
            }
            else
            {
                entity.Properties.Add(new CrmBooleanProperty(property, new CrmBoolean(value)));
            }
        }

        public static void AssignPicklistValueForField(this DynamicEntity entity, string property, int value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = new Picklist(value);
            }
            else
            {
                entity.Properties.Add(new PicklistProperty(property, new Picklist(value)));
            }
        }

        public static void AssignFloatValueForField(this DynamicEntity entity, string property, double value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = new CrmFloat(value);
            }
            else
            {
                entity.Properties.Add(new CrmFloatProperty(property, new CrmFloat(value)));
            }
        }

        public static void AssignDecimalValueForField(this DynamicEntity entity, string property, decimal value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = new CrmDecimal(value);
            }
            else
            {
                entity.Properties.Add(new CrmDecimalProperty(property, new CrmDecimal(value)));
            }
        }

        public static void AssignMoneyValueForField(this DynamicEntity entity, string property, decimal value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = new CrmMoney(value);
            }
            else
            {
                entity.Properties.Add(new CrmMoneyProperty(property, new CrmMoney(value)));
            }
        }

        public static void AssignNumberValueForField(this DynamicEntity entity, string property, int value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = new CrmNumber(value);
            }
            else
            {
                entity.Properties.Add(new CrmNumberProperty(property, new CrmNumber(value)));
            }
        }

        /// <summary>
        /// Both branches convert with CrmDateTime.FromUniversal, so value is expected in universal
        /// time whether the property is new or replaced.
        /// </summary>
        public static void AssignDateTimeValueForField(this DynamicEntity entity, string property, DateTime value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = CrmDateTime.FromUniversal(value);
            }
            else
            {
                entity.Properties.Add(new CrmDateTimeProperty(property, CrmDateTime.FromUniversal(value)));
            }
        }

        /// <summary>
        /// Unlike the other assigners, this one stores the caller's Lookup object as given instead
        /// of building a wrapper from a primitive value.
        /// </summary>
        public static void AssignLookupValueForField(this DynamicEntity entity, string property, Lookup value)
        {
            if (entity.Properties.Contains(property))
            {
                entity.Properties[property] = value;
            }
            else
            {
                entity.Properties.Add(new LookupProperty(property, value));
            }
        }

        #endregion Assigning values to Dynamic Entities
    }
}
