/*
 * Static fields hold the input and output paths that Main fills from the -wapp, -sb and -app
 * switches, and Help builds the usage text shown for help or for a missing or nonexistent wapp
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Obtanix
{
    internal static class Options
    {
        /// <summary>
        /// Null until a switch sets it; Main then fills an empty value with the wapp path plus
        /// "_app.sr".
        /// </summary>
        public static string ApplicationPath;
        public static string WappPath;
        public static string SoftBootPath;
 
        /// <summary>
        /// The usage text is built from the running executable's file name and file version.
        /// </summary>
        public static string Help
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

                // FileVersionInfo.FileName is a full path, so only its last part is kept for the
                // usage text.
                string filename = Path.GetFileName(versionInfo.FileName);
                // Slot {1} is given an empty string, so the first line reads "name - Extracts
                // ...".
                string message = string.Format(
@"{0} {1}- Extracts the WAPP file memory content 
    Version: {2}

usage:
{0} -wapp <wapp_file> [-sb <softboot_sr>] [-app <app_sr>] 

where:
-wapp <wapp_file> The path to the wapp file used as the source
-sb <softboot_sr> The path to write the softboot image file in Motorola srecord format
-app <app_sr>     The path to write the application image file in srecord format
-help             Displays this help message

When -sb and -app is not provided, they will be defaulted to same path and same 
    name of the application with ""_app"" and ""_sb"" inserted.  
"
                , filename, string.Empty,versionInfo.FileVersion);

                return message;
            }
        }
    }
}
