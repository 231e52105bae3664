namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// Servlink data-access security: a level is gained by writing its access code to the access
    /// code data item.
    /// XML: &lt;DataAccess AccessCodeHandle="200"&gt;&lt;Level Name="Service" Number="1"/&gt;...&lt;/DataAccess&gt;
    /// (the same content in a SecurityProtocol-ServlinkDA element).
    /// </summary>
    [Serializable]
    public class ServlinkDASecurityDescriptor
    {
        private readonly List<SecurityLevelDescriptor> _securityLevels = new List<SecurityLevelDescriptor>();

        public ServlinkDASecurityDescriptor(string schemaVersion, XmlNode dataAccessNode)
        {
            XmlAttribute handle = dataAccessNode.Attributes["AccessCodeHandle"];
            if (handle == null)
            {
                throw new FormatException("Missing AccessCodeHandle in Servlink data access security definition.");
            }

            // The handle is required and is read as an unsigned 32-bit number. A negative or
            // non-numeric handle fails the whole definition.
            AccessCodeHandle = XmlConvert.ToUInt32(handle.Value);
            foreach (XmlNode child in dataAccessNode.ChildNodes)
            {
                // Text and comment nodes have no attributes. Like a Level that lacks Name or
                // Number, they are only logged.
                XmlAttribute name = child.Attributes == null ? null : child.Attributes["Name"];
                XmlAttribute number = child.Attributes == null ? null : child.Attributes["Number"];
                if (child.Name.Equals("Level") && name != null && number != null)
                {
                    // Levels keep their document order, and repeated names or numbers are kept as
                    // they are.
                    _securityLevels.Add(new SecurityLevelDescriptor(XmlConvert.ToInt32(number.Value), name.Value));
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected node ({0}) in Servlink data access security definition in SID file.", child.Name), "SID Parser");
                }
            }
        }

        public uint AccessCodeHandle { get; private set; }

        public SecurityLevelDescriptor[] SecurityLevels
        {
            // A new array is returned on each call, so callers cannot change the stored list.
            get { return _securityLevels.ToArray(); }
        }
    }
}
