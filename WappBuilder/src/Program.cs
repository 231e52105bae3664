using System;
using System.Linq;

using System.Collections.Generic;
using System.IO;
using System.Xml;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ApplicationFileBuilder;
using LorlaVex.InteropWrappers.CSAEWin;

namespace Obtanix
{
  internal class Program
  {
    /// <summary>
    /// Page size handed to the image insert call when the compressed softboot is converted.
    /// </summary>
    const byte OUTPUT_PAGE_SIZE = 64;

    #region Entry point

    /// <summary>
    /// Application entry point.  Expects a command line like
    /// 
    /// (appname).exe -sb softboot.sr(z) -app application.sr(z) -sid path/to/file.sid [-id parameter] [-o output.wapp]
    ///
    /// </summary>
    /// <param name="args"></param>
    static void Main(string[] args)
    {
      // Environment.CommandLine still contains the program path, which Parse strips off first.
      CommandLineParser cmdLine = new CommandLineParser(Environment.CommandLine);
      cmdLine.CaseInsensitive = true;
      cmdLine.AddSwitch("o", delegate(string @switch, string value) { Options.OutputPath = value; });
      cmdLine.AddSwitch("sb", delegate(string @switch, string value) { Options.SoftBootPath = value; });
      cmdLine.AddSwitch("id", delegate(string @switch, string value) { Options.ParameterForHardwareId = value; });
      cmdLine.AddSwitch("sid", delegate(string @switch, string value) { Options.SidFilePath = value; });
      cmdLine.AddSwitch("app", new ListSwitchHandler(ApplicationPathsSwitch));
      cmdLine.Parse();

      // The whole switch text is compared, so "-help" with trailing parameters does not show help.
      if (cmdLine.UnrecognizedSwitches.Contains("-?") || cmdLine.UnrecognizedSwitches.Contains("-help"))
      {
        ShowUsage();
        return;
      }

      // Do not proceed without app path
      if (Options.ApplicationPaths.Count == 0)
      {
        ShowUsage();
        Console.Error.WriteLine("\nERROR: An \"app\" command line switch must be provided \n");
        Environment.ExitCode = 1;
        return;
      }

      foreach (string path in Options.ApplicationPaths)
      {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
          ShowUsage();
          Console.Error.WriteLine("\nERROR: {0} does not exist.", path);
          Environment.ExitCode = 1;
          return;
        }
      }

      // Do not proceed without softboot path
      if (string.IsNullOrEmpty(Options.SoftBootPath))
      {
        ShowUsage();
        Console.Error.WriteLine("\nERROR: An \"sb\" command line switch must be provided \n");
        Environment.ExitCode = 1;
        return;
      }

      // check for existence
      if (!File.Exists(Options.SoftBootPath))
      {
        Console.Error.WriteLine("\nERROR: {0} does not exist", Options.SoftBootPath);
        Environment.ExitCode = 1;
        return;
      }

      // Verify that the SID file could be found...required
      if (string.IsNullOrEmpty(Options.SidFilePath))
      {
        ShowUsage();
        Console.Error.WriteLine("\nERROR: An \"sid\" command line switch must be provided \n");
        Environment.ExitCode = 1;
        return;
      }

      // check for existence
      if (!File.Exists(Options.SidFilePath))
      {
        Console.Error.WriteLine("\nERROR: {0} does not exist", Options.SidFilePath);
        Environment.ExitCode = 1;
        return;
      }

      // Use the first app file provided as the output path, if an 
      // output file was not explicitly provided by the user
      if (string.IsNullOrEmpty(Options.OutputPath))
        Options.OutputPath = Path.ChangeExtension(Options.ApplicationPaths[0], ".wapp");

      // remove the security sections from the sid before loading it.
      XmlDocument sidFile = new XmlDocument();
      // With no resolver, external entities and DTDs in the SID file are not fetched while
      // loading.
      sidFile.XmlResolver = null;
      SidDocument sid = null;
      try
      {
        sidFile.Load(Options.SidFilePath);
        // Security sections are removed before SidDocument reads the document; any failure here
        // leaves sid null and falls back to the unmodified file.
        XmlNodeList nl = sidFile.SelectNodes("//SecurityProtocols|//SecurityProtocol-Seed-Key");
        
        foreach (XmlNode node in nl)
        {
          node.ParentNode.RemoveChild(node);
        }

        MemoryStream ms = new MemoryStream();
        // The stream holds the edited XML, and its position after Save is passed on to SidDocument
        // unchanged.
        sidFile.Save(ms);
        sid = new SidDocument(ms);
      }
      catch
      {
      }

      // Fall back to the unmodified file, print nice messages on failure
      if (sid == null)
      {
        try 
        { 
          sid = new SidDocument(Options.SidFilePath); 
        }
        catch
        {
          Console.Error.WriteLine("\nERROR: Could not open input SID file:\n" + Options.SidFilePath + "\n");
          Environment.ExitCode = 1;
          return;
        }
      }

      // Find the parameter we need to lookup, which transforms the 
      // stream of bytes into a 1-byte parameter
      ParameterName id = new ParameterName(Options.ParameterForHardwareId);
      ParameterDescriptor paramDesc;

      // Verify the sid file contains this parameter and populate the lookup address...
      if (!sid.ArrayDescriptors.Contains(id))
      {
        Console.Error.WriteLine("\nERROR: Could not find {0} in SID file", Options.ParameterForHardwareId);
        Environment.ExitCode = 1;
        return;
      }

      // Verify the sid file has address info
      paramDesc = sid.ArrayDescriptors[id] as ParameterDescriptor;
      if (paramDesc.CommunicationProperties == null ||
        !paramDesc.CommunicationProperties.XcpAddress.HasValue ||
        paramDesc.DataTypeDescriptor == null )
      {
        Console.Error.WriteLine("\nERROR: SID file does not contain an address for {0}.", Options.ParameterForHardwareId);
        Environment.ExitCode = 1;
        return;
      }

      // Parse out the memory regions of the first application file.
      uint appCount;
      // The compatibility array is read at this address from whichever region of the first
      // application contains it.
      uint compatibilityAddr = paramDesc.CommunicationProperties.XcpAddress.Value;

      // Only the first application's extension picks the parser scheme; the other files are not
      // scanned for compatibility data.
      string srecFormat = Path.GetExtension(Options.ApplicationPaths[0]).ToLower() == ".srz" ? "srz://" : "sr://";
      SortedDictionary<uint, MemoryRegion> appMemoryRegions =
        CSAEWinMemoryRegion.CSAEWinParseMemoryRegions(srecFormat, Options.ApplicationPaths[0], 100u, out appCount);

      if (appMemoryRegions == null)
      {
        Environment.ExitCode = 1;
        return;
      }

      // Find compatibility string
      // This logic finds the memory region containing the compatibility array and then pulls the compatibility string starting
      // at the specified logical address at the top of the memory region. This way, single APMs can also be mapped as they load at the start of the
      // hex files.
      List<string> compatibilityStrings = new List<string>();
      // Entries are byte pairs; for example a ByteCount of 8 gives up to 4 pairs, each read at an
      // offset from the region start.
      foreach (MemoryRegion region in appMemoryRegions.Values)
      {
        if ((region.StartAddress <= compatibilityAddr) && (compatibilityAddr < (region.StartAddress + region.MemoryDataLength)))
        {
          for (uint i = 0; i < paramDesc.DataTypeDescriptor.ByteCount; i += 2)
          {
            byte first = region.MemoryData[compatibilityAddr - region.StartAddress + i];
            byte second = region.MemoryData[compatibilityAddr - region.StartAddress + i + 1];

            // check for uninitialized memory...this should not happen in the compatibility array section of the 
            // application file
            if (i == 0 && (first == 0x00 || first == 0xFF))
            {
              Console.Error.WriteLine("\nERROR: srecord file does not contain a valid compatibility array at address 0x{0:X8}.", compatibilityAddr);
              Environment.ExitCode = 1;
              return;
            }

            // an empty entry ends the compatibility array
            if (first == 0x00 || first == 0xFF)
              break;

            // generate the full compatibility array
            if (second == 0xFF)
            {
              for (uint j = 0; j < 0xFF; j++)
              {
                compatibilityStrings.Add(string.Format("0x{0:X2},0x{1:X2}", first, j));
              }
            }
            else
            {
              compatibilityStrings.Add(string.Format("0x{0:X2},0x{1:X2}", first, second));
            }
          }
        }
      }

      List<string> tempFilesToRemove = new List<string>();

      // compressed srecord to srecord...
      if (Path.GetExtension(Options.SoftBootPath).ToLower() == ".srz")
      {
        // appCount is reused here, and its value from the application parse is overwritten.
        SortedDictionary<uint, MemoryRegion> softBootRegions = CSAEWinMemoryRegion.CSAEWinParseMemoryRegions
          ("srz://",
           Options.SoftBootPath,
           5u * 1024u,
           out appCount);

        if (softBootRegions == null)
        {
          Environment.ExitCode = 1;
          return;
        }

        // The conversion below writes all regions into a single temp file, but only a single
        // region is accepted.
        if (softBootRegions.Count != 1)
        {
          Console.Error.WriteLine("\nERROR: WAPP file generation can only accept softboot consists of a single logical memory region.");
          Environment.ExitCode = 1;
          return;
        }

        // The converted softboot is written as a plain S-record temp file, which then replaces the
        // softboot path.
        string tempFile = Path.GetTempFileName();
        IntPtr context = CSAEWinInteropWrapper.CSAENew(
          "sr://" + tempFile);

        foreach (MemoryRegion region in softBootRegions.Values)
        {
          CSAEWinInteropWrapper.CSAEInsertFlatBinaryImage(context, region.StartAddress , OUTPUT_PAGE_SIZE, region.MemoryData, region.MemoryDataLength);
        }

        // Have to use SREC as our intermediate container.
        CSAEWinInteropWrapper.CSAEWrite(context, "sr://" + tempFile);

        CSAEWinInteropWrapper.CSAEClose(context);

        // delete the temp file at the end of generation
        tempFilesToRemove.Add(tempFile);

        // use it...
        Options.SoftBootPath = tempFile;
      }

      // compressed srecord to srecord...
      for (int i = 0; i < Options.ApplicationPaths.Count; i++)
      {
        if (Path.GetExtension(Options.ApplicationPaths[i]).ToLower() == ".srz")
        {
          IntPtr context = CSAEWinInteropWrapper.CSAEOpen(
            "srz://" + Options.ApplicationPaths[i]);

          // When opening fails, the compressed path stays in the list and is passed on unchanged.
          if (context != IntPtr.Zero)
          {
            string tempFile = Path.GetTempFileName();
            CSAEWinInteropWrapper.CSAEWrite(context, "sr://" + tempFile);
            CSAEWinInteropWrapper.CSAEClose(context);

            // delete the temp file at the end of generation
            tempFilesToRemove.Add(tempFile);
            // The path is replaced only after the temp file has been added to the delete list, so
            // it is always cleaned up.
            Options.ApplicationPaths[i] = tempFile;
          }
        }
      }

      try
      {
        // build it
        ApplicationFileBuilder.BuildTasks.BuildApplicationFile
         (Options.OutputPath,
          Options.SoftBootPath,
          Options.ApplicationPaths,
          compatibilityStrings,
          Options.SidFilePath);

      }
      catch (Exception ex)
      {
        Console.Error.WriteLine("\nERROR: WAPP generation failed with message:");
        Console.Error.WriteLine(ex.Message);
        Environment.ExitCode = 1;
        return;
      }
      finally
      {
        // Runs on both success and failure of the build; temp files are removed only once the
        // build has finished with them.
        foreach (string path in tempFilesToRemove)
          TryDelete(path);
      }

    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Handles the parsing of a command line switch that expects
    /// a comma delimted list of application file paths
    /// </summary>
    /// <param name="switch">the switch</param>
    /// <param name="value">the parsed parameters</param>
    private static void ApplicationPathsSwitch(string @switch, string[] value)
    {
      // An app switch with no paths adds nothing, and Main later stops because the list is empty.
      if (value != null && value.Length > 0)
        Options.ApplicationPaths.AddRange(value);
      else
        Console.Error.WriteLine("\nIncorrectly specified {0} switch\n", @switch);
    }


    /// <summary>
    /// Static local function to parse a string into a 32-bit 
    /// integer.  This function expects a formatted constant value
    /// such as returned by .DataValueString
    /// </summary>
    /// <param name="src">the parameter range string</param>
    /// <returns>the minimum and maximum values</returns>
    private static uint ParseInteger(string src)
    {
      uint retVal = 0;

      if( src != null && src.Length > 0)
      {
        // Strings with an "0x" prefix in any case are read as hex, others as decimal; for example
        // "0x1F" gives 31. Null or empty input gives 0.
        if (src.ToLower().StartsWith("0x"))
          retVal = System.Convert.ToUInt32(src, 16);
        else
          retVal = System.Convert.ToUInt32(src);
      }


      return retVal;
    }

    /// <summary>
    /// Deletes the file with the path provided, returns true
    /// if no exceptions were thrown
    /// </summary>
    /// <param name="filePath">the system path to the file to delete</param>
    /// <returns>true if delete is successful, otherwise false</returns>
    private static bool TryDelete(string filePath)
    {
      try
      {
        // Any deletion error is swallowed and reported only through the return value, so cleanup
        // never hides the build result.
        File.Delete(filePath);
        return true;
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Shows usage of this utility.
    /// </summary>
    private static void ShowUsage()
    {
      Console.Write(Options.Help);
    }

    #endregion
  }
}
