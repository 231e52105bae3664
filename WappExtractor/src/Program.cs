/*
 * Command-line tool that reads the document named by the wapp switch and writes its soft-boot
 * region and its application region as two S-record files. Main parses switches into Options,
 * fills in default output paths beside the input file, and calls RunConverter. Any exception from
 * the conversion becomes a message on standard error and exit code 1. RunConverter reads the
 * firmware's fields through serialization and builds each output image with the CSAEWin interop
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using LorlaVex.InteropWrappers.CSAEWin;
using Obtanix.Firmware;

namespace Obtanix
{
	internal class Program
	{
		private static void Main(string[] args)
		{
            // Attached first, so that toolkit assemblies which fail to load by the normal rules
            // can be found by Utility.ResolveToolKitAssembly.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Utility.ResolveToolKitAssembly);
			// The full process command line is parsed rather than args, and the parser sets aside
			// its first token as the executable path.
			var parser = new CommandLineParser(Environment.CommandLine) { CaseInsensitive = true };
			parser.AddSwitch("wapp", (@switch, value) => Options.WappPath = value);
			parser.AddSwitch("sb", (@switch, value) => Options.SoftBootPath = value);
			parser.AddSwitch("app", (@switch, value) => Options.ApplicationPath = value);
			parser.Parse();

			// Help is recognised only as an exact unmatched segment, "-?" or "-help" with no value
			// after it, and the list comparison is case-sensitive.
			if (parser.UnrecognizedSwitches.Contains("-?") || parser.UnrecognizedSwitches.Contains("-help"))
			{
				ShowUsage();
				return;
			}

			// The input must name an existing file; otherwise usage and an error are shown and the
			// exit code is set to 1.
			if (String.IsNullOrEmpty(Options.WappPath) || !File.Exists(Options.WappPath))
			{
				ShowUsage();
				Console.Error.WriteLine("\nERROR: An \"wapp\" command line switch must be provided \n");
				Environment.ExitCode = 1;
				return;
			}

			if (String.IsNullOrEmpty(Options.ApplicationPath))
			{
                // Defaults sit beside the input: for C:\fw\x.wapp the application file is
                // C:\fw\x_app.sr, and soft boot likewise gets x_sb.sr.
                Options.ApplicationPath = Path.Combine(Path.GetDirectoryName(Options.WappPath), Path.GetFileNameWithoutExtension(Options.WappPath) + "_app.sr");
			}

			if (String.IsNullOrEmpty(Options.SoftBootPath))
			{
                Options.SoftBootPath = Path.Combine(Path.GetDirectoryName(Options.WappPath), Path.GetFileNameWithoutExtension(Options.WappPath) + "_sb.sr");
			}

			try
			{
				RunConverter();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				Environment.ExitCode = 1;
			}
		}

		private static void ShowUsage()
		{
            Console.Write(Options.Help);
		}

		/// <summary>
		/// Reads three fields of the firmware by name through ISerializable.GetObjectData, so
		/// "_platformIds", "_softBootDataBlock" and "_applicationDataBlocks" must match the names
		/// the firmware type writes.
		/// </summary>
		private static void RunConverter()
		{
			IntPtr applicationImage = IntPtr.Zero;
			IntPtr softBootImage = IntPtr.Zero;
			
			WAppDocument wappDocument = WAppDocument.Open(Options.WappPath);

			var info = new SerializationInfo(typeof(WAppFirmware), new FormatterConverter());
			var context = new StreamingContext(StreamingContextStates.All);
			wappDocument.Firmware.GetObjectData(info, context);

			IEnumerable<string> platformIds = (string[]) info.GetValue("_platformIds", typeof (string[]));

            // Each platform ID is printed to standard output on its own line.
            foreach (string platform in platformIds)
            {
                Console.WriteLine(platform);
            }

			var softBootDataBlock = (WAppFirmware.DataBlock)
				info.GetValue("_softBootDataBlock", typeof(WAppFirmware.DataBlock));

			// The soft-boot file is written only when that block holds data.
			if (softBootDataBlock.Data != null && softBootDataBlock.Data.Length > 0)
			{
				if (softBootImage == IntPtr.Zero)
				{
					softBootImage = CSAEWinInteropWrapper.CSAENew("sr://" + Path.GetRandomFileName());
				}

				// Places the block's bytes at its address in the in-memory image; a nonzero result
				// means failure, and the handle is closed before the throw.
				int hr = CSAEWinInteropWrapper.CSAEInsertFlatBinaryImage(softBootImage, softBootDataBlock.Address,
											  Convert.ToByte(0x40), softBootDataBlock.Data, 
											  Convert.ToUInt32(softBootDataBlock.Data.Length));

				if (hr != 0)
				{
					CSAEWinInteropWrapper.CSAEClose(softBootImage);
					throw new ApplicationException("Softboot region: failed to convert binary to srecord");
				}

				string ext = Path.GetExtension(Options.SoftBootPath).ToLower();
                string prefix = ext == ".srz" ? "srz://" : "sr://";
				hr = CSAEWinInteropWrapper.CSAEWrite(softBootImage, prefix + Options.SoftBootPath);
				if (hr != 0)
				{
					CSAEWinInteropWrapper.CSAEClose(softBootImage);
					// X8 prints the result as eight hex digits, so 255 appears as 0x000000FF.
					throw new ApplicationException(String.Format("Saving Softboot srecord file failed with error code 0x{0:X8}", hr));
				}

				CSAEWinInteropWrapper.CSAEClose(softBootImage);
			}

			var applicationDataBlocks = (WAppFirmware.DataBlock[])
				info.GetValue("_applicationDataBlocks", typeof(WAppFirmware.DataBlock[]));

			// All application blocks go into one image that is created on the first block, so no
			// application file is written when there are no blocks.
			foreach (var dataBlock in applicationDataBlocks)
			{
				if (applicationImage == IntPtr.Zero)
				{
					applicationImage = CSAEWinInteropWrapper.CSAENew("sr://" + Path.GetRandomFileName());
				}

                int hr = CSAEWinInteropWrapper.CSAEInsertFlatBinaryImage(applicationImage, dataBlock.Address,
                                      Convert.ToByte(0x40), dataBlock.Data, 
                                      Convert.ToUInt32(dataBlock.Data.Length));

                if (hr != 0)
                {
                    CSAEWinInteropWrapper.CSAEClose(applicationImage);
                    throw new ApplicationException("Application region: failed to convert binary to srecord");
                }
			}

			if (applicationImage != IntPtr.Zero)
			{
                string ext = Path.GetExtension(Options.ApplicationPath).ToLower();
                string prefix = ext == ".srz" ? "srz://" : "sr://";
				int hr = CSAEWinInteropWrapper.CSAEWrite(applicationImage, prefix + Options.ApplicationPath);
				if (hr != 0)
				{
					CSAEWinInteropWrapper.CSAEClose(applicationImage);
					throw new ApplicationException(String.Format("Saving Application srecord file failed with error code 0x{0:X8}", hr));
				}

				CSAEWinInteropWrapper.CSAEClose(applicationImage);
			}
		}
	}
}
