/*
 * Resolves assemblies the runtime could not find. It looks for a DLL with the same simple name in
 * the installed ToolKit folder and in the ToolKit Preliminary folder, then loads the copy with the
 * higher file version. The two path properties build both folders under Program Files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Obtanix
{
	public class Utility
	{
		public static Assembly ResolveToolKitAssembly(object sender, ResolveEventArgs args)
		{
			var assemblyName = new AssemblyName(args.Name);

			string filename = ToolKitProgramFilesFolder + assemblyName.Name + ".dll";
			string preReleasePath = ToolKitPrelimProgramFilesFolder + assemblyName.Name + ".dll";

			// A missing file counts as version 0.0, so the other copy wins whenever it exists.
			Version version = File.Exists(filename) ? new Version(FileVersionInfo.GetVersionInfo(filename).FileVersion) : new Version();
			Version preReleaseVersion = File.Exists(preReleasePath) ? new Version(FileVersionInfo.GetVersionInfo(preReleasePath).FileVersion) : new Version();

			// Ties go to the released folder. When neither file exists, both versions are 0.0, the
			// released branch runs and returns null, and the load then fails as it would without
			// this handler.
			if (version >= preReleaseVersion) 
			{
				if (!File.Exists(filename))
					return null;

				return Assembly.LoadFrom(filename);
			}
			else
			{
				return Assembly.LoadFrom(preReleasePath);
			}
		}

        private static string ToolKitProgramFilesFolder
        {
            get
            {
                const string is32BitToolKitDirName = @"\Obtanix\ToolKit\";
                const string is64BitToolKitDirName = @"\Obtanix\ToolKit\";
                // On a 64-bit OS the ProgramFilesX86 folder is used, otherwise ProgramFiles; the
                // trailing backslash lets the caller append the file name directly.
                return Environment.GetFolderPath(Environment.Is64BitOperatingSystem
                                                     ? Environment.SpecialFolder.ProgramFilesX86
                                                     : Environment.SpecialFolder.ProgramFiles) + (Environment.Is64BitOperatingSystem ? is64BitToolKitDirName : is32BitToolKitDirName);
            }
        }

        private static string ToolKitPrelimProgramFilesFolder
        {
            get
            {
                const string is32BitToolKitDirName = @"\Obtanix\ToolKit Preliminary\";
                const string is64BitToolKitDirName = @"\Obtanix\ToolKit Preliminary\";
                return Environment.GetFolderPath(Environment.Is64BitOperatingSystem
                                                     ? Environment.SpecialFolder.ProgramFilesX86
                                                     : Environment.SpecialFolder.ProgramFiles) + (Environment.Is64BitOperatingSystem ? is64BitToolKitDirName : is32BitToolKitDirName);
            }
        }
	}
}
