namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A function run by writing its invoke data item; its status data item is read until the
    /// function is done.
    /// XML: &lt;LegacyFunction2 Name="..."&gt;&lt;InvokeDataItem .../&gt;&lt;StatusDataItem .../&gt;&lt;/LegacyFunction2&gt;
    /// </summary>
    [Serializable]
    public class LegacyFunction2Descriptor : IFunctionDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _invokeParameterDescriptor;
        private readonly ParameterDescriptor _statusParameterDescriptor;

        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            // Only FormatException is caught here; any other exception, including a duplicate name
            // in Add, reaches the caller.
            try
            {
                var descriptor = new LegacyFunction2Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in LegacyFunction2Descriptor: " + e.Message);
            }
        }

        public LegacyFunction2Descriptor(string schemaVersion, XmlNode functionNode)
        {
            // The name is read first so that the messages below can include it.
            _name = FunctionDataItems.ReadName(functionNode);
            foreach (XmlNode child in functionNode.ChildNodes)
            {
                if (child.Name.Equals("InvokeDataItem"))
                {
                    // A repeated InvokeDataItem or StatusDataItem replaces the earlier one.
                    _invokeParameterDescriptor = FunctionDataItems.Parse(schemaVersion, child, null);
                }
                else if (child.Name.Equals("StatusDataItem"))
                {
                    _statusParameterDescriptor = FunctionDataItems.Parse(schemaVersion, child, null);
                }
                else
                {
                    // Unknown children, XML comments included, are only logged.
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction2 ({1}) in SID file.", child.Name, _name), "SID Parser");
                }
            }

            // Both data items are required. The check runs after every child is read, so their
            // order does not matter.
            if (_invokeParameterDescriptor == null || _statusParameterDescriptor == null)
            {
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction2 definition for {0} in SID file.", _name));
            }
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public ParameterDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
        }

        public ParameterDescriptor StatusParameterDescriptor
        {
            get { return _statusParameterDescriptor; }
        }
    }
}
