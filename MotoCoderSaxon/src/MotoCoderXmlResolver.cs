/*
 * Resolves URIs while stylesheets compile, turning two placeholder prefixes into real folders
 * before ordinary resolution. "[[motocoder_dir]]" maps to the folder of the executing assembly,
 * which is computed on first use and cached in motoCoderUri. "[[module_family_dir]]" maps to the
 * ModuleFamilyDirectory attribute of the root Parameters element in the document that holds the
 * context node given at construction. Any other URI, or any failure on that second path, falls
 * through to the standard XmlUrlResolver. Program.ExtensionTransform builds one of these only when
 * it first compiles a stylesheet.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Saxon.Api;
using System.Reflection;
using System.Diagnostics;


namespace MotoCoderSaxon
{
    public class MotoCoderXmlResolver : XmlUrlResolver
    {
        /// <summary>
        /// Either argument may be null; a null one turns off the "[[module_family_dir]]" prefix,
        /// which then resolves normally.
        /// </summary>
        public MotoCoderXmlResolver(Processor processor, XdmNode currentContext)
        {
            this.processor = processor;
            this.currentContext = currentContext;
        }

        XdmNode currentContext;
        /// <summary>
        /// Null until the first "[[motocoder_dir]]" request, then reused for the life of this
        /// resolver.
        /// </summary>
        Uri motoCoderUri;
        Processor processor;
        

        

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // Unless it matches one of our special URIs, resolve it normally

            if (relativeUri.StartsWith("[[motocoder_dir]]"))
            {
                if (motoCoderUri == null)
                {
                    Assembly myApp = Assembly.GetExecutingAssembly();
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(myApp.Location);

                    // The trailing separator makes the folder itself the base, not its parent.
                    motoCoderUri = new Uri(Path.GetDirectoryName(info.FileName) + Path.DirectorySeparatorChar);
                }
                // For "[[motocoder_dir]]/xsl/a.xsl" this leaves "/xsl/a.xsl", and the trim makes
                // it "xsl/a.xsl". Without the trim, a leading slash would resolve against the root
                // of the drive instead of the folder.
                string tempUri = relativeUri.Remove(0, "[[motocoder_dir]]".Length);
                tempUri = tempUri.TrimStart(new char[] { '/', '\\' });

                return new Uri(motoCoderUri, tempUri);
                
            }
            else if (currentContext != null && processor != null && relativeUri.StartsWith("[[module_family_dir]]"))
            {
                try
                {
                    // Retreive the ModuleFamilyDirectory XPath attribute to obtain the current module family location
                    // Remember, this runtime path is passed as the XML data
                    XPathSelector getModuleFamilyPath = processor.NewXPathCompiler().Compile("root()/Parameters/@ModuleFamilyDirectory").Load();
                    // root() is evaluated from this node, so the attribute comes from the document
                    // of the node passed in.
                    getModuleFamilyPath.ContextItem = currentContext;
                    XdmItem getModuleFamilyPathResult = getModuleFamilyPath.EvaluateSingle();

                    if (getModuleFamilyPathResult != null)
                    {
                        if ( getModuleFamilyPathResult != null)
                        {
                            string targetPath = getModuleFamilyPathResult.Unwrap().getStringValue();
                            // The added file name makes the folder the last complete segment, so
                            // relative resolution replaces only that name:
                            // "C:/fam/placeholder.txt" with "x.xsl" gives "C:/fam/x.xsl".
                            Uri targetUri = new Uri((targetPath + @"/placeholder.txt"));
                            string tempUri = relativeUri.Remove(0, "[[module_family_dir]]".Length);
                            tempUri = tempUri.TrimStart(new char[] { '/', '\\' });

                            return base.ResolveUri(targetUri, tempUri);
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore any errors and use the default resolver
                }
            }
            // Also reached when the attribute is missing or evaluation throws.
            return base.ResolveUri(baseUri,relativeUri);
        }

    }
}
