namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A named set of parameters that settings may be made of.
    /// XML: &lt;Group Name="Tuning"&gt;&lt;ParameterReference Ref="Gain"/&gt;...&lt;/Group&gt;
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        private readonly ParameterName _name;
        private readonly List<ParameterName> _parameterNames = new List<ParameterName>();

        public static void Parse(XmlNode groupNode, Hashtable groupDescriptors)
        {
            try
            {
                var group = new GroupDescriptor(groupNode);
                // A duplicate group name throws in Add and is logged; the first group stays.
                groupDescriptors.Add(group.Name, group);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in Group element: " + e.Message, "SID Parser");
            }
        }

        public GroupDescriptor(XmlNode groupNode)
        {
            XmlAttribute name = groupNode.Attributes["Name"];
            if (name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // The name is taken as given, with no prefix, decoding or dot doubling, unlike
            // constants and enumerations.
            _name = new ParameterName(name.Value);
            foreach (XmlNode child in groupNode.ChildNodes)
            {
                XmlAttribute reference = child.Attributes == null ? null : child.Attributes["Ref"];
                if (child.Name.Equals("ParameterReference") && reference != null)
                {
                    // References are not checked against the parameters here; an unknown name is
                    // kept.
                    _parameterNames.Add(new ParameterName(reference.Value));
                }
                else
                {
                    // Other children are skipped, so a group may end up empty.
                    Trace.WriteLine(string.Format("Unexpected node ({0}) in Group ({1}) in SID file.", child.Name, _name), "SID Parser");
                }
            }
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public IList<ParameterName> ParameterNames
        {
            get { return _parameterNames.AsReadOnly(); }
        }
    }
}
