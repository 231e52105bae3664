using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorlaVex.MotoZip
{
	class Program
	{
		private static string IncludeOnly = string.Empty;
		private static List<string> MinorStatusReport = new List<string>();

		/// <summary>
		/// Environment.CommandLine starts with the executable path, which Parse strips off;
		/// unbalanced quotes throw out of Main.
		/// </summary>
		static void Main(string[] args)
		{
			// parse the command line
			var parse = new CommandLineParser(Environment.CommandLine);
			// use case insensitive switches - as windows once was
			parse.CaseInsensitive = true;
			// add our switches and handlers
			parse.AddSwitch("u", new SimpleSwitchHandler(DecompressSwitch));
			parse.AddSwitch("s", new SimpleSwitchHandler(CompressSourceSwitch));
			parse.AddSwitch("d", new SimpleSwitchHandler(DecompressDestinationSwitch));
			parse.AddSwitch("p", new SimpleSwitchHandler(PasswordSwitch));
			parse.AddSwitch("i", new SimpleSwitchHandler(ImageSwitch));
			parse.AddSwitch("r", new SimpleSwitchHandler(RecurseSwitch));
			parse.AddSwitch("v", new SimpleSwitchHandler(VersionSwitch));
			parse.AddSwitch("c", new SimpleSwitchHandler(CompressionFactorSwitch));
			// Asking for help only prints usage; the checks below still run.
			parse.AddSwitches(new string[]{"h", "help"}, new SimpleSwitchHandler(ShowUsageSwitch));
			// parse the command line
			parse.Parse();

			// Checks run in this order; each prints usage, writes its message and exits with code
			// 1.
			if(Options.Compress && String.IsNullOrEmpty(Options.Source))
			{
				ShowUsage();
				Console.Error.WriteLine("\nPlease provide the source files to compress.\n");
				Environment.ExitCode = 1;
				return;
			}

			if (String.IsNullOrEmpty(Options.ImageFilename))
			{
				ShowUsage();
				Console.Error.WriteLine("\nPlease provide the compressed image.\n", Options.ImageFilename);
				Environment.ExitCode = 1;
				return;
			}

			if (!Options.Compress && !File.Exists(Options.ImageFilename))
			{
				ShowUsage();
				Console.Error.WriteLine("\n{0} does not exist\n", Options.ImageFilename);
				Environment.ExitCode = 1;
				return;
			}

			// need a destination if comment isn't about to be read out (as a version number)
			if (!Options.Compress && String.IsNullOrEmpty(Options.Destination) && !Options.UseZipComment)
			{
				ShowUsage();
				Console.Error.WriteLine("\nPlease provide the destination directory to decompress files.\n");
				Environment.ExitCode = 1;
				return;
			}

			if (Options.Compress)
			{
				CDZipSNET compress = new CDZipSNET();
				// set the source files to compress
				compress.ItemList = Options.Source;

				// For a folder, the archive root is its parent and only the folder's own tree is
				// included, so entries keep the folder name. "-s C:\data\logs" gives Source
				// "C:\data\*.*" and IncludeOnly "logs\*.*".
				if (!String.IsNullOrEmpty(IncludeOnly))
				{
					compress.IncludeFollowing = IncludeOnly;
					compress.IncludeOnlyFollowingFlag = true;
				}

				// turn on or off recursion
				compress.RecurseFlag = Options.Recurse;
				// set the compressed image path and filename
				compress.ZIPFile = Options.ImageFilename;
				// set the compression factor
				compress.CompressionFactor = Options.CompressionFactor;
				compress.ZipSubOptions = CDZipSNET.ZIPSUBOPTION.DZ_ZOPT_INCLUDEDIR;
				// folders are stored as directory entries with directory names
				compress.NoDirectoryEntriesFlag = false;
				compress.NoDirectoryNamesFlag = false;

				// map a message callback to handle file system related events
				compress.ZipMessageCallback += new CDZipSNET.OnZipMessageCallback(ZipMessageCallback);
				// turn on message callbacks
				compress.MessageCallbackFlag = true;

				compress.ZipMinorStatus += new CDZipSNET.OnZipMinorStatus(MinorStatusCallback);
				compress.MinorStatusFlag = true;

				// add the version number to the compressed image (should allow the image to be reconciled with the application used to produce it)
				compress.Comment = Options.ZipComment;
				compress.AddCommentFlag = Options.UseZipComment;

				// encrypt the resulting zip image
				compress.EncryptCode = Options.Password;
				compress.EncryptFlag = Options.UsePassword;
				compress.SEInfo = CDZipSNET.SEI.DZSEI_DEF_ON;
				// compress to a specified zip image
				compress.ActionDZ = CDZipSNET.DZACTION.DZACTION_ZIP;

				// Assigning ActionDZ above runs the operation, so every property must be set
				// before it and ErrorCode read only after it.
				if (compress.ErrorCode == CDZipSNET.ZIPRESPONSE.SPDZ_SUCCESS)
				{
					Console.WriteLine("Operation completed successfully");
				}
				else
				{
					Environment.ExitCode = 1;
				}
			}
			else
			{
				CDUnZipSNET decompress = new CDUnZipSNET();
				// extraction directory
				decompress.Destination = Options.Destination;
				// overwrite extracted files (needed for extraction to actually work)
				decompress.OverwriteFlag = true;
				// keep directory entries and names
				decompress.NoDirectoryItemsFlag = false;
				decompress.NoDirectoryNamesFlag = false;
				// all the files
				decompress.RecurseFlag = true;
				decompress.Filespec = "*.*";
				decompress.UnzipSubOptions = CDUnZipSNET.UNZIPSUBOPTION.DUZ_XOPT_KEEPDIR;
				// the compressed image to use
				decompress.ZIPFile = Options.ImageFilename;
				// dummy memory block data - no memory block is used
				decompress.MemoryBlock = new byte[1];
				decompress.StartingOffset = 0;
				decompress.MemoryBlockSize = 0;
				// map a file system callback to handle extraction related file system events
				decompress.UnZipMessageCallback += new CDUnZipSNET.OnUnZipMessageCallback(UnzipMessageCallback);
				// turn on message callbacks
				decompress.MessageCallbackFlag = true;

				decompress.UnZipMinorStatus += new CDUnZipSNET.OnUnZipMinorStatus(MinorStatusCallback);
				decompress.MinorStatusFlag = true;

				// decrypt the image to extract the files
				decompress.DecryptCode = Options.Password;
				decompress.DecryptFlag = Options.UsePassword;

				// we want to read out the compressed image comment/version number?
				if (Options.UseZipComment)
				{
					// allocate a return buffer large enough to hold zip comment (null terminated string buffer) - comments are limited to 2047 characters
					decompress.ReturnCount = 2047;
					// we want to read comment out with GetGlobalComment()
					decompress.ActionDZ = CDUnZipSNET.DUZACTION.DUZACTION_GetZIPGlobalComment;

					// With -u, any text after -v is ignored and the comment is only read out. A
					// failure here prints a message but does not set the exit code itself.
					if (decompress.ErrorCode == CDUnZipSNET.UNZIPRESPONSE.SPDZ_SUCCESS)
						Console.WriteLine("Version: " + decompress.ReturnString);
					else
						Console.WriteLine("Failed to read version from compressed image. ErrorCode: {0}", decompress.ErrorCode);
				}

				// do we want to extract the files?
				// then go ahead and call CDUnZipSNET.DUZACTION_UNZIP - which actually extracts the files
				if (!string.IsNullOrEmpty(Options.Destination))
					decompress.ActionDZ = CDUnZipSNET.DUZACTION.DUZACTION_UNZIP;

				// Without a destination no extraction runs, so this ErrorCode is the one from the
				// comment read.
				if (decompress.ErrorCode == CDUnZipSNET.UNZIPRESPONSE.SPDZ_SUCCESS)
				{
					Console.WriteLine("Operation completed successfully");
				}
				else
				{
					Environment.ExitCode = 1;
				}
			}
		}

		private static void DecompressSwitch(string @switch, string value)
		{
			Options.Compress = false;
		}

		/// <summary>
		/// -v with no text still turns the comment on; when packing, the comment is then empty.
		/// </summary>
		private static void VersionSwitch(string @switch, string value)
		{
			Options.ZipComment = value;
			Options.UseZipComment = true;
		}

		private static void RecurseSwitch(string @switch, string value)
		{
			Options.Recurse = true;
		}

		private static void ImageSwitch(string @switch, string value)
		{
			Options.ImageFilename = value;
		}

		private static void PasswordSwitch(string @switch, string value)
		{
			// An empty -p value leaves encryption off.
			if (!string.IsNullOrEmpty(value))
			{
				Options.UsePassword = true;
				Options.Password = value;
			}
		}

		private static void CompressionFactorSwitch(string @switch, string value)
		{
			// ignore an empty switch - will use compression default
			if (!string.IsNullOrEmpty(value))
			{
				// When parsing fails, TryParse writes 0 into CompressionFactor, so the default of
				// 15 is not kept.
				if (!int.TryParse(value, out Options.CompressionFactor))
					Console.WriteLine("Could not parse '-c' switch value from command line.");
			}
		}

		private static void DecompressDestinationSwitch(string @switch, string value)
		{
			// remove any quotes
			value = value.Trim('"');

			// this will convert any relative paths into absolute ones
			try
			{
				// Quotes are put back around the path, which GetFullPath resolves against the
				// current directory. If that throws, the raw value is used, still quoted.
				Options.Destination = '"' + Path.GetFullPath(value) + '"';
			}
			catch (Exception)
			{
				Options.Destination = '"' + value + '"';
			}
		}

		private static void CompressSourceSwitch(string @switch, string value)
		{
			// remove any quotes
			value = value.Trim('"');

			// directory to be compressed?
			if (Directory.Exists(value))
			{
				IncludeOnly = '"' + Path.GetFileName(Path.GetFullPath(value)) + Path.DirectorySeparatorChar + "*.*" + '"';
				Options.Source = '"' + Path.GetDirectoryName(Path.GetFullPath(value)) + Path.DirectorySeparatorChar + "*.*" + '"';
			}
			// file?
			else if (File.Exists(value))
			{
				Options.Source = '"' + Path.GetFullPath(value) + '"';
			}
			// anything else is assumed to be a (simple) filespec
			else
			{
				// e.g., MyPrGrm.exe, this will cause the current directory to be searched
				if (String.IsNullOrEmpty(Path.GetDirectoryName(value)))
				{
					// A bare file name or wildcard is resolved against the current directory.
					Options.Source = '"' + Path.Combine(Path.GetFullPath("."), value) + '"';
					return;
				}

				// this will convert any relative paths into absolute ones
				try
				{
					Options.Source = '"' + Path.Combine(Path.GetFullPath(Path.GetDirectoryName(value)), Path.GetFileName(value)) + '"';
				}
				catch (Exception)
				{
					Options.Source = '"' + value + '"';
				}
			}
		}

		private static void ShowUsageSwitch(string @switch, string value)
		{
			ShowUsage();
		}

		private static void MajorStatusCallback(string ItemName, int Percent, ref int bCancel)
		{
			Console.WriteLine("Status: {0}", ItemName);
		}

		private static void MinorStatusCallback(string ItemName, int Percent, ref int bCancel)
		{
			// The same item is reported repeatedly as its percentage moves; each distinct name is
			// printed once per run.
			if (!MinorStatusReport.Contains(ItemName))
			{
				MinorStatusReport.Add(ItemName);

				if (Options.Compress)
					Console.WriteLine("Compressing: {0}", ItemName);
				else
					Console.WriteLine(ItemName);
			}
		}

		private static void ZipMessageCallback(CDZipSNET.MSGID MsgID, UInt32 mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int ReturnCode)
		{
			// Every message not listed below is answered yes; the listed errors are printed and
			// abort the whole operation.
			ReturnCode = Convert.ToInt32(CDZipSNET.OCRESPONSE.OCR_YES);

			switch (MsgID)
			{
				case CDZipSNET.MSGID.DZERR_READONLY:
				case CDZipSNET.MSGID.DZERR_CANTOPEN:
				case CDZipSNET.MSGID.DZERR_SEEKERR:
				case CDZipSNET.MSGID.DZERR_REENCRYPT:
				case CDZipSNET.MSGID.DZERR_BADFILETYPE:
				case CDZipSNET.MSGID.OCERR_CANTOPENSRC1:
				case CDZipSNET.MSGID.OCERR_CANTOPENSRC2:
				case CDZipSNET.MSGID.OCERR_WRITEERROR:
				case CDZipSNET.MSGID.OCERR_READERROR:
				case CDZipSNET.MSGID.OCERR_BADZIP:
				case CDZipSNET.MSGID.DZERR_CONV_FAIL:
					{
						Console.Error.WriteLine(lpsz1);
						ReturnCode = Convert.ToInt32(CDZipSNET.OCRESPONSE.OCR_ABORTOPERATION);
						break;
					}
			}
		}

		private static void UnzipMessageCallback(CDUnZipSNET.MSGID MsgID, UInt32 mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int ReturnCode)
		{
			ReturnCode = Convert.ToInt32(CDUnZipSNET.OCRESPONSE.OCR_YES);

			switch (MsgID)
			{
				case CDUnZipSNET.MSGID.DZERR_READONLY:
				case CDUnZipSNET.MSGID.DZERR_CANTOPEN:
				case CDUnZipSNET.MSGID.DZERR_SEEKERR:
				case CDUnZipSNET.MSGID.DZERR_REENCRYPT:
				case CDUnZipSNET.MSGID.DZERR_BADFILETYPE:
				case CDUnZipSNET.MSGID.OCERR_CANTOPENSRC1:
				case CDUnZipSNET.MSGID.OCERR_CANTOPENSRC2:
				case CDUnZipSNET.MSGID.OCERR_WRITEERROR:
				case CDUnZipSNET.MSGID.OCERR_READERROR:
				case CDUnZipSNET.MSGID.OCERR_BADZIP:
				case CDUnZipSNET.MSGID.DZERR_CONV_FAIL:
					{
						Console.Error.WriteLine(lpsz1);
						ReturnCode = Convert.ToInt32(CDUnZipSNET.OCRESPONSE.OCR_ABORTOPERATION);
						break;
					}
			}
		}

		private static void ShowUsage()
		{
			Console.Write(Options.Help);
		}
	}
}
