/*
 * Provides the public entry points, three BuildApplicationFile overloads. Each checks its
 * arguments, opens the files, runs a builder and closes what it opened. One takes S-Record files
 * with per-file hex offsets plus an object file. One takes an SCP file plus an object file. One
 * takes a softboot S-Record file, application S-Record files, platform ids and a SID file, whose
 * name gives the SID id. Each check throws ApplicationException naming the problem, and the output
 * file is created with FileMode.Create, replacing any existing file, with no sharing.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Obtanix.ApplicationFileBuilder
{
	public static class BuildTasks
	{
		//This is to support the MCU S-Record files
		public static void BuildApplicationFile(
			string[] sRecordFilePaths, 
			string[] hexadecimalAddressOffsets,
			UInt64 inputBufferSize, 
			string applicationFilePath, 
			string productId,
			string objectFilePath, 
			string applicationIdParameterName)
		{
			// EndsWith here is case-sensitive, so ".WAPP" is rejected.
			if (!applicationFilePath.EndsWith(ApplicationFileBuilder.ApplicationFileExtension))
			{
				throw new System.ApplicationException(
					String.Format("Application file path {0} must have {1} extension", applicationFilePath, ApplicationFileBuilder.ApplicationFileExtension));
			}

			foreach ( string sRecordFilePath in sRecordFilePaths )
			{
				if (!File.Exists(sRecordFilePath))
				{
					throw new System.ApplicationException(
						String.Format("S-Record file {0} does not exist", sRecordFilePath));
				}
			}

			if (!File.Exists(objectFilePath))
			{
				throw new System.ApplicationException(
					String.Format("Object file {0} does not exist", objectFilePath));
			}

			// This runs after the existence checks, so a missing file is reported before a length
			// mismatch.
			if (sRecordFilePaths.Length != hexadecimalAddressOffsets.Length)
			{
				throw new System.ApplicationException( "sRecordFilePaths and hexadecimalAddressOffsets sizes do not match" ); 
			}

			// Every opened stream is closed in finally even when parsing or building throws; a
			// slot left null by a failed open is skipped.
			Stream [] sRecordFileStreams = null;
			try
			{
				sRecordFileStreams = new Stream[sRecordFilePaths.Length];
				for (int x = 0; x < sRecordFilePaths.Length; x++ )
				{
					// If any open fails, the streams already opened are closed by the outer
					// finally.
					sRecordFileStreams[x] = new FileStream(sRecordFilePaths[x], FileMode.Open, FileAccess.Read);
				}

				// The builder parses the S-Records here, before the output file is created, so a
				// parse error leaves any existing output file untouched.
				ApplicationFileBuilder applicationFileBuilder = new ApplicationFileBuilder(sRecordFileStreams, hexadecimalAddressOffsets, inputBufferSize, 
					productId, objectFilePath, applicationIdParameterName);
				Stream applicationFileStream = null;
				try
				{
					// FileMode.Create truncates an existing file, and FileShare.None blocks other
					// access while writing.
					applicationFileStream = new FileStream(applicationFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
					applicationFileBuilder.BuildApplicationFile(applicationFileStream);
				}
				finally
				{
					if (applicationFileStream != null)
					{
						applicationFileStream.Close();
						applicationFileStream = null;
					}
				}
			}
			finally
			{
				if (sRecordFileStreams != null)
				{
					foreach(Stream sRecordFileStream in sRecordFileStreams)
					{
						if (sRecordFileStream != null)
							sRecordFileStream.Close();
					}
					sRecordFileStreams = null;
				}
			}
		}

		//this is to support the ACE3 SCP files
		public static void BuildApplicationFile(
			string scpFilePath, 
			string applicationFilePath, 
			string objectFilePath, 
			string applicationIdParameterName)
		{
			if (!File.Exists(scpFilePath))
			{
				throw new System.ApplicationException(
					String.Format("SCP file {0} does not exist", scpFilePath));
			}

			if (!File.Exists(objectFilePath))
			{
				throw new System.ApplicationException(
					String.Format("Object file {0} does not exist", objectFilePath));
			}

			if (!applicationFilePath.EndsWith(ApplicationFileBuilder.ApplicationFileExtension))
			{
				throw new System.ApplicationException(
					String.Format("Application file path {0} must have {1} extension", applicationFilePath, ApplicationFileBuilder.ApplicationFileExtension));
			}


			// This stream is closed by the builder after copying, and here too for a build that
			// throws earlier.
			Stream scpFileStream = new FileStream(scpFilePath, FileMode.Open, FileAccess.Read);
			// This constructor only stores its arguments; the SCP file is read when
			// BuildApplicationFile runs.
			ApplicationFileBuilder applicationFileBuilder = new ApplicationFileBuilder(scpFileStream, objectFilePath, applicationIdParameterName);
			Stream applicationFileStream = null;
			try
			{
				applicationFileStream = new FileStream(applicationFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
				applicationFileBuilder.BuildApplicationFile(applicationFileStream);
			}
			finally
			{
				scpFileStream.Close();
				if (applicationFileStream != null)
				{
					applicationFileStream.Close();
					applicationFileStream = null;
				}
			}
		}

		/// <summary>
		/// Unlike the other overloads, this one checks the output extension last and takes the SID
		/// id from the SID file's name rather than from an object file.
		/// </summary>
		public static void BuildApplicationFile(string applicationFilePath, string softBootSRecordFilePath, IEnumerable<string> applicationSRecordFilePaths, IEnumerable<string> platformIds, string sidFilePath)
		{
			if (!File.Exists(softBootSRecordFilePath))
			{
				throw new System.ApplicationException(
					String.Format("SoftBoot file {0} does not exist", softBootSRecordFilePath));
			}

			// The paths are enumerated twice, once here and once when opening, so the sequence
			// must give the same items both times.
			foreach (string sRecordFilePath in applicationSRecordFilePaths)
			{
				if (!File.Exists(sRecordFilePath))
				{
					throw new System.ApplicationException(
						String.Format("Application file {0} does not exist", sRecordFilePath));
				}
			}

			if (!File.Exists(sidFilePath))
			{
				throw new System.ApplicationException(
					String.Format("SID file {0} does not exist", sidFilePath));
			}

			if (!applicationFilePath.EndsWith(SoftBootApplicationFileBuilder.ApplicationFileExtension))
			{
				throw new System.ApplicationException(
					String.Format("wapp file path {0} must have {1} extension", applicationFilePath, SoftBootApplicationFileBuilder.ApplicationFileExtension));
			}


			List<Stream> applicationSRecordFileStreams = new List<Stream>();
			Stream applicationFileStream = null;
			try
			{
				foreach (string sRecordFilePath in applicationSRecordFilePaths)
				{
					applicationSRecordFileStreams.Add(new FileStream(sRecordFilePath, FileMode.Open, FileAccess.Read));
				}

				Stream softBootSRecordFileStream = new FileStream(softBootSRecordFilePath, FileMode.Open, FileAccess.Read);

				SoftBootApplicationFileBuilder softBootApplicationFileBuilder = new SoftBootApplicationFileBuilder(applicationFilePath, softBootSRecordFileStream, applicationSRecordFileStreams, platformIds, SidIdFromSidPath(sidFilePath));

				// The output file is opened only after the builder is built, but before any
				// S-Record is parsed.
				applicationFileStream = new FileStream(applicationFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
				softBootApplicationFileBuilder.BuildApplicationFile(applicationFileStream);
			}
			finally
			{
				// Covers the case where opening a later file failed, since only the streams
				// actually added are closed.
				foreach (Stream sRecordFileStream in applicationSRecordFileStreams)
				{
					sRecordFileStream.Close();
				}
				applicationSRecordFileStreams = null;

				if (applicationFileStream != null)
				{
					applicationFileStream.Close();
					applicationFileStream = null;
				}
			}
		}

		static string SidIdFromSidPath(string sidFilePath)
		{
			// For example, "build/ABC123.sid" yields "ABC123".
			return Path.GetFileNameWithoutExtension(sidFilePath);
		}
	}
}
