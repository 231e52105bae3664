/*
 * Holds settings in static fields that any code can read or set, and builds a usage text whose
 * executable name and version come from the running assembly's file version info.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace SidXmlCompressor
{
    static class Options
    {
        public static string SidPath;
        public static string OutputPath;
        public static bool Decompress = false;

        public static string Help
        {
            get
            {
                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                // FileName holds a full path, so only its last part goes into the usage text.
                string executableName = System.IO.Path.GetFileName(versionInfo.FileName);

                // The placeholders take the executable name, an empty string and the file version,
                // in that order.
                return string.Format(
@"{0} {1}- Encrypts SID XML
    Version: {2}

usage:
{0} -sid <sid_file> -o <out_sid> [-decompress]

where:
-sid <sid>        The path to the sid file to update
-o <out_sid>      The path to write the output file
-decompress       When provided, a decompression is attempted
-help             Displays this help message

",
                    executableName, string.Empty, versionInfo.FileVersion);
            }
        }
    }
}
