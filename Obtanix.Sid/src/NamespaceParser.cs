using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Reads &lt;Namespace Name="Motor"&gt; and the items inside it. Data items, constants,
    /// enumerations, structures and structure items get the namespace path as a name prefix
    /// ("Motor.Speed", or "Motor.Drive.Speed" for a nested namespace); the other kinds keep their
    /// own names. The stack holds the names of the enclosing namespaces.
    /// </summary>
    internal class NamespaceParser
    {
        private readonly string _schemaVersion;
        private readonly XmlNode _namespaceNode;
        private readonly Hashtable _lookupTableDescriptors;
        private readonly Hashtable _arrayDescriptors;
        private readonly Hashtable _parameterDescriptors;
        private readonly Hashtable _constantDescriptors;
        private readonly Hashtable _enumerationDescriptors;
        private readonly IDictionary _eventStatusDescriptors;
        private readonly IDictionary _bitVectorEventDescriptors;
        private readonly IDictionary _logicMgrDescriptors;
        private readonly Dictionary<string, StructureDescriptor> _structureDescriptors;
        private readonly Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        private readonly Stack _namespaces;

        public NamespaceParser(string schemaVersion, XmlNode namespaceNode, Hashtable lookupTableDescriptors, Hashtable arrayDescriptors, Hashtable parameterDescriptors, Hashtable constantDescriptors, Hashtable enumerationDescriptors, IDictionary eventStatusDescriptors, IDictionary bitVectorEventDescriptors, IDictionary logicMgrDescriptors, Dictionary<string, StructureDescriptor> structureDescriptors, Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, Stack namespaces)
        {
            _schemaVersion = schemaVersion;
            _namespaceNode = namespaceNode;
            _lookupTableDescriptors = lookupTableDescriptors;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _constantDescriptors = constantDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _eventStatusDescriptors = eventStatusDescriptors;
            _bitVectorEventDescriptors = bitVectorEventDescriptors;
            _logicMgrDescriptors = logicMgrDescriptors;
            _structureDescriptors = structureDescriptors;
            _structureParameterDescriptors = structureParameterDescriptors;
            _namespaces = namespaces;
        }

        public void ParseNamespace()
        {
            // A missing Name throws before anything is pushed, so the stack needs no cleanup. The
            // exception reaches the caller. When it comes from a nested namespace, it also ends
            // parsing of the enclosing one.
            XmlAttribute name = _namespaceNode.Attributes["Name"];
            if (name == null)
            {
                throw new XmlException("Missing Name in Namespace element.");
            }

            // Dots in the name are doubled so the single dots that join the path stay unambiguous.
            // With Motor and then Drive on the stack, the prefix is "Motor.Drive.".
            _namespaces.Push(XmlConvert.DecodeName(name.Value).Replace(".", ".."));
            try
            {
                // The stack enumerates innermost first, so the path is built in reverse.
                string prefix = string.Join(".", _namespaces.Cast<string>().Reverse().ToArray()) + ".";
                foreach (XmlNode node in _namespaceNode.ChildNodes)
                {
                    ParseChild(node, prefix);
                }
            }
            finally
            {
                // The pop runs even when a child throws, so the stack is left holding only the
                // enclosing namespaces.
                _namespaces.Pop();
            }
        }

        private void ParseChild(XmlNode node, string prefix)
        {
            // Children are handled in document order, so a Structure or Enumeration must come
            // before the items that use it.
            switch (node.Name)
            {
                case "Namespace":
                    // A nested namespace shares every table and the stack, so its items go into
                    // the same collections as the outer ones.
                    new NamespaceParser(_schemaVersion, node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors,
                        _constantDescriptors, _enumerationDescriptors, _eventStatusDescriptors, _bitVectorEventDescriptors,
                        _logicMgrDescriptors, _structureDescriptors, _structureParameterDescriptors, _namespaces).ParseNamespace();
                    break;
                case "DataItem":
                    new DataItemParser(_schemaVersion, node, _arrayDescriptors, _parameterDescriptors, _enumerationDescriptors, prefix).ParseDataItem();
                    break;
                case "Constant":
                    ConstantDescriptor.Parse(_schemaVersion, node, _constantDescriptors, prefix);
                    break;
                case "Enumeration":
                    EnumerationDescriptor.Parse(node, _enumerationDescriptors, prefix);
                    break;
                case "Structure":
                    StructureDescriptor.Parse(node, _schemaVersion, _structureDescriptors, _enumerationDescriptors, prefix);
                    break;
                case "StructureItem":
                    StructureParameterDescriptor.Parse(node, _structureParameterDescriptors, _structureDescriptors, _parameterDescriptors, prefix);
                    break;
                // Lookup tables, event status entries and logic manager entries get no prefix, so
                // they share one set of names with top-level entries of the same kind.
                case "LookupTable":
                    new LookupTableParser(node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors).ParseTable();
                    break;
                case "EventStatus":
                    EventStatusDescriptor.Parse(_schemaVersion, node, _eventStatusDescriptors, _enumerationDescriptors);
                    break;
                case "LogicManager":
                    LogicManagerDescriptor.Parse(node, _logicMgrDescriptors, _enumerationDescriptors);
                    break;
                // Unknown elements are only logged, and parsing goes on.
                default:
                    Trace.WriteLine(string.Format("Unsupported element ({0}) found in Namespace in SID File.", node.Name), "SID Parser");
                    break;
            }
        }
    }
}
