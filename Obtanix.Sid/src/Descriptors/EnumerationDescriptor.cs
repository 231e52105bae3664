namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// A named list of values with names.
    /// XML: &lt;Enumeration Name="Mode"&gt;&lt;Item Name="Off" Value="0"/&gt;...&lt;/Enumeration&gt;
    /// </summary>
    [Serializable]
    public class EnumerationDescriptor
    {
        private readonly ParameterName _name;
        private readonly List<KeyValuePair<string, long>> _items = new List<KeyValuePair<string, long>>();

        /// <summary>
        /// Adds the enumeration under its name, behind the namespace prefix if there is one. A
        /// malformed definition is logged and left out.
        /// </summary>
        public static void Parse(XmlNode enumerationNode, IDictionary enumerationDescriptors, string namePrefix)
        {
            try
            {
                var enumeration = new EnumerationDescriptor(enumerationNode, namePrefix);
                enumerationDescriptors.Add(enumeration.Name, enumeration);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in Enumeration element: " + e.Message, "SID Parser");
            }
        }

        public EnumerationDescriptor(XmlNode enumerationNode, string namePrefix)
        {
            XmlAttribute name = enumerationNode.Attributes["Name"];
            if (name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // Dots are doubled as in constants, e.g. "Drive.Mode" becomes "Drive..Mode", after
            // decoding and before the prefix.
            _name = new ParameterName(namePrefix + XmlConvert.DecodeName(name.Value).Replace(".", ".."));

            foreach (XmlNode item in enumerationNode.ChildNodes)
            {
                XmlAttribute itemName = item.Attributes == null ? null : item.Attributes["Name"];
                XmlAttribute itemValue = item.Attributes == null ? null : item.Attributes["Value"];
                // Every child must be an Item; any other node, even an XML comment whose
                // Attributes is null, makes the whole enumeration invalid.
                if (!item.Name.Equals("Item") || itemName == null || itemValue == null)
                {
                    throw new XmlException(string.Format("Invalid item in Enumeration ({0})", _name));
                }

                // Duplicate names or values are kept; lookups return the first match.
                _items.Add(new KeyValuePair<string, long>(itemName.Value, XmlConvert.ToInt64(itemValue.Value)));
            }

            // A non-empty list is required, so MinimumValue and MaximumValue never return their
            // starting values.
            if (_items.Count == 0)
            {
                throw new XmlException(string.Format("Enumeration ({0}) has no items", _name));
            }
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public IList<KeyValuePair<string, long>> Items
        {
            get { return _items.AsReadOnly(); }
        }

        public long MinimumValue
        {
            get
            {
                long min = long.MaxValue;
                _items.ForEach(item => min = Math.Min(min, item.Value));
                return min;
            }
        }

        public long MaximumValue
        {
            get
            {
                long max = long.MinValue;
                _items.ForEach(item => max = Math.Max(max, item.Value));
                return max;
            }
        }

        /// <summary>
        /// The item for a name, or for a number in the value's culture; null when there is none.
        /// </summary>
        private KeyValuePair<string, long>? Find(TextValue value)
        {
            // Names match exactly and case-sensitively after trimming. They are tried before
            // numbers, so an item named "1" wins over an item whose value is 1.
            string text = value.AsString().Trim();
            foreach (var item in _items)
            {
                if (item.Key.Equals(text))
                {
                    return item;
                }
            }

            long number;
            // NumberStyles.Integer allows surrounding white space and a leading sign, but no group
            // separators, so "1,000" is not found.
            if (Int64.TryParse(text, NumberStyles.Integer, value.CultureInfo, out number))
            {
                foreach (var item in _items)
                {
                    if (item.Value == number)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public bool Contains(TextValue value)
        {
            return Find(value).HasValue;
        }

        /// <summary>
        /// The item name for a name or number; ArgumentException when it is not in the list.
        /// </summary>
        public string GetName(TextValue value)
        {
            var item = Find(value);
            if (!item.HasValue)
            {
                throw new ArgumentException(string.Format("{0} is not in Enumeration ({1})", value, _name));
            }

            return item.Value.Key;
        }

        public long GetValue(TextValue value)
        {
            var item = Find(value);
            if (!item.HasValue)
            {
                throw new ArgumentException(string.Format("{0} is not in Enumeration ({1})", value, _name));
            }

            return item.Value.Value;
        }

        public override bool Equals(object obj)
        {
            var other = obj as EnumerationDescriptor;
            // Equality compares items in order and ignores the name, so two enumerations with the
            // same items under different names are equal.
            if (other == null || other._items.Count != _items.Count)
            {
                return false;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                if (!_items[i].Equals(other._items[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The hash uses the count only, which stays consistent with Equals.
            return _items.Count;
        }

        public override string ToString()
        {
            return _name.ToString();
        }
    }
}
