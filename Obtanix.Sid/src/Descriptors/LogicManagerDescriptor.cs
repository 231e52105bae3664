namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A table of user logic rules kept by the device: each rule joins inputs to an output, both
    /// named by enumerations defined earlier.
    /// XML: &lt;LogicManager Name="Logic" Handle="50" Rules="8" Inputs="LogicInputs" Outputs="LogicOutputs"/&gt;
    /// </summary>
    [Serializable]
    public class LogicManagerDescriptor : IParameterDescriptor
    {
        public static void Parse(XmlNode logicManagerNode, IDictionary logicManagerDescriptors, Hashtable enumerationDescriptors)
        {
            try
            {
                var descriptor = new LogicManagerDescriptor(logicManagerNode, enumerationDescriptors);
                logicManagerDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in LogicManager element: " + e.Message, "SID Parser");
            }
        }

        public LogicManagerDescriptor(XmlNode logicManagerNode, IDictionary enumerationDescriptors)
        {
            // Attributes may come in any order; completeness is checked once after the loop.
            foreach (XmlAttribute attr in logicManagerNode.Attributes)
            {
                switch (attr.Name)
                {
                    case "Name":
                        Name = new ParameterName(attr.Value);
                        break;
                    case "Handle":
                        // Only a Servlink handle is set; a logic manager gets no XCP address.
                        CommunicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(attr.Value));
                        break;
                    case "Rules":
                        // A missing Rules attribute leaves 0, which the check below rejects, as it
                        // does any negative count.
                        RuleCount = XmlConvert.ToInt32(attr.Value);
                        break;
                    case "Inputs":
                        // Enumerations are looked up by the attribute text as given, so they must
                        // be parsed first and named exactly.
                        Inputs = FindEnumeration(enumerationDescriptors, attr.Value);
                        break;
                    case "Outputs":
                        Outputs = FindEnumeration(enumerationDescriptors, attr.Value);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LogicManager in SID file.", attr.Name), "SID Parser");
                        break;
                }
            }

            // An unknown attribute is only logged, but a missing one rejects the whole element.
            if (Name == null || CommunicationProperties == null || RuleCount < 1 || Inputs == null || Outputs == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        private static EnumerationDescriptor FindEnumeration(IDictionary enumerationDescriptors, string name)
        {
            var enumeration = enumerationDescriptors[new ParameterName(name)] as EnumerationDescriptor;
            if (enumeration == null)
            {
                throw new XmlException(string.Format("Unknown Enumeration ({0}).", name));
            }

            return enumeration;
        }

        public ParameterName Name { get; private set; }

        public CommunicationProperties CommunicationProperties { get; private set; }

        public int RuleCount { get; private set; }

        public EnumerationDescriptor Inputs { get; private set; }

        public EnumerationDescriptor Outputs { get; private set; }

        /// <summary>
        /// An empty rule table is always a valid default.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get { return true; }
        }

        public void Compare(LogicManagerDescriptor other, ISidDifferencesCallback sidDifferencesCallback)
        {
            var differences = new List<ParameterDifferenceType>();
            // A missing counterpart counts as a data type change only. Enumerations compare by
            // their items, so a renamed one with the same items is not a change.
            if (other == null || other.RuleCount != RuleCount || !Equals(other.Inputs, Inputs) || !Equals(other.Outputs, Outputs))
            {
                differences.Add(ParameterDifferenceType.DataType);
            }

            // Addresses are compared only when the counterpart exists.
            if (other != null && !Equals(other.CommunicationProperties, CommunicationProperties))
            {
                differences.Add(ParameterDifferenceType.Address);
            }

            // The callback runs only when something differs.
            if (differences.Count > 0)
            {
                sidDifferencesCallback.ParameterChanged(this, other, differences);
            }
        }

        public override string ToString()
        {
            return Name.ToString();
        }
    }
}
