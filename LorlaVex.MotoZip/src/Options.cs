/*
 * Holds the program's settings as static fields that the switch handlers set while the command
 * line is parsed and the main routine reads afterward, and builds the usage text from the running
 * assembly's file version information.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace LorlaVex.MotoZip
{
	static class Options
	{
		public static string Source = null;
		public static string Destination = null;
		public static string ImageFilename = null;
		public static bool Recurse = false;
		/// <summary>
		/// Compression is the default mode, so the program compresses unless a switch sets this to
		/// false.
		/// </summary>
		public static bool Compress = true;
		public static bool UsePassword = false;
		public static string Password = null;
		/// <summary>
		/// Default compression factor, the same 15 that the help text states.
		/// </summary>
		public static int CompressionFactor = 15;
		public static string ZipComment = null;
		public static bool UseZipComment = false;

		public static string Help
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				// Reads the version resource of the assembly's file on disk.
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
				string program = Path.GetFileName(versionInfo.FileName);

				// The program file name fills {0} in the title and in the usage line, {1} is left
				// empty, and {2} takes the file version.
				string help = string.Format(@"{0} {1}- Compression/Decompression with Encryption Utility
    Version: {2}

usage:
" + "{0}" + @" [-u] [-r] [-s <filespec>] [-d <directory>] [-p <password>] [-help] -i <image_file> [-v [<text>]]

where:
-u              Decompress the image file
-r              Recurse into directories
-s <filespec>   The filename or directory which is to be compressed
" + "-d <directory>  The directory where files are decompressed (-u option)" + @"
" + "-p <password>   The password to use for strong encryption / decryption" + @"
-i <image_file> The filename of the compressed image (always required)
" + "-v <text>       Used to record or display (-u option) a version number" + @"
" + "-c <integer>    Used to set the compression factor, default is 15" + @"
-help           Displays this help message
",
program, string.Empty, versionInfo.FileVersion);

				return help;
			}
		}
	}
}
