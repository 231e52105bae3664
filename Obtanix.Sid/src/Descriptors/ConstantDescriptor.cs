namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A named fixed value of the application.
    /// XML: &lt;Constant Name="MaxSpeed"&gt;&lt;Integer Size="16" IsSigned="false"/&gt;&lt;Value&gt;3000&lt;/Value&gt;&lt;/Constant&gt;
    /// </summary>
    [Serializable]
    public class ConstantDescriptor
    {
        private readonly ParameterName _name;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private readonly TextValue _value;

        /// <summary>
        /// A malformed constant, or a value that is not of its type, is logged and left out.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode constantNode, Hashtable constantDescriptors, string namePrefix)
        {
            try
            {
                var constant = new ConstantDescriptor(schemaVersion, constantNode, namePrefix);
                // A duplicate name makes Hashtable.Add throw ArgumentException, which is caught
                // below, so the first constant with that name stays.
                constantDescriptors.Add(constant.Name, constant);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in Constant element: " + e.Message, "SID Parser");
            }
        }

        public ConstantDescriptor(string schemaVersion, XmlNode constantNode, string namePrefix)
        {
            XmlAttribute name = constantNode.Attributes["Name"];
            // FirstChild is read as the data type, so the type element must come before Value.
            if (name == null || constantNode.FirstChild == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // Dots in the decoded name are doubled, e.g. "a.b" becomes "a..b"; the prefix is put
            // in front unchanged.
            _name = new ParameterName(namePrefix + XmlConvert.DecodeName(name.Value).Replace(".", ".."));
            _dataTypeDescriptor = new DataTypeParser(schemaVersion, null).ParseDataType(constantNode.FirstChild, null);
            if (_dataTypeDescriptor == null)
            {
                throw new XmlException("Unsupported Data Type");
            }

            // With several Value children the last one wins; CreateValue throws when the text does
            // not fit the type.
            foreach (XmlNode child in constantNode.ChildNodes)
            {
                if (child.Name.Equals("Value"))
                {
                    _value = _dataTypeDescriptor.CreateValue(child.InnerText);
                }
            }

            if (_value == null)
            {
                throw new XmlException(string.Format("Missing Value in Constant ({0})", _name));
            }
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public IDataTypeDescriptor DataTypeDescriptor
        {
            get { return _dataTypeDescriptor; }
        }

        public TextValue Value
        {
            get { return _value; }
        }
    }
}
