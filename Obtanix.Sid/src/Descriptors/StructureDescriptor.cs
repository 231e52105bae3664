namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A structure type: named members, each of a basic type, laid out one after the other.
    /// XML: &lt;Structure Name="PidGains"&gt;&lt;Member Name="P"&gt;&lt;Integer Size="16"/&gt;&lt;/Member&gt;...&lt;/Structure&gt;
    /// </summary>
    [Serializable]
    public class StructureDescriptor
    {
        private readonly string _name;
        private readonly List<KeyValuePair<string, IBasicDataTypeDescriptor>> _members = new List<KeyValuePair<string, IBasicDataTypeDescriptor>>();

        /// <summary>
        /// Added under its type name behind the namespace prefix; a malformed structure is logged
        /// and left out.
        /// </summary>
        public static void Parse(XmlNode structureNode, string schemaVersion, Dictionary<string, StructureDescriptor> structureDescriptors, Hashtable enumerationDescriptors, string namePrefix)
        {
            try
            {
                var structure = new StructureDescriptor(structureNode, schemaVersion, enumerationDescriptors, namePrefix);
                // A duplicate type name makes Add throw. That error is logged like any other, and
                // the first structure is kept.
                structureDescriptors.Add(structure.Name, structure);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in Structure element: " + e.Message, "SID Parser");
            }
        }

        public StructureDescriptor(XmlNode structureNode, string schemaVersion, IDictionary enumerationDescriptors, string namePrefix)
        {
            XmlAttribute name = structureNode.Attributes["Name"];
            if (name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // With the prefix "Motor." the key becomes "Motor.PidGains". StructureItem lookups
            // depend on this key.
            _name = namePrefix + name.Value;
            var dataTypeParser = new DataTypeParser(schemaVersion, enumerationDescriptors);
            // Every child must be a valid Member. Any other node, including an XML comment,
            // rejects the whole structure.
            foreach (XmlNode member in structureNode.ChildNodes)
            {
                XmlAttribute memberName = member.Attributes == null ? null : member.Attributes["Name"];
                // Only the first child of a Member is read, and it must parse to an
                // IBasicDataTypeDescriptor. Anything else is treated as an invalid member.
                var memberType = member.FirstChild == null ? null : dataTypeParser.ParseDataType(member.FirstChild, null) as IBasicDataTypeDescriptor;
                if (!member.Name.Equals("Member") || memberName == null || memberType == null)
                {
                    throw new XmlException(string.Format("Invalid member in Structure ({0})", _name));
                }

                // Member order is the layout order, and both CreateValue and Equals rely on it.
                _members.Add(new KeyValuePair<string, IBasicDataTypeDescriptor>(memberName.Value, memberType));
            }

            if (_members.Count == 0)
            {
                throw new XmlException(string.Format("Structure ({0}) has no members", _name));
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public IList<KeyValuePair<string, IBasicDataTypeDescriptor>> Members
        {
            get { return _members.AsReadOnly(); }
        }

        public int ByteCount
        {
            get
            {
                int byteCount = 0;
                // Members are summed with no padding: members of 2, 2 and 4 bytes give 8.
                _members.ForEach(member => byteCount += member.Value.ByteCount);
                return byteCount;
            }
        }

        /// <summary>
        /// A value lists one value per member, in member order, separated by spaces.
        /// </summary>
        public TextValue CreateValue(string value)
        {
            // Example with three members: "10 2 0" gives three elements, and each is converted by
            // its member's type. Any count other than three throws ArgumentException.
            string[] values = new TextValue(value).AsSpaceDelimitedElements();
            if (values.Length != _members.Count)
            {
                throw new ArgumentException("Invalid value");
            }

            var created = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                created[i] = _members[i].Value.CreateValue(values[i]).AsString();
            }

            return TextValue.FromSpaceDelimited(string.Join(" ", created));
        }

        public override bool Equals(object obj)
        {
            // Only the members are compared, by name, type and order. The structure name is
            // ignored, so a renamed type with the same layout is equal.
            var other = obj as StructureDescriptor;
            if (other == null || other._members.Count != _members.Count)
            {
                return false;
            }

            for (int i = 0; i < _members.Count; i++)
            {
                if (other._members[i].Key != _members[i].Key || !Equals(other._members[i].Value, _members[i].Value))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only the member count is used, and equal structures always share it.
            return _members.Count;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
