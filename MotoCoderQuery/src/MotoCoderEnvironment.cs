/*
 * Holds the static state for finding, licensing, loading and querying module descriptor XML files,
 * and the plain classes filled from them. MOTOCODER_DIR locates the Modules subdirectory, and
 * Modules lists its *.xml names after passing them through LicensedModules. ModuleDescriptor loads
 * a listed module once, expands its IncludeXML elements and caches the result. Each query method
 * starts from ModuleDescriptor and reads elements below the Module root with XPath. All state is
 * static, so settings and caches are shared by every caller in the process.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using LorlaVex.Licensing.Client.Verification;
using LorlaVex.Interfaces.Developer;

namespace MotoCoderQuery
{
    /// <summary>
    /// Filled by AssignFromXML from the child elements of a Build/Toolchain node; every field
    /// starts empty, so a missing child leaves an empty string, not null.
    /// </summary>
    public class Toolchain
    {
        public string Vendor = string.Empty;
        public string Product = string.Empty;
        public string Version = string.Empty;
        public string ArchiveExtension = string.Empty;
    }

    /// <summary>
    /// One allowed hardware version, taken from the name and value attributes of the HwMaj and
    /// HwMin children of an AllowedModules Module element.
    /// </summary>
    public class HardwareVersion
    {
        public string MajorName = string.Empty;
        public string MajorValue = string.Empty;
        public string MinorName = string.Empty;
        public string MinorValue = string.Empty;
    }

    /// <summary>
    /// Filled by AssignFromXML from the children of Module/CPU/NativeSizes; sizes stay text,
    /// exactly as the descriptor gives them.
    /// </summary>
    public class NativeSize
    {
        public string Char = string.Empty;
        public string Short = string.Empty;
        public string Int = string.Empty;
        public string Long = string.Empty;
        public string LongLong = string.Empty;
        public string NativeInt = string.Empty;
        public string NativePtrSizedInt = string.Empty;
        public string Pointer = string.Empty;
        public string SizeT = string.Empty;
    }

    static public class MotoCoderEnvironment
    {
        #region Environment
        /// <summary>
        /// Every read checks again that the directory is set, rooted and existing, and throws
        /// ApplicationException otherwise. The setter stores any value unchecked, so a bad value
        /// only fails at the next read.
        /// </summary>
        public static string MOTOCODER_DIR
        {
            get
            {
                if (motoCoderDir == null || string.IsNullOrEmpty(motoCoderDir))
                {
                    throw new ApplicationException("MOTOCODER_DIR has not been defined");
                }
                if (!Path.IsPathRooted(motoCoderDir))
                {
                    throw new ApplicationException("MOTOCODER_DIR must be a full path");
                }
                if (!Directory.Exists(motoCoderDir))
                {
                    throw new ApplicationException("MOTOCODER_DIR does not exist");
                }
                return motoCoderDir;
            }
            set
            {
                motoCoderDir = value;
            }
        }

        public static string ModulesDirectory
        {
            get
            {
                // Computed on each read, so it follows later changes to MOTOCODER_DIR and carries
                // that property's checks and exceptions.
                return Path.Combine(MOTOCODER_DIR, Constants.ModuleDirName);
            }
        }

        /// <summary>
        /// Set once from the environment variable named by Constants.MOTOCODER_DIR when the class
        /// is first used; MCEnvironment can overwrite it.
        /// </summary>
        private static string motoCoderDir = Environment.GetEnvironmentVariable(Constants.MOTOCODER_DIR);
        /// <summary>
        /// Unfiltered module names, cached only while ModuleLicenseData.AllowReleasedModulesOnly is
        /// true; null means the directory must be scanned.
        /// </summary>
        private static string[] modules = null;

        #endregion

        /// <summary>
        /// One shared verifier, used by LicensedModules for every feature lookup.
        /// </summary>
        private static LicenseVerification licenseVerification = new LicenseVerification();

        /// <summary>
        /// Passed, together with the version and the license file data, to GetAllFeatures; both
        /// values are set from outside, for example through MCEnvironment.
        /// </summary>
        private static string licensedProduct = null;
        public static string LicensedProduct 
        {
            set
            {
                licensedProduct = value;
            }
            get
            {
                return licensedProduct;
            }
        }
        private static Version licensedVersion = new Version("0.0.0.1");
        public static string LicensedVersion 
        {
            set
            {
                try
                {
                    Version v = new Version(value);
                    licensedVersion = v;
                }
                catch(Exception)
                {
                    // do nothing
                }
            }
            get
            {
                return licensedVersion.ToString();
            }
        }

        /// <summary>
        /// Returns the module names the license allows and applies the license filter again on
        /// every read, even when the scanned list is cached. Without the cache, ModulesDirectory is
        /// scanned on each read, and a missing directory throws from Directory.GetFiles. Each name
        /// is a file name without .xml, so abc.xml in ModulesDirectory gives abc.
        /// </summary>
        public static string[] Modules
        {
            get
            {
                // are modules already limited to what is released?
                // return the list now
                if (ModuleLicenseData.AllowReleasedModulesOnly && modules != null)
                {
                    return LicensedModules(modules);
                }

                // get a list of available modules from the Modules subdirectory
                string modulesDirectory = ModulesDirectory;
                string[] fullModules = Directory.GetFiles(modulesDirectory, "*.xml");
                // strip off the path and the .xml extension and make a new array
                if (fullModules != null)
                {
                    for (int i = 0; i < fullModules.Length; i++)
                    {
                        fullModules[i] = Path.GetFileNameWithoutExtension(fullModules[i]);
                    }
                }
                // cache the modules if we can
                if (ModuleLicenseData.AllowReleasedModulesOnly)
                {
                    modules = fullModules;
                }

                return LicensedModules(fullModules);
            }
        }

        /// <summary>
        /// Filters module names by the release list and the license features. A released module is
        /// kept only when the license lists its name, or one of its cross-referenced feature names,
        /// as a feature. Names not in ModuleLicenseData.Released pass through unless
        /// AllowReleasedModulesOnly removes them first. Example with AllowReleasedModulesOnly
        /// false: modules {A,B,C}, Released {A,B} and features {A} leave B in removeUnreleased, so
        /// the result is {A,C}.
        /// </summary>
        private static string[] LicensedModules(string[] modules)
        {
            List<String> result = new List<string>(modules);

            // A copy, because entries are removed from it below; at the end it holds the released
            // names that failed the feature check.
            List<String> removeUnreleased = new List<string>(ModuleLicenseData.Released);
            List<String> removeRestricted = ModuleLicenseData.Restricted;
            List<String> features = new List<string>(licenseVerification.GetAllFeatures(licensedProduct, licensedVersion.ToString(), LicenseKey.LicenseFileData));

            // if the feature set is zero get the mirorix viewer features
            // this is to accomodate workbench linked to motocoder i.e, no licensing
            if (features.Count == 0)
            {
                features.AddRange(licenseVerification.GetAllFeatures("MiroRix Viewer", "0.0", LicenseKey.LicenseFileData));
            }

            // strip the list of non released modules; choose suitable features only
            if (ModuleLicenseData.AllowReleasedModulesOnly)
            {
                List<string> removeList = new List<string>();
                foreach (string module in result)
                {
                    if (!removeUnreleased.Contains(module))
                    {
                        removeList.Add(module);
                    }
                }
                foreach (string module in removeList)
                {
                    result.Remove(module);
                }
            }

            // With a maintenance-free token, every remaining module not in
            // ModuleLicenseData.Restricted counts as a licensed feature, so it passes the feature
            // check below.
            if (licenseVerification.IsTokenMaintenanceFree)
            {
                foreach (string module in result)
                {
                    if ( (!removeRestricted.Contains(module)) && (!features.Contains(module)))
                    {
                        features.Add(module);
                    }
                }
            }

            // strip the list of features not represented by released modules; choose suitable modules only
            foreach (string module in result)
            {
                // Only released names are checked, because only names still in removeUnreleased
                // are removed at the end.
                if (removeUnreleased.Contains(module))
                {
                    // remove all released modules when the feature is not supported
                    if (features.Contains(module))
                    {
                        removeUnreleased.Remove(module);
                    }
                    // if module has multiple names and we are using another name for the same product
                    if (ModuleLicenseData.ModuleFeatureXref.ContainsKey(module))
                    {
                        // A null cross-reference entry is skipped, so only the module's own name
                        // can license it.
                        if (ModuleLicenseData.ModuleFeatureXref[module] != null)
                        {
                            foreach (string xs_featureName in ModuleLicenseData.ModuleFeatureXref[module])
                            {
                                if (features.Contains(xs_featureName))
                                {
                                    removeUnreleased.Remove(module);
                                    // One matching alternate feature name is enough to keep the
                                    // module.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Removes each released module that no feature matched.
            foreach (string module in removeUnreleased)
            {
                result.Remove(module);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Expanded descriptors keyed by module name. A hit returns the same XmlDocument instance,
        /// so changes a caller makes to it are seen by every later query.
        /// </summary>
        private static Dictionary<string, XmlDocument> cachedModules = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// Loads the raw descriptor file without expanding includes. The name must appear in the
        /// licensed Modules list; otherwise an ApplicationException lists all allowed names joined
        /// by commas. A load or parse failure is rethrown as ApplicationException carrying the
        /// original message.
        /// </summary>
        private static XmlDocument ModuleDescriptor_PreExpand(string module)
        {
            {
                // validate module exists
                if (Array.IndexOf(Modules, module) < 0)
                {
                    string moduleNames = string.Empty;
                    foreach (string _module in Modules)
                    {
                        moduleNames += _module + ",";
                    }
                    moduleNames = moduleNames.TrimEnd(new char[] { ',' });
                    throw new ApplicationException(string.Format("{0} is not a member of {1}",
                        module, moduleNames));
                }
            }

            {
                XmlDocument result = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                result.XmlResolver = null;
                try
                {
                    result.Load(Path.Combine(ModulesDirectory, module + ".xml"));
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(string.Format("Failed to load module descriptor for {0}: {1}", module, ex.Message));
                }
                return result;
            }
        }

        /// <summary>
        /// Replaces each IncludeXML element with nodes selected from another file in
        /// ModulesDirectory: href names the file, and xpath chooses the nodes, or
        /// Constants.IncludeXMLDefaultXpath does when xpath is absent. The imported nodes are
        /// appended after the parent's existing children, not at the position of the include. A
        /// missing href attribute, a missing target file or an include node with no parent throws.
        /// </summary>
        private static void ExpandIncludeXML(ref XmlDocument xmlDocument)
        {
            // find all the IncludeXML nodes.  If there are none, just return.
            XmlNodeList includeNodes = xmlDocument.DocumentElement.SelectNodes("//IncludeXML[not(@MotoCoderQueryIgnore)]");
            foreach (XmlNode includeNode in includeNodes)
            {
                XmlNode parent = includeNode.ParentNode;
                if (parent != null)
                {
                    XmlNode hrefNode = includeNode.SelectSingleNode("@href");
                    XmlNode xpathNode = includeNode.SelectSingleNode("@xpath");
                    if (hrefNode != null)
                    {
                        // expand the node
                        string href = hrefNode.InnerText;
                        string hrefPath = Path.Combine(ModulesDirectory, href);
                        if (File.Exists(hrefPath))
                        {
                            // note - we could greatly optimize this function by managing a static tree of
                            // these documents.
                            XmlDocument hrefDocument = new XmlDocument();
                            hrefDocument.XmlResolver = null;
                            hrefDocument.Load(hrefPath);
                            string xpath = xpathNode == null ? Constants.IncludeXMLDefaultXpath : xpathNode.InnerText;
                            XmlNodeList xmlNodes = null;
                            try
                            {
                                xmlNodes = hrefDocument.SelectNodes(xpath);
                            }
                            catch             
                            {
                                // An xpath that fails to evaluate leaves the include node in place
                                // and adds to it the ignore attribute named in Constants; xmlNodes
                                // stays null, so nothing is imported.
                                includeNode.Attributes.Append(xmlDocument.CreateAttribute(Constants.MotoCoderQueryIgnoreAttribute));
                            }
                            if (xmlNodes != null)
                            {
                                // The include node is removed even when the xpath matches nothing,
                                // because SelectNodes then returns an empty list rather than null.
                                parent.RemoveChild(includeNode);
                                foreach (XmlNode xmlNode in xmlNodes)
                                {
                                    // An xpath such as "/" returns the document node; its root
                                    // element is imported.
                                    if (xmlNode is XmlDocument)
                                    {
                                        // ImportNode copies the node and its subtree into
                                        // xmlDocument, because a node owned by hrefDocument cannot
                                        // be appended to another document.
                                        parent.AppendChild(xmlDocument.ImportNode(((XmlDocument)xmlNode).DocumentElement, true));
                                    }
                                    else
                                    {
                                        parent.AppendChild(xmlDocument.ImportNode(xmlNode, true));
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new FileNotFoundException("IncludeXML href points to a file that cannot be found : " + href);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("IncludeXML nodes must have an 'href' attribute.");
                    }
                }
                else
                {
                    throw new InvalidOperationException("IncludeXML node must have a parent to expand into.");
                }
            }
            // if we didn't find a node to expand, just return (exit condition).  Conversly, if we did,
            // that may mean there are more IncludeXML nodes, do a recursive call.
            if (includeNodes.Count > 0)
            {
                ExpandIncludeXML(ref xmlDocument);
            }
        }

        /// <summary>
        /// Returns the expanded, cached descriptor for a module. A cache hit returns before the
        /// Modules check, so that check only runs on the first load of a name. A document is cached
        /// only after loading and expansion succeed, so a failure is tried again on the next call.
        /// </summary>
        public static XmlDocument ModuleDescriptor(string module)
        {
            // is the document already loaded and expanded?
            XmlDocument xmlDocument;
            if (cachedModules.TryGetValue(module, out xmlDocument))
            {
                return xmlDocument;
            }
   
            // pre-expand checks
            xmlDocument = ModuleDescriptor_PreExpand(module);

            // expand
            ExpandIncludeXML(ref xmlDocument);

            // cache it now
            cachedModules[module] = xmlDocument;

            return xmlDocument;
        }

        /// <summary>
        /// For each Root element under Module/IO, lists its ModuleResource values joined by single
        /// spaces, optionally only for Roots whose Behavior child equals behavior. A Root with
        /// resources A and B gives "A B", and a Root with none gives an empty string. Repeated sets
        /// are removed.
        /// </summary>
        public static string[] Resources(string module, string behavior)
        {
            XmlDocument xmlDocument = ModuleDescriptor(module);
            string xpath = "Module/IO//Root" +
                (string.IsNullOrEmpty(behavior) ? "" : string.Format("[Behavior = '{0}']", behavior));
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select(xpath);
            List<string> rc = new List<string>();
            if (xpni != null && xpni.Count > 0)
            {
                while (xpni.MoveNext())
                {
                    string s = string.Empty;
                    System.Xml.XPath.XPathNodeIterator xpni_resource = xpni.Current.Select("ModuleResource");
                    if (xpni_resource != null && xpni_resource.Count > 0)
                    {
                        while (xpni_resource.MoveNext())
                        {
                            s += xpni_resource.Current.ToString() + " ";
                        }
                    }
                    // TrimEnd drops the space left after the last resource.
                    rc.Add(s.TrimEnd());
                }
            }
            return Utilities.Unique(rc).ToArray();
        }

        /// <summary>
        /// Returns the distinct Behavior texts of Roots under Module/IO, optionally only for Roots
        /// with exactly the given resources. For {"A","B"} the XPath becomes
        /// Module/IO//Root[count(ModuleResource) = 2 and ModuleResource = 'A' and ModuleResource =
        /// 'B'], so order does not matter but an extra resource excludes the Root. A null or empty
        /// resourceSet, or one whose first element is empty, applies no filter.
        /// </summary>
        public static string[] Behaviors(string module, string[] resourceSet)
        {
            XmlDocument xmlDocument = ModuleDescriptor(module);
            string xpath = "Module/IO//Root";

            if (resourceSet != null && resourceSet.Length > 0 && !string.IsNullOrEmpty(resourceSet[0]))
            {
                xpath += string.Format("[count(ModuleResource) = {0} and ", resourceSet.Length);
                for (int nResource = 0; nResource < resourceSet.Length; nResource++)
                {
                    if (nResource > 0)
                        xpath += " and ";
                    xpath += string.Format("ModuleResource = '{0}'", resourceSet[nResource]);
                }
                xpath += "]";
            }            
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select(xpath);
            List<string> rc = new List<string>();
            if (xpni != null && xpni.Count > 0)
            {
                while (xpni.MoveNext())
                {
                    // A matching Root with no Behavior child makes SelectSingleNode return null,
                    // and this line then throws.
                    rc.Add(xpni.Current.SelectSingleNode("Behavior").ToString());
                }
            }
            return Utilities.Unique(rc).ToArray();
        }
 
        /// <summary>
        /// Prefers the family element directly below Module and falls back to Module/CPU/Family. It
        /// returns the first match's text, or an empty string when neither exists.
        /// </summary>
        public static string ModuleFamily(string module)
        {
            XmlDocument xmlDocument = ModuleDescriptor(module);
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select("Module/ModuleFamliy");
            if (xpni != null && xpni.Count > 0 && xpni.MoveNext())
            {
                return xpni.Current.Value;
            }
            xpni = xmlDocument.CreateNavigator().Select("Module/CPU/Family");
            if (xpni != null && xpni.Count > 0 && xpni.MoveNext())
            {
                return xpni.Current.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the string value of the first node that Module/ plus xpath selects, or an empty
        /// string when nothing matches; an invalid xpath throws from Select. A value containing
        /// [[motocoder_dir]] has that token replaced by the motoCoderDir field plus a separator,
        /// read directly rather than through the checked property, and is then normalised by
        /// Path.GetFullPath into an absolute path.
        /// </summary>
        public static string TextNodeQuery(string module, string xpath)
        {
            XmlDocument xmlDocument = ModuleDescriptor(module);
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select("Module/" + xpath);
            if (xpni != null && xpni.Count > 0)
            {
                xpni.MoveNext();
                string value = xpni.Current.Value;
                if (value.Contains("[[motocoder_dir]]"))
                {
                    value = Path.GetFullPath(value.Replace("[[motocoder_dir]]", motoCoderDir + Path.DirectorySeparatorChar));
                }

                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one Toolchain per Module/Build/Toolchain node, filled from the node's child
        /// elements of the same names; with none it returns an empty array, never null.
        /// </summary>
        public static Toolchain[] Toolchains(string module)
        {
            List<Toolchain> rc = new List<Toolchain>();
            XmlDocument xmlDocument = ModuleDescriptor(module);
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select("Module/Build/Toolchain");
            if (xpni != null && xpni.Count > 0)
            {
                while (xpni.MoveNext())
                {
                    Toolchain toolchain = new Toolchain();
                    Utilities.AssignFromXML(toolchain, xpni.Current);
                    rc.Add(toolchain);
                }
            }
            if (rc.Count > 0)
            {
                return rc.ToArray();
            }
            else
            {
                return new Toolchain[0];
            }
        }

        /// <summary>
        /// Reads each Module element below Module/OS/AllowedModules that has an HwMaj child with a
        /// value attribute. GetAttribute gives an empty string for a missing name attribute.
        /// Returns an empty array when nothing matches.
        /// </summary>
        public static HardwareVersion[] AllowedModules(string module)
        {
            List<HardwareVersion> rc = new List<HardwareVersion>();
            XmlDocument xmlDocument = ModuleDescriptor(module);
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select("Module/OS/AllowedModules//Module[HwMaj/@value]");
            if (xpni != null && xpni.Count > 0)
            {
                while (xpni.MoveNext())
                {
                    // see if the version carries its own attributes;
                    HardwareVersion hw = new HardwareVersion();

                    // The XPath predicate guarantees an HwMaj child, so versionNode is not null
                    // here.
                    System.Xml.XPath.XPathNavigator versionNode = xpni.Current.SelectSingleNode("HwMaj");
                    hw.MajorName = versionNode.GetAttribute("name", "");
                    hw.MajorValue = versionNode.GetAttribute("value", "");

                    // HwMin is not required by the XPath; a Module without it keeps empty minor fields.
                    versionNode = xpni.Current.SelectSingleNode("HwMin");
                    if (versionNode != null)
                    {
                        hw.MinorName = versionNode.GetAttribute("name", "");
                        hw.MinorValue = versionNode.GetAttribute("value", "");
                    }

                    rc.Add(hw);
                }
            }

            if (rc.Count > 0)
            {
                return rc.ToArray();
            }
            else
            {
                return new HardwareVersion[0];
            }
        }

        /// <summary>
        /// Returns a NativeSize filled from the first Module/CPU/NativeSizes node; without one, or
        /// for children that are missing, the fields stay empty strings.
        /// </summary>
        public static NativeSize NativeSizes(string module)
        {
            XmlDocument xmlDocument = ModuleDescriptor(module);
            NativeSize ns = new NativeSize();
            System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select("Module/CPU/NativeSizes");
            if (xpni != null && xpni.Count > 0 && xpni.MoveNext())
            {
                Utilities.AssignFromXML(ns, xpni.Current);
            }
            return ns;
        }

        // test function for debugging purposes
        public static void Test()
        {
            string module = "ECM-5554-112-0902-xP";
            string[] behaviors = Behaviors(module, new string[] { "H1+", "H1-" });
            string moduleFamily = ModuleFamily(module);
            Toolchain[] toolchains = Toolchains(module);
            foreach (Toolchain tc in toolchains)
            {
            }
        }

        /// <summary>
        /// Returns the options of the Roots that match behavior and exactly the given resources, in
        /// the form { struct(...), struct(...) }. Each Option child of each matching Root is
        /// rendered by RecursiveOptionToString, and the pieces are joined with commas. Missing
        /// arguments, no match, or options that all render empty give an empty string.
        /// </summary>
        public static string OptionsQuery(string[] resourceSet, string behavior, string module)
        {
            string rc = "";

            if (resourceSet != null && resourceSet.Length > 0 
                && !string.IsNullOrEmpty(resourceSet[0]) && !string.IsNullOrEmpty(behavior) && ! string.IsNullOrEmpty(module))
            {
                XmlDocument xmlDocument = ModuleDescriptor(module);
                string xpath = "Module/IO//Root";

                    // Same resource filter as Behaviors plus the Behavior test: behavior X with
                    // {A} gives Module/IO//Root[ Behavior = 'X' and count(ModuleResource) = 1 and
                    // ModuleResource = 'A']/Option.
                    xpath += string.Format("[ Behavior = '{0}' and ", behavior);
                    xpath += string.Format("count(ModuleResource) = {0} and ", resourceSet.Length);
                    for (int nResource = 0; nResource < resourceSet.Length; nResource++)
                    {
                        if (nResource > 0)
                            xpath += " and ";
                        xpath += string.Format("ModuleResource = '{0}'", resourceSet[nResource]);
                    }                
                
                xpath += "]/Option";
                System.Xml.XPath.XPathNodeIterator xpni = xmlDocument.CreateNavigator().Select(xpath);
                if (xpni != null && xpni.Count > 0)
                {
                    while (xpni.MoveNext())
                    {
                        if (rc.Length > 0)
                            rc += ", ";
                        rc += Utilities.RecursiveOptionToString(xpni.Current);
                    }
                }
            }
            if (rc.Length > 0)
                return "{ " + rc + " }";
            else
                return rc;
        }
    }
}
