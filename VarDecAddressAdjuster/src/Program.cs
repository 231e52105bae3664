/*
 * Rewrites the offline addresses in a MotoTuneDLL XML variable description file in place. Main
 * registers switch handlers and parses the process command line. It then checks that at least one
 * address range and an existing file were given, and loads the file. Each VarDec's offline address
 * is set from its online address and the first matching range, and the result is saved over the
 * same path. Options carries the state between the handlers and Main.
 */
using LorlaVex.TDB.DataModel;
using System;
using System.IO;

namespace Obtanix
{
  internal class Program
  {
    private static void Main(string[] args)
    {
      // Environment.CommandLine still contains the executable path, which Parse strips before
      // reading switches.
      CommandLineParser commandLineParser = new CommandLineParser(Environment.CommandLine);
      commandLineParser.CaseInsensitive = true;
      commandLineParser.AddSwitch("m", (SimpleSwitchHandler) ((@switch, value) => Options.MotoTuneDllPath = value));
      commandLineParser.AddSwitch("v", (SimpleSwitchHandler) ((@switch, value) => Options.VerboseMessages = true));
      commandLineParser.AddSwitch("padj", new ListSwitchHandler(Program.AddressAdjustSwitch));
      commandLineParser.AddSwitch("nadj", new ListSwitchHandler(Program.AddressAdjustSwitch));
      commandLineParser.Parse();
      // With no ranges the usage is shown but the exit code stays 0; the other failures below set
      // it to 1.
      if (Options.AddressOffsets.Count == 0)
      {
        Program.ShowUsage();
        Console.Error.WriteLine("\nNothing to do.\n");
      }
      else if (string.IsNullOrEmpty(Options.MotoTuneDllPath))
      {
        Program.ShowUsage();
        Console.Error.WriteLine("\nPlease provide a valid MotoTuneDLL path.\n");
        Environment.ExitCode = 1;
      }
      else if (!File.Exists(Options.MotoTuneDllPath))
      {
        Console.Error.WriteLine("{0} does not exist", Options.MotoTuneDllPath);
        Environment.ExitCode = 1;
      }
      else
      {
        MotoTuneDll motoTuneDll = null;
        try
        {
          motoTuneDll = MotoTuneDll.Load(Options.MotoTuneDllPath);
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("\nFailed to load MotoTuneDLL xml format: " + ex.Message);
          Environment.ExitCode = 1;
          return;
        }
        if (motoTuneDll.VarDecs == null || motoTuneDll.VarDecs.Length == 0)
        {
          Console.Error.WriteLine("\nSupplied MotoTuneDLL xml file has no VarDecs.\n");
          Environment.ExitCode = 1;
        }
        else
        {
          uint adjustedCount = 0;
          foreach (VarDec varDec in motoTuneDll.VarDecs)
          {
            foreach (AddressOffset addressOffset in Options.AddressOffsets)
            {
              // Ranges are inclusive at both ends. Example: online address 0x1050 in a range
              // starting at 0x1000 with offset 0x20 gets offline address 0x1070; VarDecs outside
              // every range keep their offline address.
              if (varDec.OnlineAddress >= addressOffset.Start && varDec.OnlineAddress <= addressOffset.End)
              {
                varDec.OfflineAddress = (uint) ((long) varDec.OnlineAddress + (long) addressOffset.Offset);
                ++adjustedCount;
                break;
              }
            }
          }
          if (Options.VerboseMessages)
            Console.WriteLine("\nAdjusted {0} VarDecs\n", adjustedCount);
          try
          {
            motoTuneDll.Save(Options.MotoTuneDllPath);
          }
          catch (Exception ex)
          {
            Console.Error.WriteLine("\nFailed to save MotoTuneDLL xml file.\n{0}", ex.Message);
            Environment.ExitCode = 1;
          }
        }
      }
    }

    private static void AddressAdjustSwitch(string @switch, string[] value)
    {
      // Anything other than exactly three list values is reported and skipped, and the exit code
      // is left unchanged.
      if (value != null && value.Length == 3)
      {
        AddressOffset addressOffset = new AddressOffset();
        addressOffset.Start = Program.ParseInteger(value[0]);
        // Example: -padj 0x1000,0x100,0x20 gives Start 0x1000 and End 0x10FF, because the length
        // counts the start byte.
        addressOffset.End = addressOffset.Start + Program.ParseInteger(value[1]) - 1U;
        addressOffset.Offset = (int) Program.ParseInteger(value[2]);
        // Only -nadj differs here, turning the offset negative.
        if (string.Equals(@switch, "nadj", StringComparison.OrdinalIgnoreCase))
          addressOffset.Offset *= -1;
        Options.AddressOffsets.Add(addressOffset);
      }
      else
        Console.Error.WriteLine("\nIncorrectly specified {0} switch\n", @switch);
    }

    /// <summary>
    /// Values with a 0x or 0X prefix are read as hexadecimal and others as decimal; null or empty
    /// gives 0, and text that Convert cannot read throws, with nothing on the way back to Main
    /// catching it.
    /// </summary>
    private static uint ParseInteger(string src)
    {
      uint value = 0;
      if (src != null && src.Length > 0)
        value = !src.ToLower().StartsWith("0x") ? Convert.ToUInt32(src) : Convert.ToUInt32(src, 16);
      return value;
    }

    private static void ShowUsage()
    {
      Console.Write(Options.Help);
    }
  }
}
