/*
 * Reads a command-security-level section of a SID file into a list of descriptors, one per Command
 * child, each holding a command name and an unsigned level. ParseCommandSecurityLevels walks the
 * children and passes every Command node to the constructor. The constructor reads Name and Level
 * and throws XmlException if either is absent. Other children and unknown attributes are only
 * traced.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Diagnostics;

   
    public class CommandSecurityLevelDescriptor
    {
        public static List<CommandSecurityLevelDescriptor> ParseCommandSecurityLevels(XmlNode commandSecurityLevelsNode)
        {
            var commandSecurityLevels = new List<CommandSecurityLevelDescriptor>();

            // Only FormatException is caught here, which XmlConvert.ToUInt32 raises for a
            // non-numeric Level. It ends the loop, and the entries parsed before it are returned.
            // The constructor's XmlException for a missing attribute, or an OverflowException for
            // a level above UInt32.MaxValue, reaches the caller.
            try
            {
                foreach (XmlNode securityLevelNode in commandSecurityLevelsNode.ChildNodes)
                {
                    if (securityLevelNode.Name.Equals("Command"))
                    {
                        commandSecurityLevels.Add(new CommandSecurityLevelDescriptor(securityLevelNode));
                    }
                    else
                    {
                        // Non-element children such as XML comments also land here, under names
                        // like "#comment".
                        Trace.WriteLine(
                            string.Format(
                            "Unexpected child node ({0}) in CommandSecurityLevels in SID file.",
                            securityLevelNode.Name),
                            "SID Parser");
                    }
                }
            }
            catch(System.FormatException e)
            {
                Trace.WriteLine("FormatException in CommandSecurityLevels: " + e.Message);
            }
            return commandSecurityLevels;
        }


        //  <xs:complexType name="CommandSecurityLevelType">
        //    <xs:attribute name="Name"     type="ParameterName"/>      
        //    <xs:attribute name="Level"    type="xs:InvokeDataItemValue"/>
        public CommandSecurityLevelDescriptor(XmlNode commandNode)
        {
            bool hasLevel = false;

            foreach (XmlNode commandNodeAttr in commandNode.Attributes)
            {
                if (commandNodeAttr.Name.Equals("Name"))
                {
                    // DecodeName turns escaped sequences back into characters, so
                    // "Set_x0020_Speed" becomes "Set Speed".
                    Name = XmlConvert.DecodeName(commandNodeAttr.Value);
                }
                else if (commandNodeAttr.Name.Equals("Level"))
                {
                    Level = XmlConvert.ToUInt32(commandNodeAttr.Value);
                    hasLevel = true;
                }
                else
                {
                    // Name may still be null here when the Name attribute comes after this one,
                    // hence the empty-string fallback.
                    Trace.WriteLine(
                        string.Format(
                        "Unexpected attribute ({0}) in CommandSecurityLevelDescriptor {1} in SID file.",
                        commandNodeAttr.Name,
                        Name == null ? String.Empty : Name),
                        "SID Parser");
                }
            }

            if (Name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
            if (!hasLevel)  //cannot test for Level==0 because Level is a value type
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        public string Name { get; }

        public UInt32 Level { get; }
        public override string ToString()
        {
            return Name;
        }
    }
}
