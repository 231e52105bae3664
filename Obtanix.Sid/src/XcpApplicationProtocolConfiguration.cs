using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Obtanix.Sid
{
    /// <summary>
    /// The document-wide XCP settings: the packet sizes from the root CommunicationProperties
    /// element (&lt;CommunicationProperties&gt;&lt;XCP MaxCto="8" MaxDto="8"/&gt;&lt;/CommunicationProperties&gt;)
    /// and the seed-and-key library of the XCP security protocol (Path attribute, relative to the
    /// SID file's folder).
    /// </summary>
    public class XcpApplicationProtocolConfiguration
    {
        /// <summary>
        /// Both values default to 8 and keep that value when the element or the attribute is
        /// missing.
        /// </summary>
        public int MaxCto { get; private set; } = 8;

        public int MaxDto { get; private set; } = 8;

        public string SeedAndKeyFunctionDllPath { get; private set; }

        public void ParseCommunicationProperties(XmlNode xcpNode)
        {
            // A missing element is only logged, unlike a missing seed-and-key path, which throws.
            if (xcpNode == null || !xcpNode.Name.Equals("XCP"))
            {
                Trace.WriteLine("Missing XCP element in CommunicationProperties in SID file.", "SID Parser");
                return;
            }

            foreach (XmlAttribute attr in xcpNode.Attributes)
            {
                if (attr.Name.Equals("MaxCto"))
                {
                    // A non-numeric value throws FormatException to the caller.
                    MaxCto = XmlConvert.ToInt32(attr.Value);
                }
                else if (attr.Name.Equals("MaxDto"))
                {
                    MaxDto = XmlConvert.ToInt32(attr.Value);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in XCP CommunicationProperties in SID file.", attr.Name), "SID Parser");
                }
            }
        }

        public void ParseSeedKeyDll(XmlNode seedKeyNode, string sidDirectory)
        {
            XmlAttribute path = seedKeyNode.Attributes["Path"];
            if (path == null || string.IsNullOrEmpty(path.Value))
            {
                throw new FormatException(string.Format("Missing seed and key library path in {0} in SID file.", seedKeyNode.Name));
            }

            // Path.Combine returns a rooted Path unchanged. A relative one is joined to the
            // folder: "C:\Sid" and "keys\sk.dll" give "C:\Sid\keys\sk.dll". With no folder, the
            // path stays relative to the working directory.
            SeedAndKeyFunctionDllPath = Path.Combine(sidDirectory ?? string.Empty, path.Value);
        }
    }
}
