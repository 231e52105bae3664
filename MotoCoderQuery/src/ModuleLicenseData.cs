/*
 * Holds the fixed lookup tables that decide which module names are recognised, which of those need
 * extra treatment, and which feature name each module belongs to, all as mutable static fields
 * built once when the class is first touched. Released is the broad allow-list, Restricted is a
 * subset of it, and ModuleFeatureXref maps a module name to a list of feature names. A typical
 * lookup checks a name against Released (when AllowReleasedModulesOnly is true), then against
 * Restricted, then reads its features from ModuleFeatureXref. Every name is matched as an exact,
 * case-sensitive string, so callers must pass the name exactly as written here.
 */
using System.Collections.Generic;

namespace MotoCoderQuery {
    /// <summary>
    /// Module license data and feature cross-reference for MotoCoderQuery.
    /// </summary>
    internal static class ModuleLicenseData {
        /// <summary>
        /// Starts as true when the type initialises, but it is neither const nor readonly, so any
        /// code in the assembly can change it at run time and every later reader sees the new
        /// value. Nothing here reads it. The three tables below stay the same whatever its value,
        /// so a caller that wants the release filter must check this flag itself before consulting
        /// Released.
        /// </summary>
        public static bool AllowReleasedModulesOnly = true;

        /// <summary>
        /// Exact module names counted as released. Because it is an array and not a set, a
        /// membership test such as Array.IndexOf scans it linearly and compares each string
        /// ordinally and case-sensitively. Entries are whole strings, including the first one,
        /// which contains a space, so "1751-6456" alone would not match. Elements can be
        /// overwritten in place because the field and the array are both writable. The array is not
        /// in strict ordinal order ("ReferencedModel-i386" comes before "ReferencedModel-MPC5534"),
        /// so a binary search over it would give wrong answers. Some names here, such as
        /// ClassicComponent and every ReferencedModel-* entry, have no key in ModuleFeatureXref.
        /// </summary>
        public static string[] Released = new string[] {
            "1751-6456 1751-6457",
            "ACM-5644A-034-080-1800",
            "ACM-5644A-036-060-1300",
            "ACM-5644A-041-073-1700",
            "ACM-S32K144-005-082-2000",
            "ACM-S32K146-010-094-2400",
            "CCM-5744P-048-069-170x",
            "CCM-S12G-048-076-1700",
            "ClassicComponent",
            "ClassicModule-MPC555",
            "ClassicModule-MPC563",
            "ClassicModule-MPC565",
            "Component-MPC5534",
            "Component-MPC5553",
            "Component-MPC5554",
            "Component-MPC5566",
            "Component-MPC563",
            "Component-MPC5634M",
            "Component-MPC5642A",
            "Component-MPC5644A",
            "Component-MPC565",
            "Component-MPC5744P",
            "Component-MPC5746C",
            "Component-MPC5777C",
            "Component-S12",
            "Component-S12G",
            "Component-S12X",
            "Component-S12XE",
            "Component-S32K144",
            "Component-S32K146",
            "Component-S32K311",
            "Component-S32K312",
            "Component-S32K322",
            "Component-S32K344",
            "Component-S32K396",
            "Component-STM32F205",
            "DE-ECU-5534-046-1001",
            "DE-ECU-5534-046-1002",
            "ECM-0S12-024-0502",
            "ECM-0S12-024-0503",
            "ECM-0S12-024-0804",
            "ECM-5554-112-0902-xP",
            "ECM-5554-112-0904-xD",
            "ECM-5634M-070-061-1402",
            "ECM-5634M-070-061-1403",
            "ECM-5634M-070-061-1404",
            "ECM-5634M-070-061-1409",
            "ECM-5634M-070-061-1410",
            "ECM-5634M-070-061-1411",
            "ECM-5634M-070-061-1452",
            "ECM-5634M-070-061-1453",
            "ECM-5634M-070-061-1459",
            "ECM-5634M-070-061-1461",
            "ECM-5634M-070-061-1512",
            "ECM-5634M-070-061-1513",
            "ECM-5634M-070-061-1515",
            "ECM-5634M-070-061-1516",
            "ECM-5634M-070-061-1562",
            "ECM-5634M-070-061-1563",
            "ECM-5634M-070-061-1565",
            "ECM-5634M-070-061-1566",
            "ECM-5642A-070-070-1702",
            "ECM-5642A-070-070-1703",
            "ECM-5642A-070-070-1704",
            "ECM-5642A-070-070-1705",
            "ECM-5642A-070-070-1706",
            "ECM-5642A-070-070-1752",
            "ECM-5642A-070-070-1753",
            "ECM-5642A-070-070-1754",
            "ECM-5642A-070-070-1755",
            "ECM-5642A-070-070-1756",
            "ECM-5642A-112-049-1200",
            "ECM-5642A-112-049-1201",
            "ECM-5642A-112-049-1802",
            "ECM-5642A-112-049-1804",
            "ECM-5642A-112-049-1805",
            "ECM-5642A-112-049-1806",
            "ECM-5644A-086-056-141x",
            "ECM-5644A-086-056-142x",
            "ECM-5644A-086-056-143x",
            "ECM-5644A-112-048-1200",
            "ECM-5644A-112-048-1201",
            "ECM-5644A-112-048-1202",
            "ECM-5644A-112-048-1204",
            "ECM-5644A-112-048-1206",
            "ECM-5644A-112-048-1807",
            "ECM-5644A-112-048-1809",
            "ECM-5644A-112-048-1810",
            "ECM-5644A-112-048-1812",
            "ECM-5644A-112-048-1813",
            "ECM-5644A-112-048-2015",
            "ECM-5644A-112-048-2017",
            "ECM-5644A-112-048-2020",
            "ECM-5644A-112-048-2023",
            "ECM-5644A-112-048-2326",
            "ECM-5644A-112-048-2327",
            "ECM-5644A-112-048-2328",
            "ECM-5644A-112-048-2529",
            "ECM-5644A-112-048-2530",
            "ECM-5644A-112-048-2533",
            "ECM-5644A-112-048-2534",
            "ECM-5644A-112-064-1400",
            "ECM-5644A-112-064-1401",
            "ECM-5644A-112-117-2500",
            "ECM-5644A-112-117-2502",
            "ECM-5777C-128-090-2001",
            "ECM-5777C-196-075-1700",
            "ECM-5777C-196-075-1701",
            "ECM-S12G-112-059-1200",
            "ECM-S12G-112-063-1400",
            "ECM-S12X-070-1001",
            "ECM-S12X-070-1002",
            "ECM-S32K396-080-108-2401",
            "ECM-S32K396-080-108-2402",
            "EVB-5744P-144-088-2000",
            "EVB-S32K144-100-083",
            "EVB-S32K146-144-107",
            "GCM-0S12-024-0401-F",
            "GCM-5644A-080-055-141x",
            "GCM-5644A-080-055-142x",
            "GCM-5644A-080-055-143x",
            "GCM-5644A-080-055-14Ax",
            "GCM-5644A-080-055-14Bx",
            "GCM-5644A-080-055-14Cx",
            "GCM-5744P-028-087-2000",
            "GCM-5744P-033-084-200x",
            "GCM-5744P-040-091-2000",
            "GCM-5746C-048-078-1800",
            "GCM-5746C-048-095-2101",
            "GCM-5746C-048-095-2102",
            "GCM-5746C-048-103-2301",
            "GCM-S12G-004-074-1700",
            "GCM-S12G-004-104-2310",
            "GCM-S12G-008-104-2300",
            "GCM-S12G-012-079-1800",
            "GCM-S12G-048-077-1700",
            "GCM-S12X-048-1001-DV-512",
            "GCM-S12X-048-1001-PREDV",
            "GCM-S12X-064-053-1100",
            "GCM-S32K144W-014-101-2200",
            "GCM-S32K311-006-119-2500",
            "GCM-S32K311-010-112-2500",
            "GCM-S32K311-010-112-2510",
            "GCM-S32K311-010-112-2520",
            "GCM-S32K311-010-112-2530",
            "GCM-S32K312-017-105-2300",
            "GCM-S32K344-008-114-2500",
            "GCM-S32K344-012-116-2500",
            "GCM-STM32F205-064-089-1900",
            "LECM-5566-210-065-141x",
            "LECM-5566-210-065-142x",
            "LECM-5566-210-065-143x",
            "LECM-5566-210-065-144x",
            "ReferencedModel-i386",
            "ReferencedModel-MPC5534",
            "ReferencedModel-MPC555",
            "ReferencedModel-MPC5553",
            "ReferencedModel-MPC5554",
            "ReferencedModel-MPC5566",
            "ReferencedModel-MPC563",
            "ReferencedModel-MPC5634M",
            "ReferencedModel-MPC5642A",
            "ReferencedModel-MPC5644A",
            "ReferencedModel-MPC565",
            "ReferencedModel-MPC5744P",
            "ReferencedModel-MPC5746C",
            "ReferencedModel-MPC5777C",
            "ReferencedModel-S12",
            "ReferencedModel-S12G",
            "ReferencedModel-S12X",
            "ReferencedModel-S12XE",
            "ReferencedModel-S32K144",
            "ReferencedModel-S32K146",
            "ReferencedModel-S32K311",
            "ReferencedModel-S32K312",
            "ReferencedModel-S32K322",
            "ReferencedModel-S32K344",
            "ReferencedModel-S32K396",
            "ReferencedModel-STM32F205",
            "Windows-x86-32",
            "Windows-x86-64"
        };

        /// <summary>
        /// Every entry in this list also appears in Released, so a name can be released and
        /// restricted at the same time. That means a check against Restricted does not replace the
        /// release check. List&lt;string&gt;.Contains gives an ordinal, case-sensitive linear test.
        /// The list can also be changed at run time with Add or Remove. In the data below, the keys
        /// in ModuleFeatureXref that map to anything other than StandardModules are exactly the
        /// Restricted names that have a key. For example, EVB-S32K144-100-083 is restricted and
        /// maps to EVB-S32K14x. EVB-5744P-144-088-2000 is restricted but has no xref key.
        /// </summary>
        public static List<string> Restricted = new List<string> {
            "ACM-5644A-034-080-1800",
            "ACM-5644A-036-060-1300",
            "ACM-5644A-041-073-1700",
            "ACM-S32K144-005-082-2000",
            "ACM-S32K146-010-094-2400",
            "ClassicComponent",
            "ClassicModule-MPC555",
            "ClassicModule-MPC563",
            "ClassicModule-MPC565",
            "DE-ECU-5534-046-1001",
            "DE-ECU-5534-046-1002",
            "ECM-5644A-112-048-1200",
            "ECM-5644A-112-048-1201",
            "ECM-5644A-112-048-1202",
            "EVB-5744P-144-088-2000",
            "EVB-S32K144-100-083",
            "EVB-S32K146-144-107",
            "GCM-5644A-080-055-14Ax",
            "GCM-5644A-080-055-14Bx",
            "GCM-5644A-080-055-14Cx",
            "GCM-S12X-048-1001-DV-512",
            "GCM-S12X-048-1001-PREDV",
            "GCM-S32K144W-014-101-2200",
            "ReferencedModel-i386",
            "ReferencedModel-MPC5534",
            "ReferencedModel-MPC555",
            "ReferencedModel-MPC5553",
            "ReferencedModel-MPC5554",
            "ReferencedModel-MPC5566",
            "ReferencedModel-MPC563",
            "ReferencedModel-MPC5634M",
            "ReferencedModel-MPC5642A",
            "ReferencedModel-MPC5644A",
            "ReferencedModel-MPC565",
            "ReferencedModel-MPC5744P",
            "ReferencedModel-MPC5746C",
            "ReferencedModel-MPC5777C",
            "ReferencedModel-S12",
            "ReferencedModel-S12G",
            "ReferencedModel-S12X",
            "ReferencedModel-S12XE",
            "ReferencedModel-S32K144",
            "ReferencedModel-S32K146",
            "ReferencedModel-S32K311",
            "ReferencedModel-S32K312",
            "ReferencedModel-S32K322",
            "ReferencedModel-S32K344",
            "ReferencedModel-S32K396",
            "ReferencedModel-STM32F205"
        };

        /// <summary>
        /// Maps a module name to its feature names. Every list here holds exactly one name, but the
        /// type allows more, so code that reads it should loop over the list rather than take only
        /// the first item. The collection initialiser calls Add for each pair, so a repeated key
        /// would throw during type initialisation and make the whole class unusable. The indexer
        /// throws KeyNotFoundException for names in Released that have no key, such as
        /// ClassicModule-MPC555 or ReferencedModel-S12, so TryGetValue is the safe way to look a
        /// name up. Worked example: GCM-5644A-080-055-14Bx gives GCM-5644A-080-055-FastADC, while
        /// GCM-5644A-080-055-142x gives StandardModules.
        /// </summary>
        public static Dictionary<string, List<string>> ModuleFeatureXref = new Dictionary<string, List<string>> {
            {
                "1751-6456 1751-6457", new List<string> {
                    "StandardModules" }},
            {
                "ACM-5644A-034-080-1800", new List<string> {
                    "ACM-5644A-Family" }},
            {
                "ACM-5644A-036-060-1300", new List<string> {
                    "ACM-5644A-Family" }},
            {
                "ACM-5644A-041-073-1700", new List<string> {
                    "ACM-5644A-Family" }},
            {
                "ACM-S32K144-005-082-2000", new List<string> {
                    "ACM-5644A-Family" }},
            {
                "ACM-S32K146-010-094-2400", new List<string> {
                    "ACM-5644A-Family" }},
            {
                "CCM-5744P-048-069-170x", new List<string> {
                    "StandardModules" }},
            {
                "CCM-S12G-048-076-1700", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5534", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5553", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5554", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5566", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC563", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5634M", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5642A", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5644A", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC565", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5744P", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5746C", new List<string> {
                    "StandardModules" }},
            {
                "Component-MPC5777C", new List<string> {
                    "StandardModules" }},
            {
                "Component-S12", new List<string> {
                    "StandardModules" }},
            {
                "Component-S12G", new List<string> {
                    "StandardModules" }},
            {
                "Component-S12X", new List<string> {
                    "StandardModules" }},
            {
                "Component-S12XE", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K144", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K146", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K311", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K312", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K322", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K344", new List<string> {
                    "StandardModules" }},
            {
                "Component-S32K396", new List<string> {
                    "StandardModules" }},
            {
                "Component-STM32F205", new List<string> {
                    "StandardModules" }},
            {
                "DE-ECU-5534-046-1001", new List<string> {
                    "DE-ECU_Support" }},
            {
                "DE-ECU-5534-046-1002", new List<string> {
                    "DE-ECU_Support" }},
            {
                "ECM-0S12-024-0502", new List<string> {
                    "StandardModules" }},
            {
                "ECM-0S12-024-0503", new List<string> {
                    "StandardModules" }},
            {
                "ECM-0S12-024-0804", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5554-112-0902-xP", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5554-112-0904-xD", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1402", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1403", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1404", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1409", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1410", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1411", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1452", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1453", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1459", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1461", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1512", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1513", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1515", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1516", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1562", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1563", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1565", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5634M-070-061-1566", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1702", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1703", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1704", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1705", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1706", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1752", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1753", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1754", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1755", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-070-070-1756", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-112-049-1200", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-112-049-1201", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-112-049-1802", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-112-049-1804", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-112-049-1805", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5642A-112-049-1806", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-086-056-141x", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-086-056-142x", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-086-056-143x", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1200", new List<string> {
                    "ECM-55xx-112-04x" }},
            {
                "ECM-5644A-112-048-1201", new List<string> {
                    "ECM-55xx-112-04x" }},
            {
                "ECM-5644A-112-048-1202", new List<string> {
                    "ECM-55xx-112-04x" }},
            {
                "ECM-5644A-112-048-1204", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1206", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1807", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1809", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1810", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1812", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-1813", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2015", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2017", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2020", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2023", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2326", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2327", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2328", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2529", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2530", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2533", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-048-2534", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-064-1400", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-064-1401", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-117-2500", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5644A-112-117-2502", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5777C-128-090-2001", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5777C-196-075-1700", new List<string> {
                    "StandardModules" }},
            {
                "ECM-5777C-196-075-1701", new List<string> {
                    "StandardModules" }},
            {
                "ECM-S12G-112-059-1200", new List<string> {
                    "StandardModules" }},
            {
                "ECM-S12G-112-063-1400", new List<string> {
                    "StandardModules" }},
            {
                "ECM-S12X-070-1001", new List<string> {
                    "StandardModules" }},
            {
                "ECM-S12X-070-1002", new List<string> {
                    "StandardModules" }},
            {
                "ECM-S32K396-080-108-2401", new List<string> {
                    "StandardModules" }},
            {
                "ECM-S32K396-080-108-2402", new List<string> {
                    "StandardModules" }},
            {
                "EVB-S32K144-100-083", new List<string> {
                    "EVB-S32K14x" }},
            {
                "EVB-S32K146-144-107", new List<string> {
                    "EVB-S32K14x" }},
            {
                "GCM-0S12-024-0401-F", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5644A-080-055-141x", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5644A-080-055-142x", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5644A-080-055-143x", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5644A-080-055-14Ax", new List<string> {
                    "GCM-5644A-080-055-FastADC" }},
            {
                "GCM-5644A-080-055-14Bx", new List<string> {
                    "GCM-5644A-080-055-FastADC" }},
            {
                "GCM-5644A-080-055-14Cx", new List<string> {
                    "GCM-5644A-080-055-FastADC" }},
            {
                "GCM-5744P-028-087-2000", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5744P-033-084-200x", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5744P-040-091-2000", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5746C-048-078-1800", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5746C-048-095-2101", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5746C-048-095-2102", new List<string> {
                    "StandardModules" }},
            {
                "GCM-5746C-048-103-2301", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S12G-004-074-1700", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S12G-004-104-2310", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S12G-008-104-2300", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S12G-012-079-1800", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S12G-048-077-1700", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S12X-048-1001-DV-512", new List<string> {
                    "GCM-S12X-048-1001" }},
            {
                "GCM-S12X-048-1001-PREDV", new List<string> {
                    "GCM-S12X-048-1001" }},
            {
                "GCM-S12X-064-053-1100", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K144W-014-101-2200", new List<string> {
                    "ACM-5644A-Family" }},
            {
                "GCM-S32K311-006-119-2500", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K311-010-112-2500", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K311-010-112-2510", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K311-010-112-2520", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K311-010-112-2530", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K312-017-105-2300", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K344-008-114-2500", new List<string> {
                    "StandardModules" }},
            {
                "GCM-S32K344-012-116-2500", new List<string> {
                    "StandardModules" }},
            {
                "GCM-STM32F205-064-089-1900", new List<string> {
                    "StandardModules" }},
            {
                "LECM-5566-210-065-141x", new List<string> {
                    "StandardModules" }},
            {
                "LECM-5566-210-065-142x", new List<string> {
                    "StandardModules" }},
            {
                "LECM-5566-210-065-143x", new List<string> {
                    "StandardModules" }},
            {
                "LECM-5566-210-065-144x", new List<string> {
                    "StandardModules" }},
            {
                "Windows-x86-32", new List<string> {
                    "StandardModules" }},
            {
                "Windows-x86-64", new List<string> {
                    "StandardModules" }}};
    }
}
