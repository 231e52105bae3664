using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Reads &lt;LookupTable Name="Curve" NumberInputParamRef="CurvePoints"&gt;&lt;Input Ref="CurveX"/&gt;&lt;Output Ref="CurveY"/&gt;&lt;/LookupTable&gt;.
    /// Input and Output name arrays defined earlier in the file; a table that does not resolve is
    /// logged and left out.
    /// </summary>
    internal class LookupTableParser
    {
        private readonly XmlNode _lookupTableNode;
        private readonly IDictionary _lookupTableDescriptors;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;

        public LookupTableParser(XmlNode lookupTableNode, IDictionary lookupTableDescriptors, IDictionary arrayDescriptors, IDictionary parameterDescriptors)
        {
            _lookupTableNode = lookupTableNode;
            _lookupTableDescriptors = lookupTableDescriptors;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
        }

        /// <summary>
        /// Every error is caught and logged, including a duplicate table name, and the table is
        /// then left out.
        /// </summary>
        public void ParseTable()
        {
            string name = null;
            try
            {
                ParameterName numberInputParamRef = null;
                ParameterDescriptor input = null;
                ParameterDescriptor output = null;

                foreach (XmlAttribute attr in _lookupTableNode.Attributes)
                {
                    if (attr.Name.Equals("Name"))
                    {
                        // Dots are doubled as in other names. No namespace prefix is added, even
                        // inside a Namespace.
                        name = XmlConvert.DecodeName(attr.Value).Replace(".", "..");
                    }
                    else if (attr.Name.Equals("NumberInputParamRef"))
                    {
                        numberInputParamRef = new ParameterName(attr.Value);
                    }
                    else
                    {
                        // name can still be null here if the Name attribute comes later.
                        Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LookupTable ({1}) in SID file.", attr.Name, name), "SID Parser");
                    }
                }

                foreach (XmlNode child in _lookupTableNode.ChildNodes)
                {
                    if (child.Name.Equals("Input"))
                    {
                        // A repeated Input or Output element replaces the earlier one.
                        input = FindArray(child);
                    }
                    else if (child.Name.Equals("Output"))
                    {
                        output = FindArray(child);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Unexpected node ({0}) in LookupTable ({1}) in SID file.", child.Name, name), "SID Parser");
                    }
                }

                // NumberInputParamRef is optional, and the parameter it names is not looked up
                // here.
                if (name == null || input == null || output == null)
                {
                    throw new XmlException("Missing required attribute(s)");
                }

                var lookupTable = new LookupTableDescriptor(name, input, output, numberInputParamRef);
                _lookupTableDescriptors.Add(lookupTable.Name, lookupTable);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("Error in LookupTable element ({0}): {1}", name, exc.Message), "SID Parser");
            }
        }

        private ParameterDescriptor FindArray(XmlNode referenceNode)
        {
            XmlAttribute reference = referenceNode.Attributes["Ref"];
            // The table fails if the Ref attribute is missing, if the name is unknown, or if the
            // entry is not a ParameterDescriptor.
            var array = reference == null ? null : _arrayDescriptors[new ParameterName(reference.Value)] as ParameterDescriptor;
            if (array == null)
            {
                throw new XmlException(string.Format("Unknown array in {0} of LookupTable.", referenceNode.Name));
            }

            return array;
        }
    }
}
