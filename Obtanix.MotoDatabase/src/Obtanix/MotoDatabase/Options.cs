/*
 * Holds settings for the whole program as static fields with default values, and builds the usage
 * text. Help reads the version of the executing assembly's file and formats it, with that file's
 * name, into the text; its {1} slot always receives an empty string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Obtanix.MotoDatabase
{
    internal static class Options
    {
		/// <summary>
		/// Starts as an empty list rather than null, so callers can add to it without a check.
		/// </summary>
		public static List<string> IncludeFiles = new List<string>();

        public static string LogfilePath;
        public static string MotoTuneXmlPath;
		public static string UpdatedMotoTuneXmlPath;
        public static string OutputPath;
        /// <summary>
        /// All three flags start false until something sets them.
        /// </summary>
        public static bool NoDatabase_C = false;
        public static bool NoTableDB_C = false;
        public static bool XcpTableDB_C = false;
        /// <summary>
        /// Default output file names.
        /// </summary>
        public static string TableDB_C_Name = "TableDB.c";
        public static string XcpTableDB_C_Name = "MotoCoder_Services_XCPSlaveTableDB.c";
		public static string Database_C_Name = "Database.c";

        public static string Help
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Location is the path of the loaded assembly file, and that file's version fills
                // the Version line.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
                string fileName = Path.GetFileName(info.FileName);

                return string.Format(@"{0} {1}- MotoTools Embedded Parameter Database Generator
    Version: {2}

usage:
{0} -m <xmlfile> -o <outputdirectory> -includeFiles [file,file][-l <xmlfile>] 
    [-u <xmlfile>] [-xcptdb] [-nodll] [-notdb]

where:
-m <xmlfile>    The path to the MotoTune.xml vardec description
-u <xmlfile>    The path to where the MotoTune.xml file is updated and saved
-o <outputdirectory>  The path where output files will go     
-l <xmlfile>    The name of a log file produced as a result of the DLL source
                file generation.  Defaults to -m <xmlfile>.log
-xcptdb         Only generate the embedded tables for XCP use
-nodll          Don't generate the Database.c file used to build DLL
-notdb          Don't generate the TableDB.c file used to build embedded code
-help           Displays this help message
", fileName, string.Empty, info.FileVersion);
            }
        }
    }
}
