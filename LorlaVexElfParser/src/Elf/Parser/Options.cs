/*
 * Holds the program's settings as static fields: the switch handlers in Program fill them while
 * the command line is parsed, and Main reads them afterwards to drive ElfReader and choose where
 * the XML is saved. Help builds the usage text from the running assembly's file version
 * information.
 */
namespace LorlaVex.Elf.Parser {
    using System;
    using System.Diagnostics;

    /// <summary>A utility class containing all settings for the application.</summary>
    internal static class Options {
        /// <summary>The full path to the ELF file being parsed.</summary>
        public static string SourcePath;

        /// <summary>The full path to the XML file to generate.</summary>
        public static string OutputPath;

        /// <summary>
        /// Set to true only by the -incl_sect_bin switch; Main copies it onto the ElfReader before
        /// parsing.
        /// </summary>
        public static bool IncludeSectionBinary = false;

        /// <summary>
        /// Passed to ElfReader.Parse. It stays true unless -compilation_unit_variables is given
        /// include_all; include_defined_only sets it back to true.
        /// </summary>
        public static bool CUVariablesIncludeDefined = true;

        /// <summary>
        /// Builds a help method containing all command line options available to this application.
        /// </summary>
        public static string Help {
            get {
                // Get application information.
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Version details are read from the assembly file on disk, and GetFileName strips
                // the directory so that only the executable's name appears.
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(assembly.Location);
                string fileName = System.IO.Path.GetFileName(version.FileName);

                string copyright = string.Empty;

                return String.Format("{0} {1}- LorlaVex ELF Parser\r\n" +
                                     "    Version: {2}\r\n" +
                                     "\r\n" +
                                     "usage:\r\n" +
                                     "{0} -i <elffile> [-o <xmlfile>] [-incl_sect_bin] [-help]\r\n" +
                                     "                 [-compilation_unit_variables]\r\n" +
                                     "\r\n" +
                                     "where:\r\n" +
                                     "-i <elffile>   The path to the ELF file to be parsed\r\n" +
                                     "-o <xmlfile>   The path to the XML file to be generated (defaults to\r\n" +
                                     "                 <elffile>.xml)\r\n" +
                                     "-help          Displays this help message\r\n" +
                                     "-incl_sect_bin Flag to enable output of binary data in <xmlfile> (defaults\r\n" +
                                     "                to not including binary data)\r\n" +
                                     "-compilation_unit_variables Can either be include_defined_only or include_all" +
                                     "             \r\n",
                                     fileName,
                                     copyright,
                                     version.FileVersion);
            }
        }
    }
}
