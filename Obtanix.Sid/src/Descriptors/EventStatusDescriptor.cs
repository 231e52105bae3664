namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A status item that reports which events (alarms, faults) are active; the events are the
    /// items of an enumeration defined earlier.
    /// XML: &lt;EventStatus Name="Alarms" Enumeration="AlarmCodes" Handle="40" Address="..."/&gt;
    /// (or a CommunicationProperties child instead of Handle and Address).
    /// </summary>
    [Serializable]
    public class EventStatusDescriptor
    {
        public static void Parse(string schemaVersion, XmlNode eventStatusNode, IDictionary eventStatusDescriptors, Hashtable enumerationDescriptors)
        {
            try
            {
                var descriptor = new EventStatusDescriptor(eventStatusNode, enumerationDescriptors);
                // A duplicate name makes Add throw; this is logged like any other error, and the
                // first descriptor stays.
                eventStatusDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in EventStatus element: " + e.Message, "SID Parser");
            }
        }

        public EventStatusDescriptor(XmlNode eventStatusNode, IDictionary enumerationDescriptors)
        {
            uint? handle = null;
            uint? address = null;
            foreach (XmlAttribute attr in eventStatusNode.Attributes)
            {
                switch (attr.Name)
                {
                    case "Name":
                        Name = new ParameterName(attr.Value);
                        break;
                    case "Enumeration":
                        // The attribute text is used as the key as given, without a prefix or dot
                        // doubling. It must match the stored name exactly, and the enumeration
                        // must already be parsed.
                        Enumeration = enumerationDescriptors[new ParameterName(attr.Value)] as EnumerationDescriptor;
                        if (Enumeration == null)
                        {
                            throw new XmlException(string.Format("Unknown Enumeration ({0}).", attr.Value));
                        }
                        break;
                    case "Handle":
                        handle = XmlConvert.ToUInt32(attr.Value);
                        break;
                    case "Address":
                        address = XmlConvert.ToUInt32(attr.Value);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected attribute ({0}) in EventStatus in SID file.", attr.Name), "SID Parser");
                        break;
                }
            }

            // A CommunicationProperties child replaces the Handle and Address attributes as a
            // whole, even when it gives only one of them.
            CommunicationProperties = new CommunicationProperties(handle, address);
            foreach (XmlNode child in eventStatusNode.ChildNodes)
            {
                if (child.Name.Equals("CommunicationProperties"))
                {
                    CommunicationProperties = CommunicationProperties.Parse(child);
                }
            }

            // This is checked after all attributes and children, so attribute order does not
            // matter.
            if (Name == null || Enumeration == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        /// <summary>
        /// Settable, as object-file readers name the descriptor after the variable they found.
        /// </summary>
        public ParameterName Name { get; set; }

        public EnumerationDescriptor Enumeration { get; private set; }

        public CommunicationProperties CommunicationProperties { get; private set; }

        public override string ToString()
        {
            return Name == null ? string.Empty : Name.ToString();
        }
    }
}
