using System;
using System.Collections.Generic;

namespace Obtanix
{
  /// <summary>
  /// Contains the utility command line options.
  /// </summary>
  internal static class Options
  {

    /// <summary>
    /// Provides the soft boot file path
    /// </summary>
    public static string SoftBootPath;


    /// <summary>
    /// Provides the SID file path.
    /// </summary>
    public static string SidFilePath;


    /// <summary>
    /// Provides the list of applications
    /// </summary>
    public static List<string> ApplicationPaths = new List<string>();


    /// <summary>
    /// Provides the output path to create
    /// </summary>
    public static string OutputPath;

    /// <summary>
    /// Provides the hardware id parameter for lookup in the 
    /// SID
    /// </summary>
    public static string ParameterForHardwareId = "System.Module.ApplicationCompatibilityArr";

    /// <summary>
    /// Provide a property that returns the different command line switches.
    /// </summary>
    public static string Help
    {
      get
      {
        System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
        System.Diagnostics.FileVersionInfo fileVer = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
        string objName = System.IO.Path.GetFileName(fileVer.FileName);

        // The second placeholder is always filled with an empty string.
        return string.Format(
          @"{0} {1}- Builds the WAPP File 
    Version: {2}

usage:
{0} -sb <softboot_sr(z)> -app <app_sr(z)>[, <more_application_sr(z)>] 
        -id <name_hw_id> -sid <sidfilepath> [-o <wappfilepath>]

where:
-sb <softboot_sr> The path to the softboot image file in Motorola srecord format
-app <app_sr>     The path to the application image file in srecord format. A
                  comma delimited list of files is acceptable.
-id <name_hw_id>  Provides the parameter name which can be used to lookup the 
                  ApplicationCompatibilityArray (defaults to:
                  ""System.Module.ApplicationCompatibilityArr"")
-sid <sidfilepath> The path to a SID file providing controller parameter info 
-o <wappfilepath> The file to create (defaults to -app with extension .wapp)
-help             Displays this help message
",
          objName,
          string.Empty,
          fileVer.FileVersion
          );
      }
    }
  }
}
