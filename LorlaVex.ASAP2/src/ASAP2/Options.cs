/*
 * Process-wide settings that the command-line switch handlers in Program fill in and that the
 * generation steps read back, together with the usage text. Every field is static and mutable, so
 * a switch given twice keeps its last value, and Program.Write may still clear Asap1bCcp after
 * parsing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace LorlaVex.ASAP2
{
    internal static class Options
    {
        public static string LogfilePath;
        public static string MotoTuneDllPath;
        public static string OutputPath;

        /// <summary>
        /// Built from the running assembly's file name and file version; the second placeholder is
        /// always given an empty string, so "{0} {1}-" prints as the program name, a space and the
        /// dash.
        /// </summary>
        public static string Help
        {
            get
            {
                var assm = Assembly.GetExecutingAssembly();
                var fvi = FileVersionInfo.GetVersionInfo(assm.Location);
                var appName = Path.GetFileName(fvi.FileName);
                return string.Format(
                    "{0} {1}- ASAM MCD 2MC / ASAP2 Interface Specification Generator" +
                    "\r\n    Version: {2}" +
                    "\r\n\r\nusage:" +
                    "\r\n{0} -m <xmlfile> -o <asap2file> [-u <update>] [-t <xsltfile>] " +
                    "\r\n    [-l <xmlfile>] [-asap1b <xmlfile>] [-help]" +
                    "\r\n\r\nwhere:" +
                    "\r\n-m <xmlfile>    The path to the MotoTuneDLL.xml vardec description" +
                    "\r\n-o <asap2file>  The name of the output ASAP2 file     " +
                    "\r\n-u <update>     Describes the address update method and can be either None or " +
                    "\r\n                VirtualCalSpace" +
                    "\r\n-t <xsltfile>   The name of the ASAP2 transform file. Defaults to the location" +
                    "\r\n                where this executable is installed." +
                    "\r\n-l <xmlfile>    The name of a log file produced as a result of the ASAP2 file" +
                    "\r\n                generation.  Defaults to <asap2file>.log" +
                    "\r\n-asap1b <file>  The path to an optional xml file describing the contents of the" +
                    "\r\n                IF_DATA ASAP1B_CCP section of the ASAP2 file." +
                    "\r\n-help           Displays this help message\r\n",
                    appName,
                    string.Empty,
                    fvi.FileVersion);
            }
        }

        /// <summary>
        /// Empty means no ASAP1B_CCP file; the value is handed to the stylesheet as it stands.
        /// </summary>
        public static string Asap1bCcp = string.Empty;
        /// <summary>
        /// Stays None unless -u parses to another member.
        /// </summary>
        public static AddressUpdateType AddressUpdate = AddressUpdateType.None;
        /// <summary>
        /// Default template is the executable's path with its extension swapped, so a tool at
        /// bin/gen.exe looks for bin/gen.xslt; -t replaces it.
        /// </summary>
        public static string XslTransformPath
            = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".xslt");
    }
}
