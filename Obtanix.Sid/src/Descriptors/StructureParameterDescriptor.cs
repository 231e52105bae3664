namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// A parameter whose type is a structure defined earlier.
    /// XML: &lt;StructureItem Name="Loop1" Type="PidGains" Handle="60" Address="..." Access="ReadWrite"&gt;
    /// [&lt;InitialValue&gt;10 2 0&lt;/InitialValue&gt;]&lt;/StructureItem&gt;. Inside a namespace the type is
    /// looked up first in that namespace, then by the name as written.
    /// </summary>
    [Serializable]
    public class StructureParameterDescriptor : IParameterDescriptor
    {
        public static void Parse(XmlNode structureItemNode, Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, Dictionary<string, StructureDescriptor> structureDescriptors, Hashtable parameterDescriptors, string namePrefix)
        {
            try
            {
                // Every exception is caught, including a duplicate name from Add, so a bad item is
                // only logged.
                var descriptor = new StructureParameterDescriptor(structureItemNode, structureDescriptors, namePrefix);
                structureParameterDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in StructureItem element: " + e.Message, "SID Parser");
            }
        }

        public StructureParameterDescriptor(XmlNode structureItemNode, Dictionary<string, StructureDescriptor> structureDescriptors, string namePrefix)
        {
            uint? handle = null;
            uint? address = null;
            bool hidden = false;
            foreach (XmlAttribute attr in structureItemNode.Attributes)
            {
                switch (attr.Name)
                {
                    case "Name":
                        // Dots in the written name are doubled so they cannot be mistaken for
                        // namespace separators. For example, "a.b" in namespace Motor becomes
                        // "Motor.a..b".
                        Name = new ParameterName(namePrefix + XmlConvert.DecodeName(attr.Value).Replace(".", ".."));
                        break;
                    case "Type":
                        StructureDescriptor structure;
                        // The current namespace is tried first, then the name as written. Inside
                        // "Motor.Drive.", a structure defined in Motor must be written as
                        // "Motor.PidGains". The structure must already be parsed, so it has to
                        // appear earlier in the document.
                        if (!structureDescriptors.TryGetValue(namePrefix + attr.Value, out structure)
                            && !structureDescriptors.TryGetValue(attr.Value, out structure))
                        {
                            throw new XmlException(string.Format("Unknown Structure ({0}).", attr.Value));
                        }
                        Structure = structure;
                        break;
                    case "Handle":
                        handle = XmlConvert.ToUInt32(attr.Value);
                        break;
                    case "Address":
                        address = XmlConvert.ToUInt32(attr.Value);
                        break;
                    case "Access":
                        Access = AccessTypeFunctions.Parse(attr, "StructureItem", out hidden);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected attribute ({0}) in StructureItem in SID file.", attr.Name), "SID Parser");
                        break;
                }
            }

            // hidden stays false when there is no Access attribute.
            IsHidden = hidden;
            CommunicationProperties = new CommunicationProperties(handle, address);
            // Name and Type are required, plus at least one of Handle or Address.
            if (Name == null || Structure == null || (!handle.HasValue && !address.HasValue))
            {
                throw new XmlException("Missing required attribute(s)");
            }

            // This is read after the attributes because the value is converted by the structure.
            // If there are several InitialValue elements, the last one wins.
            foreach (XmlNode child in structureItemNode.ChildNodes)
            {
                if (child.Name.Equals("InitialValue"))
                {
                    InitialValue = Structure.CreateValue(child.InnerText);
                }
            }
        }

        public ParameterName Name { get; private set; }

        public StructureDescriptor Structure { get; private set; }

        public CommunicationProperties CommunicationProperties { get; private set; }

        public AccessType Access { get; private set; }

        public bool IsHidden { get; private set; }

        public TextValue InitialValue { get; private set; }

        public bool IsSetting
        {
            // Only read-write items count as settings.
            get { return Access == AccessType.ReadWrite; }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            // Settings can be created from defaults only when an InitialValue was given.
            get { return InitialValue != null; }
        }

        public void Compare(StructureParameterDescriptor other, ISidDifferencesCallback sidDifferencesCallback)
        {
            var differences = new List<ParameterDifferenceType>();
            // A missing counterpart is reported only as a DataType difference, because the other
            // checks need it.
            if (other == null || !Equals(other.Structure, Structure))
            {
                differences.Add(ParameterDifferenceType.DataType);
            }

            if (other != null)
            {
                // A change in visibility counts as an access difference.
                if (other.Access != Access || other.IsHidden != IsHidden)
                {
                    differences.Add(ParameterDifferenceType.Access);
                }

                if (!Equals(other.InitialValue, InitialValue))
                {
                    differences.Add(ParameterDifferenceType.InitialValue);
                }

                if (!Equals(other.CommunicationProperties, CommunicationProperties))
                {
                    differences.Add(ParameterDifferenceType.Address);
                }
            }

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
