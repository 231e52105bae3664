namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// Where a parameter is reached: its Servlink handle and its XCP (memory) address.
    /// XML: &lt;CommunicationProperties&gt;&lt;Servlink Handle="12"/&gt;&lt;XCP Address="536870912"/&gt;&lt;/CommunicationProperties&gt;;
    /// a DataItem may instead carry Handle and Address attributes, which mean the same.
    /// </summary>
    [Serializable]
    public class CommunicationProperties
    {
        private readonly uint? _handle;
        private readonly uint? _xcpAddress;

        public CommunicationProperties(uint? handle = null, uint? xcpAddress = null)
        {
            _handle = handle;
            _xcpAddress = xcpAddress;
        }

        public static CommunicationProperties Parse(XmlNode communicationPropertiesNode)
        {
            uint? handle = null;
            uint? xcpAddress = null;

            // Later children override earlier ones, so a second Servlink element replaces the
            // first handle.
            foreach (XmlNode child in communicationPropertiesNode.ChildNodes)
            {
                XmlAttribute handleAttr = child.Attributes == null ? null : child.Attributes["Handle"];
                XmlAttribute addressAttr = child.Attributes == null ? null : child.Attributes["Address"];
                // XML comments, text nodes and elements without the expected attribute all fall
                // through to the log and are skipped.
                if (child.Name.Equals("Servlink") && handleAttr != null)
                {
                    // A non-numeric or out-of-range value throws FormatException or
                    // OverflowException here, and this method does not catch it.
                    handle = XmlConvert.ToUInt32(handleAttr.Value);
                }
                else if (child.Name.Equals("XCP") && addressAttr != null)
                {
                    xcpAddress = XmlConvert.ToUInt32(addressAttr.Value);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected node ({0}) in CommunicationProperties in SID file.", child.Name), "SID Parser");
                }
            }

            return new CommunicationProperties(handle, xcpAddress);
        }

        public uint? Handle
        {
            get { return _handle; }
        }

        public uint? XcpAddress
        {
            get { return _xcpAddress; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as CommunicationProperties;
            // Lifted comparison: two missing values count as equal.
            return other != null && other._handle == _handle && other._xcpAddress == _xcpAddress;
        }

        public override int GetHashCode()
        {
            // A missing value hashes to zero, so a handle with no address hashes like the handle
            // alone.
            return _handle.GetHashCode() ^ _xcpAddress.GetHashCode();
        }

        public override string ToString()
        {
            // The address is shown as eight hex digits, e.g. handle 12 and address 536870912 give
            // "Handle 12, XCP address 0x20000000"; a missing value shows "-".
            return string.Format("Handle {0}, XCP address {1}",
                _handle.HasValue ? _handle.Value.ToString() : "-",
                _xcpAddress.HasValue ? "0x" + _xcpAddress.Value.ToString("X8") : "-");
        }
    }
}
