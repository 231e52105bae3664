/*
 * Builds a function descriptor from a LegacyFunction3 element: its Name attribute plus a single
 * invoke parameter taken from its InvokeDataItem children. Parse wraps the XML constructor and
 * registers the result in a shared Hashtable keyed by name. The constructor throws FormatException
 * when the name is missing or no data item was collected, and Parse catches that and only traces
 * it. The second constructor builds the same object directly from values, with no checks.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;

    [Serializable]
    public class LegacyFunction3Descriptor : IFunctionDescriptor
    {
        public static UInt32 ReadyValue = 0xFE;
        public static UInt32 ErrorValue = 0xFF;

        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            try
            {
                var legacyFunction3Descriptor = new LegacyFunction3Descriptor(schemaVersion, functionNode);

                // Hashtable.Add throws ArgumentException when a function of the same name is
                // already registered; that is not caught here.
                functionDescriptors.Add(legacyFunction3Descriptor.Name, legacyFunction3Descriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in LegacyFunction3Descriptor: " + e.Message);
            }

        }

        public LegacyFunction3Descriptor(string schemaVersion, XmlNode functionNode)
        {
            // Handed to each DataItemParser below; after the loop its count is checked and its
            // first value becomes the invoke parameter.
            var invokeDataItems = new Hashtable();

            foreach (XmlNode functionNodeAttr in functionNode.Attributes)
            {
                if (functionNodeAttr.Name.Equals("Name"))
                {
                    _name = new ParameterName(functionNodeAttr.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                        "Unexpected attribute ({0}) in LegacyFunction3 ({1}) in SID file.",
                        functionNodeAttr.Name,
                        Name),
                    "SID Parser");
                }
            }

            foreach (XmlNode functionNodeChild in functionNode.ChildNodes)
            {
                if (functionNodeChild.Name.Equals("InvokeDataItem"))
                {
                    var dataItemParser = new DataItemParser(schemaVersion, functionNodeChild, null, invokeDataItems, null);

                    dataItemParser.ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                        "Unexpected child node ({0}) in LegacyFunction3 ({1}) in SID file.",
                        functionNodeChild.Name,
                        Name),
                    "SID Parser");
                }
            }

            // Both the trace and the exception carry the same message. Parse catches the
            // exception, so a bad definition is skipped and does not abort the rest of the file.
            if (Name == null || invokeDataItems.Count < 1)
            {
                Trace.WriteLine(
                    string.Format(
                    "Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.",
                    Name),
                "SID Parser");

                throw new FormatException(
                    string.Format(
                    "Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.",
                    Name));
            }

            // Exactly one item is taken. With a single InvokeDataItem that is the one used; with
            // several, the choice follows Hashtable enumeration order rather than file order.
            var enumerator = invokeDataItems.Values.GetEnumerator();

            enumerator.MoveNext();

            _invokeParameterDescriptor = (ParameterDescriptor)enumerator.Current;
        }

        public LegacyFunction3Descriptor(string name, ParameterDescriptor invokeParameterDescriptor)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
        }

        #region IDataItemDescriptor Members

        public ParameterName Name
        {
            get { return _name; }
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Hidden exactly when the invoke parameter is hidden.
        /// </summary>
        public bool IsHidden
        {
            get { return _invokeParameterDescriptor.IsHidden; }
        }

        public ParameterDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
        }
        #endregion

        private ParameterName _name;
        private ParameterDescriptor _invokeParameterDescriptor;

    }
}
