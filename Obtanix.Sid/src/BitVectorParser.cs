/*
 * Reads a BitVector XML element into an integer data type of the given size and signedness. It
 * also turns each child bit element into a boolean parameter descriptor and adds it to a list
 * supplied by the caller. That list is shared with the caller and cleared at the start of each
 * ParseDataType call, so after a call it holds only that element's bits. Each bit descriptor takes
 * the base item's name, access, security levels, non-volatile group and initial value as given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    internal class BitVectorParser
    {
        private XmlNode _dataTypeNode;
        private bool _isSigned = true;
        private readonly string _baseParameterName;
        private readonly AccessType _access;
        private readonly TextValue _baseInitialValue;
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        private readonly uint _nonVolatileGroupNumber;
        private readonly List<ParameterDescriptor> _parameterDescriptors;
        private int _size;

        public BitVectorParser(string baseParameterName, AccessType access, TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber, List<ParameterDescriptor> parameterDescriptors)
        {
            _baseParameterName = baseParameterName;
            _access = access;
            _baseInitialValue = baseInitialValue;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _nonVolatileGroupNumber = nonVolatileGroupNumber;
            _parameterDescriptors = parameterDescriptors;
        }

        /// <summary>
        /// Attributes are read before the bit children because every bit descriptor uses _isSigned.
        /// Unknown attributes are only traced.
        /// </summary>
        public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode)
        {
            _dataTypeNode = dataTypeNode;
            _parameterDescriptors.Clear();
            foreach (XmlNode child in _dataTypeNode.Attributes)
            {
                if (child.Name.Equals("Size"))
                {
                    _size = XmlConvert.ToInt32(child.Value);
                }
                else if (child.Name.Equals("IsSigned"))
                {
                    _isSigned = Boolean.Parse(child.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in BitVector definition.", "SID Parser");
                }
            }

            // Size is required and must be positive. Since _size starts at 0, an element with no
            // Size attribute on the first call ends here.
            if (_size <= 0)
            {
                throw new XmlException("Unsupported BitVector size");
            }

            foreach (XmlNode bitNode in dataTypeNode.ChildNodes)
            {
                ParseBitNode(bitNode);
            }

            return new IntegerDescriptor(_size, _isSigned);
        }

        private void ParseBitNode(XmlNode bitNode)
        {
            // Name and Position are both required. Position is taken as given and is not checked
            // against the vector size here.
            string bitName = null;
            var position = 0;
            var positionFound = false;

            foreach (XmlNode child in bitNode.Attributes)
            {
                if (child.Name.Equals("Name"))
                {
                    // For base "Status" and Name "Ready", the bit is named "Status-Ready".
                    bitName = (_baseParameterName + "-" + child.Value);
                }
                else if (child.Name.Equals("Position"))
                {
                    position = XmlConvert.ToInt32(child.Value);
                    positionFound = true;
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in BitNode definition.", "SID Parser");
                }
            }

            if (bitName == null || !positionFound)
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // The descriptor refers back to the base parameter by name and holds the bit position.
            var bitDescriptor = new BitFieldBooleanDescriptor(_isSigned, new ParameterName(_baseParameterName), position);
            // ReadOnly bits get no initial value. Otherwise the bit's value is extracted from the
            // base item's initial value and keeps its culture.
            TextValue initialValue = _access == AccessType.ReadOnly ? null : new TextValue(bitDescriptor.ExtractFieldValue(_baseInitialValue), _baseInitialValue.CultureInfo);
            // Each bit shares the base item's access, security levels and non-volatile group, and
            // has no address, range, expression, units or description.
            var parameterDescriptor = new ParameterDescriptor(bitName, new CommunicationProperties(0), null, _access, false, bitDescriptor, _readSecurityLevel, _writeSecurityLevel, initialValue, null, null, null, null, null, _nonVolatileGroupNumber);
            // The descriptor built above is not hidden, whatever the base item's hidden state.
            // Bits are appended in document order.
            _parameterDescriptors.Add(parameterDescriptor);
        }
    }
}
