namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// An integer data item whose single bits are also parameters of their own.
    /// XML: &lt;BitVector Size="16" IsSigned="false"&gt;&lt;Bit Name="Run" Position="0"/&gt;...&lt;/BitVector&gt;;
    /// IsSigned defaults to true. Bit "Run" of item "Status" becomes parameter "Status-Run".
    /// </summary>
    [Serializable]
    public class BitFieldsDescriptor : IntegerDescriptor
    {
        private readonly List<KeyValuePair<string, int>> _bits = new List<KeyValuePair<string, int>>();

        public static BitFieldsDescriptor Parse(XmlNode bitVectorNode, IDictionary enumerationDescriptors)
        {
            return new BitFieldsDescriptor(bitVectorNode);
        }

        private BitFieldsDescriptor(XmlNode bitVectorNode)
            : base(bitVectorNode)
        {
            // Every child node must carry Name and Position, whatever its kind. Any child without
            // them fails the parse.
            foreach (XmlNode bitNode in bitVectorNode.ChildNodes)
            {
                XmlAttribute name = bitNode.Attributes == null ? null : bitNode.Attributes["Name"];
                XmlAttribute position = bitNode.Attributes == null ? null : bitNode.Attributes["Position"];
                if (name == null || position == null)
                {
                    throw new XmlException("Missing required attribute(s)");
                }

                int bitPosition = XmlConvert.ToInt32(position.Value);
                // Size comes from the base constructor. For example, Size 16 allows positions 0 to
                // 15.
                if (bitPosition < 0 || bitPosition >= Size)
                {
                    throw new XmlException(string.Format("Bit ({0}) lies outside the BitVector", name.Value));
                }

                // Bits are kept in document order. Duplicate names or positions are not rejected.
                _bits.Add(new KeyValuePair<string, int>(name.Value, bitPosition));
            }
        }

        public IList<KeyValuePair<string, int>> Bits
        {
            // A read-only view; callers cannot change the bits.
            get { return _bits.AsReadOnly(); }
        }

        /// <summary>
        /// One boolean parameter per bit, sharing the item's access, hiding, security levels and
        /// non-volatile group; a bit's initial value is taken from the item's initial value.
        /// </summary>
        public void CreateParameterDescriptors(string baseParameterName, AccessType access, bool isHidden, TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber, List<ParameterDescriptor> parameterDescriptors)
        {
            foreach (var bit in _bits)
            {
                var bitDescriptor = new BitFieldBooleanDescriptor(IsSigned, new ParameterName(baseParameterName), bit.Value);
                // A null base initial value stays null. Otherwise, for example, base "5" gives
                // "True" for position 0.
                TextValue initialValue = baseInitialValue == null
                    ? null
                    : new TextValue(bitDescriptor.ExtractFieldValue(baseInitialValue), baseInitialValue.CultureInfo);
                // The parameter name joins the item and bit names, e.g. "Status-Run".
                parameterDescriptors.Add(new ParameterDescriptor(baseParameterName + "-" + bit.Key, new CommunicationProperties(0), null, access, isHidden, bitDescriptor, readSecurityLevel, writeSecurityLevel, initialValue, null, null, null, null, null, nonVolatileGroupNumber));
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as BitFieldsDescriptor;
            // The bits are compared pairwise in order, so the same bits listed in a different
            // order are unequal.
            if (!base.Equals(obj) || other == null || other._bits.Count != _bits.Count)
            {
                return false;
            }

            for (int i = 0; i < _bits.Count; i++)
            {
                if (!_bits[i].Equals(other._bits[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The bits are not hashed. Equal descriptors still share the base hash.
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "BitVector" + Size;
        }
    }
}
