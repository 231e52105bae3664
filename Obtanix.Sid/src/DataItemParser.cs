/*
 * Turns one Data Item XML element into a ParameterDescriptor and registers it, keyed by name, in
 * one of the caller's shared dictionaries: array types go to the array dictionary, all others to
 * the parameter dictionary. ParseDataItem runs attributes, data type and sub-elements in that
 * order. The name is needed for messages, and the data type descriptor is needed to parse the
 * initial value and range limits. The first child element is taken as the data type and the
 * remaining children as sub-elements. Bit vectors also yield one descriptor per bit, registered
 * after the main one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    internal class DataItemParser
    {
        private readonly XmlNode _dataItemNode;
        private string _name;
        private CommunicationProperties _communicationProperties;
        private AccessType _access;
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private string _units;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        private uint _nonVolatileGroupNumber;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;
        private readonly IDictionary _enumerationDescriptors;
        private readonly List<ParameterDescriptor> _bitFieldParameterDescriptors = new List<ParameterDescriptor>();
        /// <summary>
        /// Prepended directly to the item name, with no separator, for both the main descriptor and
        /// the bit-field descriptors.
        /// </summary>
        private readonly string _namePrefix;
        /// <summary>
        /// Stays null when the element has no Address attribute.
        /// </summary>
        private uint? _address;
        private ExpressionDescriptor _expressionDescriptor;
        private string _schemaVersion;
        private bool _isHidden;

        public DataItemParser(string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors, IDictionary enumerationDescriptors) : this(schemaVersion, dataItemNode, arrayDescriptors, parameterDescriptors, enumerationDescriptors, string.Empty) { }

        public DataItemParser(string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors, IDictionary enumerationDescriptors, string namePrefix)
        {
            _schemaVersion = schemaVersion;
            _dataItemNode = dataItemNode;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _namePrefix = namePrefix;
        }

        public void ParseDataItem()
        {
            try
            {
                ParseAttributes();
                ParseDataType();
                ParseSubElements();

                // Bit-field descriptors are built from the finished access, initial value and
                // security levels, so this must follow ParseSubElements.
                if (_dataTypeDescriptor is BitFieldsDescriptor)
                {
                    ((BitFieldsDescriptor) _dataTypeDescriptor).CreateParameterDescriptors(_namePrefix + _name, _access, _isHidden, _initialValue, _readSecurityLevel, _writeSecurityLevel, _nonVolatileGroupNumber, _bitFieldParameterDescriptors);
                }

                // A string type without write capacity always ends up ReadOnly, whatever the
                // Access attribute said.
                if (_dataTypeDescriptor is StringDescriptor && !((StringDescriptor) _dataTypeDescriptor).HasWriteCapacity)
                {
                    _access = AccessType.ReadOnly;
                }

                // Enumerations take their range from the descriptor when no Minimum or Maximum was
                // given. The initial value is replaced by the name GetName returns for it, built
                // with the single-argument TextValue constructor.
                if (_dataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    if (_minimum == null)
                        _minimum = _dataTypeDescriptor.DefaultMinimumRangeLimit();

                    if (_maximum == null)
                        _maximum = _dataTypeDescriptor.DefaultMaximumRangeLimit();

                    if (_initialValue != null)
                    {
                        _initialValue = new TextValue(((EnumeratedIntegerDescriptor)_dataTypeDescriptor).Enumeration.GetName(_initialValue));
                    }
                }

                var parameterDescriptor = new ParameterDescriptor(_namePrefix + _name, _communicationProperties, _address, _access, _isHidden, _dataTypeDescriptor, _readSecurityLevel, _writeSecurityLevel, _initialValue, _minimum, _maximum, _expressionDescriptor, _units, _description, _nonVolatileGroupNumber);
                if (_dataTypeDescriptor is IArrayDescriptor)
                {
                    // IDictionary.Add throws on a duplicate name; the catch below then traces it
                    // and the item is left out.
                    _arrayDescriptors.Add(parameterDescriptor.Name, parameterDescriptor);
                }
                else
                {
                    _parameterDescriptors.Add(parameterDescriptor.Name, parameterDescriptor);
                }

                // If a bit name already exists, the main descriptor and any earlier bits stay
                // registered and the remaining bits are dropped.
                foreach (ParameterDescriptor bitParameterDescriptor in _bitFieldParameterDescriptors)
                {
                    _parameterDescriptors.Add(bitParameterDescriptor.Name, bitParameterDescriptor);
                }
            }
            catch (Exception exc)
            {
                // Exceptions do not propagate, so one bad item does not stop the caller from
                // parsing others. _name may still be null if the failure came before it was read.
                Trace.WriteLine(string.Format("Error in Data Item element ({0}): {1}", _name, exc.Message), "SID Parser");
            }
        }

        private void ParseAttributes()
        {
            var hiddenAccess = false;
            var userVisible = true;
            var hiddenExplicitly = false;

            foreach (XmlNode child in _dataItemNode.Attributes)
            {
                if (child.Name.Equals("Name"))
                {
                    // XmlConvert.DecodeName turns _xHHHH_ escapes back into characters, then each
                    // dot is doubled, e.g. "A.B" becomes "A..B".
                    _name = XmlConvert.DecodeName(child.Value);
                    _name = _name.Replace(".", "..");
                }
                else if (child.Name.Equals("Handle"))
                {
                    // A CommunicationProperties sub-element parsed later replaces this value.
                    _communicationProperties = new CommunicationProperties(handle: XmlConvert.ToUInt32(child.Value));
                }
                else if (child.Name.Equals("Access"))
                {
                    // The message context uses whatever name has been read so far, which is null
                    // if Access comes before Name.
                    _access = AccessTypeFunctions.Parse(child, string.Format("Data Item ({0})", _name), out hiddenAccess);
                }
                else if (child.Name.Equals("UserVisible"))
                {
                    userVisible = XmlConvert.ToBoolean(child.Value);
                }
                else if (child.Name.Equals("Hidden"))
                {
                    hiddenExplicitly = XmlConvert.ToBoolean(child.Value);
                }
                else if (child.Name.Equals("Address"))
                {
                    _address = XmlConvert.ToUInt32(child.Value);
                }
                else
                {
                    Trace.WriteLine($"Unexpected attribute ({child.Name}) in Data Item ({_name}) in SID file.", "SID Parser");
                }
            }

            // The item is hidden if any source says so: a hidden access value, UserVisible false
            // or Hidden true.
            _isHidden = hiddenAccess || !userVisible || hiddenExplicitly;

            // The check runs after the loop, so the position of Name among the attributes does not
            // matter.
            if (_name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        private void ParseDataType()
        {

            // An item with no child elements has a null FirstChild; the resulting exception is
            // caught and traced in ParseDataItem.
            if (_dataItemNode.FirstChild.Name.Equals("BitVector"))
            {
                // Bit vectors skip expression parsing, and ParseSubElements skips Expression
                // elements, so an Expression in such an item has no effect.
                _dataTypeDescriptor = BitFieldsDescriptor.Parse(_dataItemNode.FirstChild, _enumerationDescriptors);
            }
            else
            {
                // The expression must be read before the data type because DataTypeParser receives
                // it.
                ParseExpressionDescriptor();
                _dataTypeDescriptor = new DataTypeParser(_schemaVersion, _enumerationDescriptors).ParseDataType(_dataItemNode.FirstChild, _expressionDescriptor);
            }

            if (_dataTypeDescriptor == null)
            {
                throw new XmlException("Unsupported Data Type");
            }
        }

        private void ParseExpressionDescriptor()
        {
            // Index 0 is the data type, so the scan starts at 1. When several Expression elements
            // exist, the last one wins.
            for (var j = 1; j < _dataItemNode.ChildNodes.Count; j++)
            {
                if (_dataItemNode.ChildNodes[j].Name.Equals("Expression"))
                {
                    _expressionDescriptor = new ExpressionDescriptor(_dataItemNode.ChildNodes[j]);
                }
            }
        }

        private void ParseSubElements()
        {
            // Both limits are reset so that only limits present in this element count; the
            // enumeration defaults in ParseDataItem rely on null meaning absent.
            _minimum = null;
            _maximum = null;
            var securityParser = new SecurityParser($"Data Item ({_name})");

            // For a repeated element of any kind, the last occurrence wins.
            for (var i = 1; i < _dataItemNode.ChildNodes.Count; i++)
            {
                XmlNode child = _dataItemNode.ChildNodes[i];

                if (child.Name.Equals("Expression"))
                {
                    continue;
                }
                if (child.Name.Equals("InitialValue"))
                {
                    try
                    {
                        // CreateValue interprets the text using the data type just parsed. An
                        // ArgumentException is traced and leaves the initial value unset, while
                        // other exceptions abort the whole item.
                        _initialValue = _dataTypeDescriptor.CreateValue(child.InnerText);
                    }
                    catch (ArgumentException)
                    {
                        Trace.WriteLine(string.Format("Invalid initial value in Data Item element ({0})", _name), "SID Parser");
                    }
                }
                else if (child.Name.Equals("CommunicationProperties"))
                {
                    _communicationProperties = CommunicationProperties.Parse(child);
                }
                else if (child.Name.Equals("Minimum"))
                {
                    _minimum = RangeLimitDescriptor.Parse(child, _name, _dataTypeDescriptor);
                }
                else if (child.Name.Equals("Maximum"))
                {
                    _maximum = RangeLimitDescriptor.Parse(child, _name, _dataTypeDescriptor);
                }
                else if (child.Name.Equals("Units"))
                {
                    _units = child.InnerText;
                }
                else if (child.Name.Equals("Security"))
                {
                    securityParser.Parse(child);
                }
                else if (child.Name.Equals("Description"))
                {
                    _description = child.InnerText;
                }
                else if (child.Name.Equals("NonVolatileGroupId"))
                {
                    _nonVolatileGroupNumber = XmlConvert.ToUInt32(child.InnerText);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Data Item ({1}) in SID file.", child.Name, _name), "SID Parser");
                }
            }

            // Either a Handle attribute or a CommunicationProperties element must have supplied
            // this.
            if (_communicationProperties == null)
            {
                throw new XmlException("Missing required communication properties");
            }

            // The levels are copied only after the parser has seen every Security element.
            _readSecurityLevel = securityParser.ReadLevel;
            _writeSecurityLevel = securityParser.WriteLevel;
        }
    }
}
