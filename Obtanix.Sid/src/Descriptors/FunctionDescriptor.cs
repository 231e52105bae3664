namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A function run by writing its invoke data item, after its argument items are written; the
    /// result items are read afterwards. The same form is used for the settings PreLoadFunction
    /// and PostLoadFunction elements.
    /// XML: &lt;Function Name="SaveValues"&gt;&lt;InvokeDataItem Name="..." Handle="..."&gt;...type...&lt;/InvokeDataItem&gt;
    /// [&lt;ArgumentDataItem .../&gt;] [&lt;ResultDataItem .../&gt;]&lt;/Function&gt;
    /// </summary>
    [Serializable]
    public class FunctionDescriptor : IFunctionDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _invokeParameterDescriptor;
        private readonly List<ParameterDescriptor> _arguments = new List<ParameterDescriptor>();
        private readonly List<ParameterDescriptor> _results = new List<ParameterDescriptor>();

        /// <summary>
        /// A malformed definition is logged and skipped; a duplicate name throws.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            try
            {
                var functionDescriptor = new FunctionDescriptor(schemaVersion, functionNode);
                functionDescriptors.Add(functionDescriptor.Name, functionDescriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in FunctionDescriptor: " + e.Message);
            }
        }

        public FunctionDescriptor(string schemaVersion, XmlNode functionNode)
        {
            _name = FunctionDataItems.ReadName(functionNode);

            foreach (XmlNode child in functionNode.ChildNodes)
            {
                switch (child.Name)
                {
                    case "InvokeDataItem":
                        _invokeParameterDescriptor = FunctionDataItems.Parse(schemaVersion, child, null);
                        break;
                    case "ArgumentDataItem":
                        _arguments.Add(FunctionDataItems.Parse(schemaVersion, child, null));
                        break;
                    case "ResultDataItem":
                        _results.Add(FunctionDataItems.Parse(schemaVersion, child, null));
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID file.", child.Name, _name), "SID Parser");
                        break;
                }
            }

            if (_invokeParameterDescriptor == null || _arguments.Contains(null) || _results.Contains(null))
            {
                throw new FormatException(string.Format("Missing or invalid data item in Function definition for {0} in SID file.", _name));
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

        public IList<ParameterDescriptor> Arguments
        {
            get { return _arguments.AsReadOnly(); }
        }

        public IList<ParameterDescriptor> Results
        {
            get { return _results.AsReadOnly(); }
        }

        public override string ToString()
        {
            return _name.ToString();
        }
    }

    /// <summary>
    /// Reads the name and the single data items of the function elements.
    /// </summary>
    internal static class FunctionDataItems
    {
        public static ParameterName ReadName(XmlNode functionNode)
        {
            XmlAttribute name = functionNode.Attributes["Name"];
            if (name == null || string.IsNullOrEmpty(name.Value))
            {
                throw new FormatException(string.Format("Missing Name in {0} definition in SID file.", functionNode.Name));
            }

            return new ParameterName(name.Value);
        }

        /// <summary>
        /// The item parsed as a data item of its own; null when it is invalid (the reason is
        /// traced).
        /// </summary>
        public static ParameterDescriptor Parse(string schemaVersion, XmlNode dataItemNode, IDictionary enumerationDescriptors)
        {
            var dataItems = new Hashtable();
            new DataItemParser(schemaVersion, dataItemNode, dataItems, dataItems, enumerationDescriptors).ParseDataItem();
            foreach (ParameterDescriptor parameterDescriptor in dataItems.Values)
            {
                if (!(parameterDescriptor.DataTypeDescriptor is BitFieldBooleanDescriptor))
                {
                    return parameterDescriptor;
                }
            }

            return null;
        }
    }
}
