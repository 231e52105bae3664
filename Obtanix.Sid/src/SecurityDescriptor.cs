/*
 * Reads the security element of a definition file into Servlink and XCP authentication types,
 * security levels, command security levels and an optional data-access descriptor. The constructor
 * dispatches on the element name: single-protocol elements are handled inline, and the
 * SecurityProtocols container goes through ParseSecurityProtocolNode, which hands each child to
 * the authorization, Servlink, XCP or authentication parsers. All of these write the same
 * privately set properties, so document order matters: a Password entry is accepted only after an
 * Authorization element has set SecurityLevels. Seed-key elements are passed to the caller's
 * XcpApplicationProtocolConfiguration, whose library path the container check then reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Reads either a SecurityProtocols container or one of the single-protocol elements, and
    /// records the Servlink and XCP authentication types separately.
    /// </summary>
    public class SecurityDescriptor
    {
        /// <summary>
        /// The caller's configuration object is changed in place when a seed-key element is met.
        /// The command security level list passed in is kept unless a Servlink
        /// CommandSecurityLevels element replaces it.
        /// </summary>
        public SecurityDescriptor(string schemaVersion, XmlNode securityNode, string sidDirectory, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, List<CommandSecurityLevelDescriptor> commandSecurityLevelDescriptors = null)
        {
            CommandSecurityLevelDescriptors = commandSecurityLevelDescriptors;
            // XcpAuthenticationType is not set here, so it starts at the enum default, None.
            ServlinkAuthenticationType = AuthenticationTypes.None;
            // An element name not listed here leaves both authentication types as None, without
            // any error.
            if (securityNode.Name.Equals("SecurityProtocols"))
            {
                // May throw FormatException when the container yields neither a Servlink
                // authentication nor a seed-key library path.
                ParseSecurityProtocolNode(schemaVersion, securityNode, sidDirectory, xcpApplicationProtocolConfiguration);
            }
            else if (securityNode.Name.Equals("SecurityProtocol") || securityNode.Name.Equals("SecurityProtocol-ServlinkMsg"))
            {
                // Single-protocol Password elements hold the levels directly, with no
                // Authorization wrapper.
                ParseLevels(securityNode);
                ServlinkAuthenticationType = AuthenticationTypes.Password;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-ServlinkDA"))
            {
                // The ServlinkDA element itself is handed to the descriptor, while the container
                // path passes a DataAccess child instead.
                ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, securityNode);
                ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-AccountBased"))
            {
                // Account-based authentication takes no further data, so the element's children
                // are not read.
                ServlinkAuthenticationType = AuthenticationTypes.Accounts;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-Seed-Key"))
            {
                // Only the XCP type is set on this path, and ServlinkAuthenticationType stays
                // None.
                XcpAuthenticationType = AuthenticationTypes.SeedKey;
                // The seed-key library is resolved against the definition file's directory.
                xcpApplicationProtocolConfiguration.ParseSeedKeyDll(securityNode, sidDirectory);
            }
        }

        /// <summary>
        /// In this class DataAccess, Password and Accounts are only assigned to
        /// ServlinkAuthenticationType, and SeedKey only to XcpAuthenticationType.
        /// </summary>
        public enum AuthenticationTypes
        {
            None,

            DataAccess,

            Password,

            Accounts,

            SeedKey,
        }

        public AuthenticationTypes ServlinkAuthenticationType { get; private set; }

        public AuthenticationTypes XcpAuthenticationType { get; private set; }

        /// <summary>
        /// Stays null unless a DataAccess element was parsed.
        /// </summary>
        public ServlinkDASecurityDescriptor ServlinkDASecurityDescriptor { get; private set; }

        /// <summary>
        /// Null until ParseLevels runs, and an empty array when the Levels element has no Level
        /// children.
        /// </summary>
        public SecurityLevelDescriptor[] SecurityLevels { get; private set; }

        /// <summary>
        /// Null when the constructor got no list and no CommandSecurityLevels element was read.
        /// </summary>
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors { get; private set; }

        /// <summary>
        /// True for any Servlink type other than None, for example Accounts.
        /// </summary>
        public bool SupportsServlinkSecurity { get { return ServlinkAuthenticationType != AuthenticationTypes.None; } }

        public bool SupportsXcpSecurity { get { return XcpAuthenticationType != AuthenticationTypes.None; } }


        /// <summary>
        /// Children are handled in document order. Authorization must come before a Password entry,
        /// because Password checks that levels were already read.
        /// </summary>
        private void ParseSecurityProtocolNode(string schemaVersion, XmlNode securityProtocolsNode, string sidDirectory, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
        {
            // ChildNodes also yields comment nodes, whose name "#comment" reaches the default case
            // and is only logged.
            foreach (XmlNode node in securityProtocolsNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Authorization":
                        ParseAuthorization(node);
                        break;
                    case "Servlink":
                        ParseServlinkSecurity(node, schemaVersion);
                        break;
                    case "XCP":
                        xcpApplicationProtocolConfiguration.ParseSeedKeyDll(node, sidDirectory);
                        // The type is set after ParseSeedKeyDll returns, so it stays unchanged if
                        // that call throws.
                        XcpAuthenticationType = AuthenticationTypes.SeedKey;
                        break;
                    case "Authentication":
                        ParseAuthenticationNode(node, schemaVersion, xcpApplicationProtocolConfiguration, sidDirectory);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", node.Name), "SID Parser");
                        break;
                }
            }

            // At least a Servlink authentication or a seed-key library path is required. Otherwise
            // the definition is rejected.
            if ((ServlinkAuthenticationType == AuthenticationTypes.None)
                && (string.IsNullOrEmpty(xcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath)))
            {
                // For example, a container holding only an Authorization child leaves the Servlink
                // type None and throws, unless the configuration already holds a library path.
                throw new FormatException("Invalid SecurityProtocols definition.");
            }
        }

        /// <summary>
        /// Only the first Levels child is used. With none, the definition is rejected.
        /// </summary>
        private void ParseAuthorization(XmlNode authorizationNode)
        {
            // Other children before the first Levels are logged, and children after it are never
            // visited.
            foreach (XmlNode node in authorizationNode.ChildNodes)
            {
                if (node.Name.Equals("Levels"))
                {
                    ParseLevels(node);
                    return;
                }
                Trace.WriteLine(string.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", node.Name), "SID Parser");
            }
            // Also reached when Authorization has no children at all.
            throw new FormatException("Invalid SecurityProtocols Authorization definition.");
        }

        /// <summary>
        /// Replaces any levels read earlier. Children that are not Level are logged and skipped.
        /// </summary>
        private void ParseLevels(XmlNode multiLevelNode)
        {
            // A fresh list on each call means a second Levels element replaces the earlier levels
            // rather than adding to them.
            var securityLevels = new List<SecurityLevelDescriptor>();
            foreach (XmlNode child in multiLevelNode.ChildNodes)
            {
                if (child.Name.Equals("Level"))
                {
                    securityLevels.Add(ParseLevelDescriptor(child));
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", child.Name), "SID Parser");
                }
            }

            // An empty result is allowed here, and ValidateSecurityLevels rejects it later only if
            // Password is chosen.
            SecurityLevels = securityLevels.ToArray();
        }

        private SecurityLevelDescriptor ParseLevelDescriptor(XmlNode levelNode)
        {
            string name = null;
            var number = 0;
            bool numberDefined = false;

            foreach (XmlNode attribute in levelNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    name = attribute.Value;
                }
                else if (attribute.Name.Equals("Number"))
                {
                    // XmlConvert.ToInt32 throws on text that is not an integer, which aborts the
                    // whole parse.
                    number = XmlConvert.ToInt32(attribute.Value);
                    numberDefined = true;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Security Protocol Level definition in SID file.", attribute.Name), "SID Parser");
                }
            }

            // Missing attributes are only logged. The level still gets number 0 or a null name.
            if ((name == null) || (!numberDefined))
            {
                Trace.WriteLine("Missing Security Protocol Level attribute(s) in Security Protocol element in SID file.", "SID Parser");
            }

            // For example, Name "Admin" with Number "2" gives level 2 named Admin, while a Level
            // with only Name "X" gives level 0 named X after a trace line.
            return new SecurityLevelDescriptor(number, name);
        }

        /// <summary>
        /// The first authentication child decides the type and ends the scan. Only
        /// CommandSecurityLevels may come before it.
        /// </summary>
        private void ParseServlinkSecurity(XmlNode servlinkSecurityNode, string schemaVersion)
        {
            // For example, CommandSecurityLevels followed by Password stores the command levels
            // and then sets Password. With Password first, the later CommandSecurityLevels child
            // is never read.
            foreach (XmlNode child in servlinkSecurityNode.ChildNodes)
            {
                if (child.Name.Equals("Accounts"))
                {
                    ServlinkAuthenticationType = AuthenticationTypes.Accounts;
                    return;
                }
                if (child.Name.Equals("DataAccess"))
                {
                    ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, child);
                    ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
                    return;
                }
                if (child.Name.Equals("Password"))
                {
                    // Throws unless an Authorization element appeared earlier in the container,
                    // since only ParseLevels sets SecurityLevels.
                    ValidateSecurityLevels();
                    ServlinkAuthenticationType = AuthenticationTypes.Password;
                    return;
                }
                if (child.Name.Equals("CommandSecurityLevels"))
                {
                    CommandSecurityLevelDescriptors = CommandSecurityLevelDescriptor.ParseCommandSecurityLevels(child);
                    continue;
                }
                Trace.WriteLine(string.Format("Unexpected node ({0}) in Servlink Security Protocol definition in SID file.", child.Name), "SID Parser");
            }
            // Reached only when no authentication child was found.
            throw new FormatException("Invalid Servlink Security Protocol definition.");
        }

        /// <summary>
        /// Throws FormatException when no level set was parsed or the parsed set is empty.
        /// </summary>
        private void ValidateSecurityLevels()
        {
            if (SecurityLevels == null || SecurityLevels.Length < 1)
                throw new FormatException("Missing or invalid security 'Levels' definition.");
        }

        /// <summary>
        /// With several authentication children, a later Servlink type overwrites an earlier one.
        /// </summary>
        private void ParseAuthenticationNode(XmlNode authenticationNode, string schemaVersion, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, string sidDirectory)
        {
            // Every child node is passed on, so a child with any name outside the four handled
            // ones, including a comment node, throws.
            foreach (XmlNode child in authenticationNode.ChildNodes)
            {
                ParseAuthenticationType(child, schemaVersion, xcpApplicationProtocolConfiguration, sidDirectory);
            }
        }

        private void ParseAuthenticationType(XmlNode authenticationTypeNode, string schemaVersion, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, string sidDirectory)
        {
            // Each case breaks instead of returning, so later siblings are still handled. For
            // example, Password followed by KeyLibrary sets both the Servlink Password type and
            // the XCP SeedKey type. There is no CommandSecurityLevels case here.
            switch (authenticationTypeNode.Name)
            {
                case "Accounts":
                    ServlinkAuthenticationType = AuthenticationTypes.Accounts;
                    break;
                case "Password":
                    ValidateSecurityLevels();
                    ServlinkAuthenticationType = AuthenticationTypes.Password;
                    break;
                case "DataAccess":
                    ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, authenticationTypeNode);
                    ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
                    break;
                case "KeyLibrary":
                    // Handled the same way as the XCP child of the container, with the library
                    // resolved against the definition file's directory.
                    xcpApplicationProtocolConfiguration.ParseSeedKeyDll(authenticationTypeNode, sidDirectory);
                    XcpAuthenticationType = AuthenticationTypes.SeedKey;
                    break;
                default:
                    // Any unknown child aborts parsing.
                    throw new FormatException($"Unexpected authentication type {authenticationTypeNode} in SID file.");
            }
        }
    }
}
