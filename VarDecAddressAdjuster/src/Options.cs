/*
 * Holds the process-wide settings that the command-line handlers in Program fill in and Main then
 * reads, plus the usage text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Obtanix
{
  internal static class Options
  {
    public static string MotoTuneDllPath = null;
    /// <summary>
    /// Filled in command-line order by the -padj and -nadj handlers; Main applies the first range
    /// that contains an address, so earlier ranges win where ranges overlap.
    /// </summary>
    public static List<AddressOffset> AddressOffsets = new List<AddressOffset>();
    public static bool VerboseMessages = false;

    public static string Help
    {
      get
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        // The help text takes the executable's file name and file version from the running
        // assembly's version resource; the second placeholder is filled with an empty string.
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
        return string.Format("{0} {1}- VarDec XML Address Adjuster\r\n    Assigns an offline address as a fixed offset from the online address\r\n    Version: {2}\r\n\r\nusage:\r\n{0} -m <xmlfile> -padj <start_of_range>,<length_of_range>,<offset>  [-v]\r\n                 [-padj <start_of_range>,<length_of_range>,<offset>]\r\n                 [-nadj <start_of_range>,<length_of_range>,<offset>]\r\n\r\nwhere:\r\n-m <xmlfile>      The path to the MotoTuneDLL.xml vardec description\r\n-padj             Define a range of addresses to make a positive adjustment\r\n-nadj             Define a range of addresses to make a negative adjustment\r\n<start_of_range>  Starting address of range\r\n<length_of_range> Size (in bytes) of the address range\r\n<offset>          Value either added or subtracted from initial address\r\n-v                Output verbose messages during adjustment\r\n-help             Displays this help message\r\n", Path.GetFileName(versionInfo.FileName), string.Empty, versionInfo.FileVersion);
      }
    }
  }
}
