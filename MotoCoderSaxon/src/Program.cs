/*
 * Command-line entry point that runs one XSLT transform with Saxon, and also runs transforms that
 * stylesheets request through TransformExtension.transform. Main reads the -o and -t switches and
 * requires a matching license. It takes the first two leftover non-switch arguments as the XML and
 * stylesheet paths and passes any later name=value items as stylesheet parameters. It then writes
 * the result to the console or to a file. ExtensionTransform shares the static processor, caches
 * compiled stylesheets by path, and uses the timing flag that Main sets. Errors in Main are
 * printed to standard error and set exit code 1.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using Saxon.Api;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using LorlaVex.Licensing.Client.Verification;
using LorlaVex.Interfaces.Developer;



namespace MotoCoderSaxon
{
    class Program
    {
        /// <summary>
        /// Encoded form of the key; it is read only through OemLicense.
        /// </summary>
        private static string oemLicense = "YOUR_SAXON_OEM_LICENSE_KEY";

        /// <summary>
        /// Gets the decoded OEM license key
        /// </summary>
        private static string OemLicense
        {
            // Walks the string from its end two characters at a time, using each character's
            // position in the alphabet as a 4-bit value. The later character of each pair is the
            // high half and the earlier one the low half. For a string ending "kf", 'f' is
            // position 1 and 'k' is position 2, which gives the character 0x12. The output is half
            // as long as the input, and the pairs come out in reverse order.
            get
            {
                string alphabet = "afk0b93jvqz;$rwd";
                StringBuilder decoded = new StringBuilder(oemLicense.Length);
                for (int i = oemLicense.Length - 1; i >= 0; i -= 2)
                {
                    int high = alphabet.IndexOf(oemLicense[i]);
                    int low = alphabet.IndexOf(oemLicense[i - 1]);
                    decoded.Append((char)(high << 4 | low));
                }
                return decoded.ToString();
            }
        }


        /// <summary>
        /// Shared by Main and by every ExtensionTransform call, so the license property set in Main
        /// also applies to nested transforms.
        /// </summary>
        private static Processor processor = new Processor();
        /// <summary>
        /// Keyed by the exact path string passed in. Entries are only ever added, so a stylesheet
        /// compiles at most once per process for each spelling of its path.
        /// </summary>
        private static Dictionary<string,XsltExecutable> stylesheetDictionary = new Dictionary<string,XsltExecutable>();
        /// <summary>
        /// Set during parsing, and read both here and in ExtensionTransform.
        /// </summary>
        private static bool showTimeSwitch = false;

        static void Main(string[] args)
        {
            try
            {
                #region Parse Command Line

                string outputSwitch = String.Empty;


                // Parses the full process command line, not args. The parser first strips the
                // executable path, quoted or not, and only the remainder is treated as switches.
                CommandLineParser parser = new CommandLineParser(System.Environment.CommandLine);
                // "o" is matched as a whole-name regular expression. Because it takes parameters,
                // the text after the following whitespace becomes its value, as in "-o out.xml".
                parser.AddSwitch("o", delegate(string cmdSwitch, string value)
                {
                    outputSwitch = value;
                },true);

                // Switch that requests timing info be dumped to std error
                parser.AddSwitch("t", delegate(string cmdSwitch, string value)
                {
                    // Takes no parameter. A word written directly after "-t" is recorded by the
                    // parser as unrecognized.
                    showTimeSwitch = true;
                }, false);

                // The handlers run inside Parse, so outputSwitch and showTimeSwitch hold their
                // final values only after this call.
                parser.Parse();

                #endregion //Parse Command Line

                #region License Check


                // The first timing covers only the license lookup.
                Stopwatch timer = Stopwatch.StartNew();
                LicenseVerification licenseChecker = new LicenseVerification();
                ILorlaVexLicense[] licenses = licenseChecker.GetAllLicenses();
                // Only a license whose Name is exactly "MiroRix" is accepted; without one the tool
                // stops before any transform.
                ILorlaVexLicense licenseToUse = Array.Find<ILorlaVexLicense>(licenses, delegate(ILorlaVexLicense item)
                    {
                        return item.Name == "MiroRix";
                    });
                // Thrown to the outer catch, which prints the message and exits with code 1.
                if (licenseToUse == null)
                {
                    throw new InvalidOperationException("ERROR: License for MiroRix not found.");
                }

                if (showTimeSwitch)
                {
                    Console.Error.WriteLine("Found MiroRix license in {0} milliseconds.", timer.ElapsedMilliseconds);
                }

                #endregion // License Check

                #region Execute Transformation

                // Handle unrecognized. Always going to be the xml data and the transform
                // name on the command line at a minimum
                List<string> unIdentified;
                // Fewer than two leftover items that are not switches means the XML and XSL paths
                // cannot both be present.
                if (parser.UnrecognizedSwitches.FindAll(delegate(string item) { return item.IndexOfAny(parser.SwitchTokens) != 0; }).Count < 2)
                {
                    // The usage text goes to standard error before the exception message does.
                    ShowUsage();
                    throw new InvalidOperationException("ERROR: Did not detect XML data and the XSL transform names on the command line.");
                }
                else
                {
                    // For all unidentified switches, warn the user way
                    unIdentified = parser.UnrecognizedSwitches.FindAll(delegate(string item)
                    {
                        // Items that start with '-' or '/' are unmatched switches. All other items
                        // are positional paths or name=value parameters.
                        return !(item.IndexOfAny(parser.SwitchTokens) == 0);
                    });

                    // Warnings appear only when some leftover items look like switches; each of
                    // those is reported once.
                    if ( unIdentified.Count != parser.UnrecognizedSwitches.Count)
                    {
                        foreach (string switchLine in parser.UnrecognizedSwitches)
                        {
                            if (!unIdentified.Contains(switchLine))
                            {
                                Console.Error.WriteLine("Warning: ignoring unrecognized switch {0}",switchLine);
                            }
                        }
                    }
                }


                // First two unrecognized options are name of xml data and xsl transform
                string xmlDataPath = unIdentified[0];
                // Order follows the command line: "tool data.xml style.xsl mode=2" gives data.xml,
                // style.xsl, then mode=2.
                string xslTransformPath = unIdentified[1];


                // Relative paths are checked against the current directory, the same base that
                // GetFullPath uses next.
                if (!System.IO.File.Exists(xmlDataPath))
                {
                    throw new InvalidOperationException(String.Format("ERROR: The requested XML file does not exist: {0}", xmlDataPath));
                }
                if (!System.IO.File.Exists(xslTransformPath))
                {
                    throw new InvalidOperationException(String.Format("ERROR: The requested transform style sheet does not exist: {0}", xslTransformPath));
                }

                // Make sure we have fully qualified names
                xmlDataPath = Path.GetFullPath(xmlDataPath);
                xslTransformPath = Path.GetFullPath(xslTransformPath);

                // Start with a clean stopwatch timer for timing the actual execution of the transform
                timer.Reset();
                // Restarted so the compile timing excludes the license lookup.
                timer.Start();

                // Set OEM License key
                processor.SetProperty("http://saxonica.com/oem-data", OemLicense );

                // Compile the transform style sheet
                XsltCompiler compiler = processor.NewXsltCompiler();
                XsltExecutable executable;
                // The reader itself resolves no external resources while the stylesheet is read.
                using (XmlTextReader stylesheetReader = new XmlTextReader(xslTransformPath) { XmlResolver = null })
                {
                    executable = compiler.Compile(stylesheetReader);
                }
                // Main compiles its own stylesheet directly; only ExtensionTransform uses the
                // cache and the custom resolver.
                XsltTransformer transformer = executable.Load();

                if (showTimeSwitch)
                {
                    Console.Error.WriteLine("Compiled stylesheet in {0} milliseconds.",timer.ElapsedMilliseconds);
                }

                using (XmlTextReader dataReader = new XmlTextReader(xmlDataPath) { XmlResolver = null })
                {
                    // The built document becomes the context for the whole transform; the reader
                    // is disposed once it is built.
                    transformer.InitialContextNode = processor.NewDocumentBuilder().Build(dataReader);
                }

                // Process any parameters 
                for (int i = 2; i < unIdentified.Count; ++i)
                {
                    // Exactly two non-empty parts are required. "a=b=c", "a=" and "=b" are all
                    // skipped without a warning.
                    string[] paramParts = unIdentified[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (paramParts != null && paramParts.Length == 2)
                    {
                        string paramValue = paramParts[1];
                        if (paramValue.StartsWith("\""))
                        {
                            // Removes quote characters from both ends, since the parser can keep
                            // quotes inside leftover items.
                            paramValue = paramValue.Trim(new char[] { '"' });
                        }

                        uint value;
                        // Hex is tried first, so "0x1F" becomes the unsigned integer 31, and "0x1"
                        // stays the integer 1 rather than becoming a boolean.
                        if (paramValue.StartsWith("0x") && UInt32.TryParse(paramValue.Substring(2),NumberStyles.HexNumber,CultureInfo.InvariantCulture, out value))
                        {
                            transformer.SetParameter(new QName("", "", paramParts[0]), new XdmAtomicValue(value));
                        }
                        else if (UInt32.TryParse(paramValue, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                        {
                            // A decimal value of exactly 1 becomes boolean true; "0" and "2" stay
                            // unsigned integers. NumberStyles.Any lets "1,000" parse as 1000.
                            // Negative numbers fail to parse and fall through to the string case.
                            if (value == 1)
                                transformer.SetParameter(new QName("", "", paramParts[0]), new XdmAtomicValue(true));
                            else
                                transformer.SetParameter(new QName("", "", paramParts[0]), new XdmAtomicValue(value));
                        }
                        else
                        {
                            // Anything else is passed as a string. Each parameter name has no
                            // namespace.
                            transformer.SetParameter(new QName("", "", paramParts[0]), new XdmAtomicValue(paramValue));
                        }


                    }
                }

                // Serializer to process the transform results
                Serializer outputDoc = new Serializer();
                if (String.IsNullOrEmpty(outputSwitch))
                {
                    outputDoc.SetOutputWriter(Console.Out);
                }
                else
                {
                    // FileMode.Create overwrites an existing file of that name.
                    outputDoc.SetOutputStream(new FileStream(outputSwitch, FileMode.Create, FileAccess.Write));
                }

                // Start a new timer
                timer.Reset();
                // Restarted so the last timing covers only running the transform.
                timer.Start();

                // Run the transform
                transformer.Run(outputDoc);

                if (showTimeSwitch)
                {
                    Console.Error.WriteLine("Transform completed in {0} milliseconds", timer.ElapsedMilliseconds);
                }

                #endregion // Execute Transformation

            }
            catch (Exception ex)
            {
                // Covers every failure in Main, including a missing license, missing files and
                // compile errors.
                Console.Error.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                // Main returns void, so the process exit code comes from this property.
                System.Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Method called from the XSL transform for the MotoCoder extension function
        /// </summary>
        /// <param name="styleSheetWindowsPath">the windows path to the style sheet to execute</param>
        /// <param name="mode">the mode for the style sheet</param>
        /// <param name="current">the current node for the style sheet execution</param>
        /// <returns>An XdmNode representing the transform results</returns>
        public static XdmNode ExtensionTransform(string styleSheetWindowsPath, string mode, XdmNode current)
        {
            // Serves nested transforms and returns their result as a node to the calling
            // stylesheet.
            XsltTransformer transformer = null;
            // The first reading covers only compilation, and only when the stylesheet is not yet
            // cached.
            Stopwatch timer = Stopwatch.StartNew();


            // A different spelling of the same file path misses the cache and compiles again.
            if (!stylesheetDictionary.ContainsKey(styleSheetWindowsPath))
            {

                // Compile the transform style sheet
                XsltCompiler compiler = processor.NewXsltCompiler();
                // The resolver gets the node from this first call, so "[[module_family_dir]]" in
                // includes is fixed by that call's document. Later calls reuse the compiled
                // result.
                compiler.XmlResolver = new MotoCoderXmlResolver(processor, current);


                // Load the stylesheet.
                XsltExecutable executable;
                using (XmlTextReader stylesheetReader = new XmlTextReader(styleSheetWindowsPath) { XmlResolver = null })
                {
                    executable = compiler.Compile(stylesheetReader);
                }

                transformer = executable.Load();

                if (showTimeSwitch)
                {
                    Console.Error.WriteLine("Compiled stylesheet in {0} milliseconds.", timer.ElapsedMilliseconds);
                }

                // Save the compiled stylesheet object into the dictionary
                stylesheetDictionary[styleSheetWindowsPath] = executable;



            }
            else  // Stylesheet already located, so use the cache
            {
                // Each call loads a fresh transformer from the cached executable, so parameters
                // and context are never carried over between calls.
                transformer = stylesheetDictionary[styleSheetWindowsPath].Load();
            }

            transformer.InitialContextNode = current;
            // The one-argument XmlQualifiedName has an empty namespace, so the mode name must be
            // unprefixed.
            transformer.InitialMode = new QName(new System.Xml.XmlQualifiedName(mode));



            // If either lookup throws, the remaining parameters stay unset and the transform still
            // runs.
            try
            {

                // Look for a Parameters child element and pass it as an argument
                XPathSelector parameters = processor.NewXPathCompiler().Compile("root()/Parameters").Load();
                // root() is the document holding the current node, so both lookups read that
                // document's top-level elements.
                parameters.ContextItem = current;
                XdmItem parametersNode = parameters.EvaluateSingle();
                if (parametersNode != null)
                {
                    // Passed as the stylesheet parameter named "parameters" only when the element
                    // exists.
                    transformer.SetParameter(new QName(new System.Xml.XmlQualifiedName("parameters")), parametersNode);
                }

                // Look for a IOMerge child node and pass it as an argument
                XPathSelector ioMerge = processor.NewXPathCompiler().Compile("root()/IOMerge").Load();
                ioMerge.ContextItem = current;
                XdmItem ioMergeNode = ioMerge.EvaluateSingle();
                if (ioMergeNode != null)
                {
                    // Passed as "io-merge" only when an IOMerge element exists at the root.
                    transformer.SetParameter(new QName(new System.Xml.XmlQualifiedName("io-merge")), ioMergeNode);
                }


            }
            catch (Exception) // Swallow the exceptions that may be raised
            { }


            // The output destination to be calculated
            XdmDestination outputDoc = new XdmDestination();

            // Restarted so the transform timing excludes compilation.
            timer.Reset();
            timer.Start();
            // Run the transformation now
            transformer.Run(outputDoc);

            if (showTimeSwitch)
            {
                Console.Error.WriteLine("Transform completed in {0} milliseconds", timer.ElapsedMilliseconds);
            }

            // The result stays in memory and goes back to the XPath caller instead of being
            // serialized.
            return outputDoc.XdmNode;
        }

        /// <summary>
        /// Prints the usage text to standard error, with the executable's file name and its file
        /// version taken from the running assembly.
        /// </summary>
        private static void ShowUsage()
        {
            Assembly myApp = Assembly.GetExecutingAssembly();
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(myApp.Location);

            string appNameInfo = Path.GetFileName(info.FileName);

            Console.Error.WriteLine(string.Format("{0} - Perform an XSLT Transform using the SAXON engine\r\n" +
                "    Version: {2}\r\n" +
                "\r\n" +
                "Usage: see http://www.saxonica.com/documentation/using-xsl/commandline.html\r\n" +
                "Options:\r\n" +
                "  -o:filename           Output file or directory\r\n" +
                "  <xmlfile>             Source document\r\n" +
                "  <xslfile>             Stylesheet file\r\n" +
                "  param=value           Set stylesheet string parameter\r\n", appNameInfo, string.Empty, info.FileVersion));
        }
    }
}
