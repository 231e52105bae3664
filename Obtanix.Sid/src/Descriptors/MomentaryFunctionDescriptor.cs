namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A function that is on only while the user holds it: its invoke data item is written with
    /// the active value, then with the inactive value (which may be enumeration items).
    /// XML: &lt;MomentaryFunction Name="Jog" ActiveValue="1" InactiveValue="0"&gt;&lt;InvokeDataItem .../&gt;&lt;/MomentaryFunction&gt;;
    /// the values default to 1 and 0.
    /// </summary>
    [Serializable]
    public class MomentaryFunctionDescriptor : IFunctionDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _invokeParameterDescriptor;
        private readonly TextValue _activeValue;
        private readonly TextValue _inactiveValue;

        /// <summary>
        /// A malformed definition is logged and skipped, and so is a duplicate name, because
        /// Hashtable.Add throws ArgumentException. The first definition of a name is kept. Other
        /// exception types reach the caller.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors, Hashtable enumerationDescriptors)
        {
            try
            {
                var descriptor = new MomentaryFunctionDescriptor(schemaVersion, functionNode, enumerationDescriptors);
                functionDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in MomentaryFunctionDescriptor: " + e.Message);
            }
            catch (ArgumentException e)
            {
                Trace.WriteLine("Invalid value in MomentaryFunctionDescriptor: " + e.Message);
            }
        }

        public MomentaryFunctionDescriptor(string schemaVersion, XmlNode functionNode, IDictionary enumerationDescriptors)
        {
            // The name is read first so that the log messages below can name the function.
            _name = FunctionDataItems.ReadName(functionNode);
            foreach (XmlNode child in functionNode.ChildNodes)
            {
                // If there are several InvokeDataItem children, the last one wins.
                if (child.Name.Equals("InvokeDataItem"))
                {
                    _invokeParameterDescriptor = FunctionDataItems.Parse(schemaVersion, child, enumerationDescriptors);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in MomentaryFunction ({1}) in SID file.", child.Name, _name), "SID Parser");
                }
            }

            // This check must come before the values are created, because they are converted by
            // the invoke item's data type.
            if (_invokeParameterDescriptor == null)
            {
                throw new FormatException(string.Format("Missing InvokeDataItem in MomentaryFunction definition for {0} in SID file.", _name));
            }

            XmlAttribute active = functionNode.Attributes["ActiveValue"];
            XmlAttribute inactive = functionNode.Attributes["InactiveValue"];
            IDataTypeDescriptor dataType = _invokeParameterDescriptor.DataTypeDescriptor;
            // The defaults "1" and "0" go through the same conversion, so they must also be valid
            // for that type.
            _activeValue = dataType.CreateValue(active == null ? "1" : active.Value);
            _inactiveValue = dataType.CreateValue(inactive == null ? "0" : inactive.Value);
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public ParameterDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
        }

        public TextValue ActiveValue
        {
            get { return _activeValue; }
        }

        public TextValue InactiveValue
        {
            get { return _inactiveValue; }
        }
    }
}
