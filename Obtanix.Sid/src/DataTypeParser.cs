using System.Collections;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Builds the data type descriptor of one type element: Integer, EnumeratedInteger, String,
    /// Timer, WgTime, BitVector or Array (of one of the others). Unknown elements give null.
    /// </summary>
    internal class DataTypeParser
    {
        private readonly string _schemaVersion;
        private readonly IDictionary _enumerationDescriptors;

        public DataTypeParser(string schemaVersion, IDictionary enumerationDescriptors)
        {
            _schemaVersion = schemaVersion;
            _enumerationDescriptors = enumerationDescriptors;
        }

        /// <summary>
        /// The expression of a derived item does not change its stored type.
        /// </summary>
        public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode, ExpressionDescriptor expressionDescriptor)
        {
            switch (dataTypeNode.Name)
            {
                case "Integer":
                    return new IntegerDescriptor(dataTypeNode);
                case "EnumeratedInteger":
                    return new EnumeratedIntegerDescriptor(dataTypeNode, _enumerationDescriptors);
                case "String":
                    return new StringDescriptor(dataTypeNode);
                case "Timer":
                    return new TimerDescriptor(dataTypeNode);
                case "WgTime":
                    return new WgTimeDescriptor(dataTypeNode);
                case "BitVector":
                    return BitFieldsDescriptor.Parse(dataTypeNode, _enumerationDescriptors);
                case "Array":
                    return ParseArray(dataTypeNode);
                default:
                    return null;
            }
        }

        /// <summary>
        /// &lt;Array Length="n"&gt; holding one basic type element.
        /// </summary>
        private IDataTypeDescriptor ParseArray(XmlNode arrayNode)
        {
            XmlAttribute length = arrayNode.Attributes["Length"];
            if (length == null || arrayNode.FirstChild == null)
            {
                throw new XmlException("Invalid Array definition.");
            }

            int elementCount = XmlConvert.ToInt32(length.Value);
            var elementDescriptor = ParseDataType(arrayNode.FirstChild, null) as IBasicDataTypeDescriptor;
            if (elementCount < 1 || elementDescriptor == null)
            {
                throw new XmlException("Invalid Array definition.");
            }

            return new ArrayDescriptor(elementDescriptor, elementCount);
        }
    }
}
