/*
 * Maps the access text of SID XML attributes, and the older LegacyAccessType values, onto the
 * three AccessType members. Each "Hidden" variant becomes its base access plus a separate hidden
 * flag, returned through an out parameter. GetAccessType chooses between the two enum types from
 * the version in an assembly name.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;

// ReSharper disable CSharpWarnings::CS1591

namespace Obtanix.Sid
{
    public enum AccessType
    {
        ReadOnly,
        ReadWrite,
        DeviceOnlyWrite,
    }

    public static class AccessTypeFunctions
    {
        /// <summary>
        /// Known hidden spellings and "ProgramOnlyWrite" are mapped explicitly. Any other text must
        /// match an AccessType member name exactly, including case, through Enum.Parse.
        /// </summary>
        public static AccessType Parse(XmlNode accessAttribute, string context, out bool accessHidden)
        {
            try
            {
                switch (accessAttribute.Value)
                {
                    case "HiddenWrite":
                        accessHidden = true;
                        return AccessType.ReadWrite;

                    case "HiddenRead":
                        accessHidden = true;
                        return AccessType.ReadOnly;

                    case "DeviceOnlyHiddenWrite":
                        accessHidden = true;
                        return AccessType.DeviceOnlyWrite;

                    // ProgramOnlyWrite is read as plain ReadWrite and is not hidden.
                    case "ProgramOnlyWrite":
                        accessHidden = false;
                        return AccessType.ReadWrite;
                    
                    default:
                        accessHidden = false;
                        // Enum.Parse also accepts numeric text, e.g. "1" gives ReadWrite. It
                        // throws ArgumentException for unknown or empty text, and
                        // ArgumentNullException, a subclass, for a missing value; both land in the
                        // catch below.
                        return (AccessType)Enum.Parse(typeof(AccessType), accessAttribute.Value);
                }
            }
            catch (ArgumentException)
            {
                // An unsupported value does not stop parsing: it is traced and read as visible
                // ReadOnly.
                Trace.WriteLine($"Unsupported Access type ({accessAttribute.Value}) in {context} in SID file.", "SID Parser");
                accessHidden = false;
                return AccessType.ReadOnly;
            }
        }

        /// <summary>
        /// Gives each of the six legacy members its AccessType and hidden flag. Any other value,
        /// such as an undefined integer cast to the enum, throws FormatException.
        /// </summary>
        internal static AccessType FixLegacyAccessType(LegacyAccessType legacyAccess, out bool accessHidden)
        {
            switch (legacyAccess)
            {
                case LegacyAccessType.HiddenRead:
                    accessHidden = true;
                    return AccessType.ReadOnly;
                case LegacyAccessType.HiddenWrite:
                    accessHidden = true;
                    return AccessType.ReadWrite;
                case LegacyAccessType.DeviceOnlyHiddenWrite:
                    accessHidden = true;
                    return AccessType.DeviceOnlyWrite;
                case LegacyAccessType.ReadOnly:
                    accessHidden = false;
                    return AccessType.ReadOnly;
                case LegacyAccessType.ReadWrite:
                    accessHidden = false;
                    return AccessType.ReadWrite;
                case LegacyAccessType.DeviceOnlyWrite:
                    accessHidden = false;
                    return AccessType.DeviceOnlyWrite;
                default:
                    throw new FormatException(string.Format("Unexpected access type: {0}", legacyAccess));
            }
        }

        public static Type GetAccessType(string assemblyName)
        {
            // The third version number is captured, and 191 or below selects LegacyAccessType:
            // e.g. 150 gives the legacy type and 200 the current one. Names that do not match the
            // pattern also get AccessType.
            var match = Regex.Match(assemblyName, @"^Sid,\sVersion=\d+\.\d+\.(\d+)\.");
            if (match.Success && int.Parse(match.Groups[1].Value) <= 191)
                return typeof(LegacyAccessType);

            return typeof(AccessType);
        }
    }
}
