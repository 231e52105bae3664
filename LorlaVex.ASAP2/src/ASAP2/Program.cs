/*
 * Command-line entry point that turns an XML vardec description into an ASAP2 file. Switch
 * handlers fill the static Options, then Main checks that the model, output and template paths are
 * usable and runs four stages in order: load the model, convert it to an A2l object tree,
 * optionally rewrite addresses in that tree, and write it through the XSLT. Each stage logs to the
 * same XmlMessageWriter and on failure logs an Error and rethrows an InvalidOperationException,
 * which Main prints before setting exit code 1. Missing arguments also end with exit code 1, and
 * the log is written in the finally whichever way the run ends.
 */
#region Using Directives

using System;
using System.IO;
using System.Xml;

using LorlaVex.ASAP2.DataModel;

#endregion

namespace LorlaVex.ASAP2
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Environment.CommandLine is the whole raw command line including the executable name,
            // not the already split args array.
            var switcher = new CommandLineParser(Environment.CommandLine);
            switcher.CaseInsensitive = true;

            switcher.AddSwitch("m", MototuneDllSwitch);
            switcher.AddSwitch("u", AddressUpdateSwitch);
            switcher.AddSwitch("o", OutputPathSwitch);
            // An explicit -l wins in either order: if -o came first its default log path is
            // overwritten here, and if -l came first OutputPathSwitch leaves it alone.
            switcher.AddSwitch("l", (@switch, value) => Options.LogfilePath = value);
            switcher.AddSwitch("t", (@switch, value) => Options.XslTransformPath = value);
            switcher.AddSwitch("asap1b", (@switch, value) => Options.Asap1bCcp = value);
            // Only prints the usage text; Main goes on to the checks and the run afterwards.
            switcher.AddSwitch("help", (string @switch, string value) => ShowUsage());

            switcher.Parse();

            // MototuneDllSwitch stores the path only when the file exists, so a nonexistent -m
            // file ends the run here as well.
            if (string.IsNullOrEmpty(Options.MotoTuneDllPath))
            {
                ShowUsage();
                Console.Error.WriteLine("\nPlease provide a valid MotoTuneDLL path.\n");
                Environment.ExitCode = 1;
                return;
            }
            if (string.IsNullOrEmpty(Options.OutputPath))
            {
                ShowUsage();
                Console.Error.WriteLine("\nPlease provide the path to save the ASAP2 file.\n");
                Environment.ExitCode = 1;
                return;
            }
            // Also catches the default template when no file with the executable's name and a
            // .xslt extension sits beside it.
            if (string.IsNullOrEmpty(Options.XslTransformPath) || !File.Exists(Options.XslTransformPath))
            {
                ShowUsage();
                Console.Error.WriteLine("\nXSLT transform path was provided incorrectly, or does not exist\n");
                Environment.ExitCode = 1;
                return;
            }

            // Created before the try so the finally can write it whatever stage failed; because -o
            // is required, LogfilePath is set by now, either from -l or as the output path plus
            // ".log".
            var messages = new XmlMessageWriter(Options.LogfilePath);
            try
            {
                var motoTuneDll = LoadMotoTuneDll(Options.MotoTuneDllPath, messages);

                var a2l = GenerateA2l(motoTuneDll, messages);

                // Built after conversion because the updater edits this same a2l tree in place
                // before it is written; it is null when -u is None.
                var updater = CreateAddressUpdater(motoTuneDll, a2l, messages);
                if (updater != null)
                {
                    AddressUpdate(updater, messages);
                }

                var transform = Options.XslTransformPath
                                ?? Path.ChangeExtension(
                                    System.Reflection.Assembly.GetExecutingAssembly().Location, ".xslt");
                Write(a2l, transform, Options.OutputPath, messages);

                // Only the first module's arrays are counted, and a null array adds no message
                // instead of reporting zero.
                if (a2l.Project.Modules[0].Measurements != null
                    && messages != null)
                {
                    messages.Add(new Message(
                        MessageCategory.Detail, string
                                                    .Format("Generated {0} Measurements",
                                                            a2l.Project.Modules[0].Measurements
                                                               .Length)));
                }
                if (a2l.Project.Modules[0].Characteristics != null && messages != null)
                {
                    messages.Add(new Message(
                        MessageCategory.Detail, string
                                                    .Format("Generated {0} Characteristics",
                                                            a2l.Project.Modules[0]
                                                               .Characteristics.Length)));
                }
            }
            catch (Exception e)
            {
                // e is the stage's wrapping exception, so the console shows only the stage summary
                // such as "Failed to save ASAP2 file"; the detailed cause was logged by that
                // stage.
                Console.Error.WriteLine(e.Message + Environment.NewLine + "See log file:" + Options.LogfilePath);
                Environment.ExitCode = 1;
            }
            finally
            {
                // A log that cannot be written is reported like the other failures, not thrown.
                try
                {
                    messages.Write();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Failed to write log file: " + e.Message);
                    Environment.ExitCode = 1;
                }
            }
        }

        private static void AddressUpdateSwitch(string @switch, string value)
        {
            try
            {
                // Enum.Parse with no ignoreCase argument is case-sensitive, so "virtualcalspace"
                // throws and leaves the previous value; a numeric string such as "1" also parses
                // and gives VirtualCalSpace.
                Options.AddressUpdate = (AddressUpdateType)Enum.Parse(typeof(AddressUpdateType), value);
            }
            catch (Exception)
            {
                // do nothing.  None is the default
            }
        }

        private static void MototuneDllSwitch(string @switch, string value)
        {
            // The error is printed but parsing goes on; Main later stops because the path was
            // never stored.
            if (!File.Exists(value))
            {
                Console.Error.WriteLine("{0} does not exist", value);
                return;
            }
            Options.MotoTuneDllPath = value;
        }

        private static void OutputPathSwitch(string @switch, string value)
        {
            Options.OutputPath = value;
            if (string.IsNullOrEmpty(Options.LogfilePath))
            {
                // Default log path: -o out.a2l gives out.a2l.log.
                Options.LogfilePath = Options.OutputPath + ".log";
            }
        }

        /// <summary>
        /// Logs the start, runs the updater, and on failure logs an Error with the cause before
        /// wrapping it so Main's catch stops the run before the file is written.
        /// </summary>
        private static void AddressUpdate(IAddressUpdate updater, IMessageCollector messageWriter)
        {
            if (null == updater)
            {
                throw new ArgumentNullException("updater");
            }
            if (messageWriter != null)
            {
                messageWriter.Add(new Message(
                                      MessageCategory.Detail,
                                      "Updating ASAP2 addresses"));
            }
            try
            {
                updater.Update();
            }
            catch (Exception e)
            {
                if (messageWriter != null)
                {
                    messageWriter.Add(new Message(
                                          MessageCategory.Error,
                                          "Failed to update ASAP2 addresses: " + e.Message));
                }
                throw new InvalidOperationException("Failed to update ASAP2 addresses", e);
            }
        }

        /// <summary>
        /// Returns an updater only for VirtualCalSpace, otherwise null; the updater gets the same
        /// a2l instance and the model's VarDecs, so its Update changes the tree that Write later
        /// serializes.
        /// </summary>
        private static IAddressUpdate CreateAddressUpdater(
            LorlaVex.TDB.DataModel.MotoTuneDll motoTuneDll,
            LorlaVex.ASAP2.DataModel.A2l a2l,
            IMessageCollector messageWriter)
        {
            if (null == motoTuneDll)
            {
                throw new ArgumentNullException("motoTuneDll");
            }
            if (null == a2l)
            {
                throw new ArgumentNullException("a2l");
            }
            IAddressUpdate updater = null;

            if (Options.AddressUpdate == AddressUpdateType.VirtualCalSpace)
            {
                if (messageWriter != null)
                {
                    messageWriter.Add(new Message(
                                          MessageCategory.Detail,
                                          string.Format(
                                              "Creating Address Updater: {0}",
                                              Options.AddressUpdate.ToString())));
                }
                updater = new VirtualCalSpaceUpdate
                {
                    A2l = a2l, MessageManager = messageWriter, VarDecs = motoTuneDll.VarDecs
                };
            }
            return updater;
        }

        #region Methods

        #region Private Methods

        /// <summary>
        /// Converts the loaded model into an A2l tree, choosing byte order from the optional
        /// ASAP1B_CCP XML and telling the conversion whether VirtualCalSpace updating is selected;
        /// any failure is logged as an Error and rethrown wrapped.
        /// </summary>
        private static LorlaVex.ASAP2.DataModel.A2l GenerateA2l(
            LorlaVex.TDB.DataModel.MotoTuneDll source, IMessageCollector messageWriter)
        {
            if (null == source)
            {
                throw new ArgumentNullException("source");
            }
            if (messageWriter != null)
            {
                messageWriter.Add(new Message(
                                      MessageCategory.Detail,
                                      "Generating ASAP2 objects"));
            }
            LorlaVex.ASAP2.DataModel.A2l a2l = null;
            try
            {
                // Little-endian unless the ASAP1B_CCP file says otherwise.
                LorlaVex.ASAP2.DataModel.ByteOrder endianness = LorlaVex.ASAP2.DataModel.ByteOrder.LITTLE_ENDIAN;

                // A missing file is left to Write, which only warns about it.
                if (!string.IsNullOrEmpty(Options.Asap1bCcp) && File.Exists(Options.Asap1bCcp))
                {
                    var doc = new XmlDocument();
                    doc.Load(Options.Asap1bCcp);
                    // Matches a BYTE_ORDER element anywhere in the document whose whole text is
                    // exactly MSB_LAST; "MSB_FIRST", no element, or text padded with spaces all
                    // leave little-endian.
                    var nodes = doc.SelectNodes("//BYTE_ORDER[. = 'MSB_LAST']");
                    if (nodes.Count > 0)
                    {
                        endianness = LorlaVex.ASAP2.DataModel.ByteOrder.MSB_LAST;
                    }
                }

                var transform = new MotoTuneDLLTransform();
                // The last argument is true only when -u VirtualCalSpace was given.
                a2l = transform.Transform(
                    source, messageWriter, endianness, (Options.AddressUpdate == AddressUpdateType.VirtualCalSpace));
            }
            catch (Exception e)
            {
                if (messageWriter != null)
                {
                    messageWriter.Add(new Message(
                                          MessageCategory.Error,
                                          "Failed to convert MotoTuneDLL to ASAP2: " + e.Message));
                }
                // Also reached when the ASAP1B_CCP file exists but is not well-formed XML, since
                // doc.Load throws inside this try.
                throw new InvalidOperationException("Failed to convert MotoTuneDLL to ASAP2", e);
            }

            return a2l;
        }

        /// <summary>
        /// Loads the -m XML into the model type; on failure it logs the whole exception chain as
        /// one Error and rethrows a wrapping InvalidOperationException.
        /// </summary>
        private static LorlaVex.TDB.DataModel.MotoTuneDll LoadMotoTuneDll(string path, IMessageCollector messageWriter)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            if (messageWriter != null)
            {
                messageWriter.Add(new Message(MessageCategory.Detail, "Loading MotoTuneDll xml format: " + path));
            }
            LorlaVex.TDB.DataModel.MotoTuneDll motoTuneDll = null;
            try
            {
                motoTuneDll = LorlaVex.TDB.DataModel.MotoTuneDll.Load(path);
            }
            catch (Exception e)
            {
                if (null != messageWriter)
                {
                    var exceptionMsg = "Failed to load MotoTuneDLL xml format: " + e.Message;
                    // Appends each nested cause, giving for example "Failed to load MotoTuneDLL
                    // xml format: outer :: inner1 :: inner2", so the log keeps detail that the
                    // console message omits.
                    for (var inner = e.InnerException; null != inner; inner = inner.InnerException)
                    {
                        exceptionMsg += " :: " + inner.Message;
                    }
                    messageWriter.Add(new Message(
                                          MessageCategory.Error,
                                          exceptionMsg));
                }
                throw new InvalidOperationException("Failed to load MotoTuneDLL", e);
            }
            return motoTuneDll;
        }

        private static void ShowUsage()
        {
            Console.Write(Options.Help);
        }

        /// <summary>
        /// Checks its arguments, logs the save, clears a missing ASAP1B_CCP path with a Warning,
        /// then runs A2lWriter; a failure is logged as an Error and rethrown wrapped.
        /// </summary>
        private static void Write(A2l a2l, string xslTransformPath, string outputPath, IMessageCollector messageWriter)
        {
            if (null == a2l)
            {
                throw new ArgumentNullException("a2l");
            }
            if (string.IsNullOrEmpty(xslTransformPath))
            {
                throw new ArgumentNullException("xslTransformPath");
            }
            if (string.IsNullOrEmpty(outputPath))
            {
                throw new ArgumentNullException("outputPath");
            }
            if (messageWriter != null)
            {
                messageWriter.Add(new Message(MessageCategory.Detail, "Saving ASAP2 file: " + outputPath));
            }
            if (!string.IsNullOrEmpty(Options.Asap1bCcp))
            {
                if (!File.Exists(Options.Asap1bCcp))
                {
                    if (messageWriter != null)
                    {
                        messageWriter.Add(new Message(MessageCategory.Warning, "ASAP1B_CCP file does not exist: " + Options.Asap1bCcp));
                    }
                    // Clearing the static option means the stylesheet receives an empty asap1b_ccp
                    // parameter instead of a path to a file that does not exist.
                    Options.Asap1bCcp = string.Empty;
                }
            }
            try
            {
                var writer = new A2lWriter(outputPath);
                writer.Write(a2l, xslTransformPath, Options.Asap1bCcp, messageWriter);
            }
            catch (Exception e)
            {
                if (messageWriter != null)
                {
                    messageWriter.Add(new Message(MessageCategory.Error, "Failed to save ASAP2 file: " + e.Message));
                }
                throw new InvalidOperationException("Failed to save ASAP2 file", e);
            }
        }

        #endregion

        #endregion
    }
}
