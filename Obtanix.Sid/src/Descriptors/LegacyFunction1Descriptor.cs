namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// The oldest function form: the function is run by sending its handle, without data items.
    /// XML: &lt;LegacyFunction1 Name="SaveValues" Handle="250"/&gt;
    /// </summary>
    [Serializable]
    public class LegacyFunction1Descriptor : IFunctionDescriptor
    {
        private readonly ParameterName _name;
        private readonly uint _handle;

        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            // Only FormatException is caught. An out-of-range Handle (OverflowException) or a
            // duplicate name (ArgumentException) reaches the caller.
            try
            {
                var descriptor = new LegacyFunction1Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in LegacyFunction1Descriptor: " + e.Message);
            }
        }

        public LegacyFunction1Descriptor(string schemaVersion, XmlNode functionNode)
        {
            _name = FunctionDataItems.ReadName(functionNode);
            XmlAttribute handle = functionNode.Attributes["Handle"];
            // Handle is required; without it no descriptor is added.
            if (handle == null)
            {
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name));
            }

            _handle = XmlConvert.ToUInt32(handle.Value);
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public uint Handle
        {
            get { return _handle; }
        }
    }
}
