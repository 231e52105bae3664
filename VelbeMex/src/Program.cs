using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

namespace VelbeMex
{
    class Program
    {
        static void Main(string[] args)
        {
            string framework = (string)Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework", "InstallRoot", string.Empty);

            if (string.IsNullOrEmpty(framework) || !Directory.Exists(framework))
            {
                System.Console.WriteLine(@"Could not read registry key HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework");
                // Exit code 1 means the framework install root could not be found, and no files
                // are touched.
                System.Environment.ExitCode = 1;
            }
            else
            {
                // Be sure framework dir doesn't have a trailing slash
                if (framework.EndsWith(@"\"))
                {
                    // The "64" suffix test and append in the second pass depend on there being no
                    // trailing backslash here.
                    framework = framework.Substring(0, framework.Length - 1);
                }

                // Construct the name of the configuration file based on the name of
                // the executable we are running - this allows us to run by double click
                Assembly exe = Assembly.GetExecutingAssembly();
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(exe.Location);

                // The merge file is the executable's own path with an .xml extension, so it is
                // found however the tool was started.
                string configFileName = Path.ChangeExtension(info.FileName, "xml");

                // Assume for right now that there is nothing to merge in
                XmlDocument mergeXmlDoc = new XmlDocument();

                // If there is a configuration file, use it
                if (File.Exists(configFileName))
                {
                    mergeXmlDoc.Load(configFileName);
                }
                else
                {
                    Console.WriteLine("Using internal machine config format.");
                    mergeXmlDoc.LoadXml(
@"<root xmlns=""urn:schemas-microsoft-com:asm.v1"">
<dependentAssembly>
    <assemblyIdentity name=""LorlaVex.Licensing.Client.Verification"" publicKeyToken=""a0e2e6f0cd99972d"" culture=""neutral"" />
    <bindingRedirect oldVersion=""1.0.0.0-10.0.0.28"" newVersion=""10.0.0.29"" />
</dependentAssembly>
<dependentAssembly>
    <assemblyIdentity name=""LorlaVex.Licensing.Client.MachineInformation"" publicKeyToken=""0a31d544b59b9a65"" culture=""neutral"" />
    <bindingRedirect oldVersion=""1.0.0.0-10.0.0.28"" newVersion=""10.0.0.29"" />
</dependentAssembly>
<dependentAssembly>
    <assemblyIdentity name=""TokenSecurity"" publicKeyToken=""379aef498c6c7350"" culture=""neutral"" />
    <bindingRedirect oldVersion=""1.0.0.0-10.0.0.36"" newVersion=""10.0.0.37"" />
</dependentAssembly>
<dependentAssembly>
    <assemblyIdentity name=""LorlaVex.Interfaces.Developer.XP"" publicKeyToken=""492ab27700f798bd"" culture=""neutral"" />
    <bindingRedirect oldVersion=""0.0.0.0-0.0.5.2"" newVersion=""0.0.6.0"" />
</dependentAssembly>
</root>");
                }

                // This manager is built from the merge document's name table, but it is also used
                // to query each machine.config. Prefix lookup goes by namespace string, so both
                // documents resolve dflt the same way.
                XmlNamespaceManager xmlns = new XmlNamespaceManager(mergeXmlDoc.NameTable);
                xmlns.AddNamespace("dflt", "urn:schemas-microsoft-com:asm.v1");

                // Pass 0 works on the folder named in the registry. Pass 1 flips to the other
                // bitness by adding or removing a trailing "64", e.g. ...\Framework becomes
                // ...\Framework64 and back again.
                for (int pass = 0; pass < 2; ++pass)
                {
                    if (pass != 0)
                    {
                        // go around again for both x32 and x64 versions
                        if (framework.EndsWith("64"))
                        {
                            framework = framework.Substring(0, framework.Length - 2);
                        }
                        else
                        {
                            framework = framework + "64";
                        }

                        // On 32-bit machines there is usually no Framework64 folder, so the second
                        // pass is skipped without setting an exit code.
                        if (!Directory.Exists(framework))
                        {
                            System.Console.WriteLine("Skipping: platform directory '{0}'", framework);
                            continue;
                        }
                    }

                    // Every subfolder is tried. Folders with no Config\machine.config are passed
                    // over without any message.
                    string[] directories = Directory.GetDirectories(framework);

                    for (int i = 0; i < directories.Length; ++i)
                    {
                        // look at every CLR version-specific directory
                        string clrDir = directories[i];

                        // try to get a machine.config file in here
                        string machineConfig = Path.Combine(clrDir, @"Config\machine.config");

                        if (File.Exists(machineConfig))
                        {
                            // load the configuration file
                            XmlDocument dstXmlDoc = new XmlDocument();
                            try
                            {
                                dstXmlDoc.Load(machineConfig);
                            }
                            catch
                            {
                                Console.WriteLine("\nERROR: Could not open config file:\n" + machineConfig + "\n");
                                // An unreadable config is reported and skipped without changing
                                // the exit code, so the run can still end with 0.
                                continue;
                            }

                            // The runtime element has no namespace in machine.config, so it is
                            // selected without a prefix. Its assemblyBinding child is in the
                            // asm.v1 namespace, and XPath can only reach that through the dflt
                            // prefix.
                            XmlElement runtime = dstXmlDoc.SelectSingleNode(
                                "configuration/runtime", xmlns) as XmlElement;
                            if (runtime == null)
                            {
                                Console.WriteLine("\nERROR: Runtime element missing in config file:\n" +
                                    machineConfig + "\n");
                                // A config without a runtime element is skipped the same way, and
                                // it also leaves the exit code unchanged.
                                continue;
                            }

                            XmlElement assemblyBinding = runtime.SelectSingleNode(
                                "dflt:assemblyBinding", xmlns) as XmlElement;
                            if (assemblyBinding == null)
                            {
                                // create the assemblyBinding node
                                assemblyBinding = dstXmlDoc.CreateElement("", "assemblyBinding",
                                    @"urn:schemas-microsoft-com:asm.v1");
                                runtime.AppendChild(assemblyBinding);

                                // add the source elements
                                foreach (XmlNode node in mergeXmlDoc.SelectNodes("dflt:root/dflt:dependentAssembly", xmlns))
                                {
                                    // ImportNode with deep copy is needed because the source nodes
                                    // belong to a different document.
                                    assemblyBinding.AppendChild(dstXmlDoc.ImportNode(node, true));
                                }

                                // Save with the new nodes
                                Console.WriteLine("Saving: {0}", machineConfig);

                                try
                                {
                                    dstXmlDoc.Save(machineConfig);
                                }
                                catch
                                {
                                    System.Console.WriteLine("Failed to save. Administrator privilege may be required.");
                                    // Exit code 2 means the save failed after adding a new
                                    // assemblyBinding. Returning here stops every remaining config
                                    // file and the second pass.
                                    System.Environment.ExitCode = 2;
                                    return;
                                }
                            }
                            else
                            {
                                // A file is saved only when at least one entry was added or
                                // replaced, so configs that are already current are left
                                // untouched.
                                bool needsUpdate = false;
                                foreach (XmlNode node in mergeXmlDoc.SelectNodes("dflt:root/dflt:dependentAssembly", xmlns))
                                {
                                    // Entries are matched on assemblyIdentity name alone. The name
                                    // is placed inside single quotes, so it must not contain an
                                    // apostrophe.
                                    string selector = string.Format("dflt:dependentAssembly[dflt:assemblyIdentity/@name = '{0}']",
                                        node["assemblyIdentity"].Attributes["name"].Value);

                                    XmlElement dependentAssembly =
                                        assemblyBinding.SelectSingleNode(selector, xmlns) as XmlElement;
                                    if (dependentAssembly != null)
                                    {
                                        // We found a dependentAssembly element with the correct
                                        // name (assemblyIdentity name)
                                        foreach (XmlAttribute attr in node["bindingRedirect"].Attributes)
                                        {
                                            // Only attributes present in the merge entry are
                                            // compared. Extra attributes on the existing redirect
                                            // are ignored and never cause a rewrite.
                                            // An entry without a bindingRedirect (only a codeBase,
                                            // say) counts as different.
                                            XmlElement redirect = dependentAssembly["bindingRedirect"];
                                            XmlAttribute dstAttr = redirect == null ? null : redirect.Attributes[attr.Name];

                                            if (dstAttr == null || dstAttr.Value != attr.Value)
                                            {
                                                // We found something different
                                                assemblyBinding.ReplaceChild(dstXmlDoc.ImportNode(node, true),
                                                    dependentAssembly);
                                                needsUpdate = true;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // There was no dependentAssembly binding at all so we need
                                        // to insert it into the machine.config
                                        assemblyBinding.AppendChild(dstXmlDoc.ImportNode(node, true));
                                        needsUpdate = true;
                                    }
                                }

                                if (needsUpdate)
                                {
                                    // Save with new nodes
                                    Console.WriteLine("Saving: {0}", machineConfig);

                                    try
                                    {
                                        dstXmlDoc.Save(machineConfig);
                                    }
                                    catch
                                    {
                                        System.Console.WriteLine("Failed to save. Administrator privilege may be required.");
                                        // Exit code 3 means the save of an updated existing
                                        // binding failed. Like code 2, it aborts all remaining
                                        // work.
                                        System.Environment.ExitCode = 3;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
