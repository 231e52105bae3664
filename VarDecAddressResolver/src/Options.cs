/*
 * Holds the tool's settings as static fields: the input, ELF XML and output paths, and a list of
 * InitializedRam online/offline section pairs. A Help property builds the usage text each time it
 * is read, filling in the executable's file name, Version.Text and the file version.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace LorlaVex
{

    /// <summary>
    /// Application Options used and set by command line option
    /// </summary>
    internal static class Options
    {
		public static string SourcePath = null;
        public static string ElfPath = null;
        public static string OutputPath = null;

        /// <summary>
        /// The help text
        /// </summary>
        public static string Help
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The version is read from the assembly file on disk, so it shows the file version
                // rather than the assembly version.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
                string file = Path.GetFileName(info.FileName);
                return string.Format(
                    @"{0} {1}- Computes & attaches the address information 
           for the requested VarDecs.xml
    Version: {2}

usage:
{0} -i <input> -e <elf_xml> [-o <output>] [-InitialisedRAM OnlineSection,OfflineSection]

where:
-i <input>      Specifies the VarDecs.xml file where the addresses are needed
-e <elf_xml>    Specifies the location of the ELF XML file
-o <output>     Output file containing the original VarDecs.xml file and 
                the computed addresses
-InitialisedRAM The aliasing from online addresses to offline address.
                  You can use this switch multiple times.

", file, Version.Text, info.FileVersion);
            }
        }

        /// <summary>
        /// A list, so the InitializedRAM switch, which the help text says may be repeated, can hold
        /// several section pairs.
        /// </summary>
        public static List<InitializedRam> InitializedRamSections = new List<InitializedRam>();
    }
}
