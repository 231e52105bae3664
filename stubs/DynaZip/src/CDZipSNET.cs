// Stand-in for CDZipSNET, the zip (compress) class of the DynaZip .NET component, a commercial
// Windows zip library that no registry serves. Only the members that LorlaVex.MotoZip uses are
// here; own code written from that caller, handing the zip work to DotNetZip (Ionic.Zip).
// Setting ActionDZ runs the action; ErrorCode then tells how it went.
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

public class CDZipSNET
{
	public enum DZACTION
	{
		DZACTION_ZIP
	}

	/// <summary>DZ_ZOPT_INCLUDEDIR also stores empty folders that the item and filters select.</summary>
	[Flags]
	public enum ZIPSUBOPTION
	{
		DZ_ZOPT_NONE = 0,
		DZ_ZOPT_INCLUDEDIR = 1
	}

	/// <summary>Encryption strength: DZSEI_DEF_ON is AES-256, otherwise traditional PKZIP.</summary>
	public enum SEI
	{
		DZSEI_OFF,
		DZSEI_DEF_ON
	}

	public enum ZIPRESPONSE
	{
		SPDZ_SUCCESS,
		SPDZ_NOTHINGTODO,
		SPDZ_CANTOPENSOURCE,
		SPDZ_BADZIP,
		SPDZ_WRITEERROR,
		SPDZ_CANCELLED
	}

	public enum MSGID
	{
		DZERR_READONLY,
		DZERR_CANTOPEN,
		DZERR_SEEKERR,
		DZERR_REENCRYPT,
		DZERR_BADFILETYPE,
		OCERR_CANTOPENSRC1,
		OCERR_CANTOPENSRC2,
		OCERR_WRITEERROR,
		OCERR_READERROR,
		OCERR_BADZIP,
		DZERR_CONV_FAIL
	}

	/// <summary>The answer a message callback gives: go on (skipping the failed item) or stop.</summary>
	public enum OCRESPONSE
	{
		OCR_YES,
		OCR_ABORTOPERATION
	}

	public delegate void OnZipMessageCallback(MSGID MsgID, UInt32 mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int ReturnCode);
	public delegate void OnZipMinorStatus(string ItemName, int Percent, ref int bCancel);

	public event OnZipMessageCallback ZipMessageCallback;
	public event OnZipMinorStatus ZipMinorStatus;

	/// <summary>Items parted by white space (quoted items may hold it): a file, or a folder and a wildcard.</summary>
	public string ItemList { get; set; }
	/// <summary>Patterns an item's name below its folder must match when IncludeOnlyFollowingFlag is on.</summary>
	public string IncludeFollowing { get; set; }
	public bool IncludeOnlyFollowingFlag { get; set; }
	public bool RecurseFlag { get; set; }
	public string ZIPFile { get; set; }
	/// <summary>0 stores, 9 (and above) compresses best.</summary>
	public int CompressionFactor { get; set; }
	public ZIPSUBOPTION ZipSubOptions { get; set; }
	public bool NoDirectoryEntriesFlag { get; set; }
	public bool NoDirectoryNamesFlag { get; set; }
	public bool MessageCallbackFlag { get; set; }
	public bool MinorStatusFlag { get; set; }
	public string Comment { get; set; }
	public bool AddCommentFlag { get; set; }
	public string EncryptCode { get; set; }
	public bool EncryptFlag { get; set; }
	public SEI SEInfo { get; set; }
	public ZIPRESPONSE ErrorCode { get; private set; }

	private DZACTION actionDZ;

	public DZACTION ActionDZ
	{
		get { return actionDZ; }
		set
		{
			actionDZ = value;
			ErrorCode = Zip();
		}
	}

	/// <summary>Adds the selected files (and folders) to ZIPFile, which is made or updated.</summary>
	private ZIPRESPONSE Zip()
	{
		var files = new SortedDictionary<string, string>(StringComparer.Ordinal);
		var folders = new SortedSet<string>(StringComparer.Ordinal);
		foreach (string item in DynaZipPaths.SplitItems(ItemList))
			Select(item, files, folders);
		if (files.Count == 0 && folders.Count == 0)
			return ZIPRESPONSE.SPDZ_NOTHINGTODO;

		string zipPath = DynaZipPaths.Unquote(ZIPFile);
		ZipFile zip;
		try
		{
			zip = File.Exists(zipPath) ? ZipFile.Read(zipPath) : new ZipFile(zipPath);
		}
		catch (Exception e)
		{
			Message(MSGID.OCERR_BADZIP, zipPath + ": " + e.Message);
			return ZIPRESPONSE.SPDZ_BADZIP;
		}

		using (zip)
		{
			ZIPRESPONSE result = ZIPRESPONSE.SPDZ_SUCCESS;
			bool cancelled = false;
			zip.CompressionLevel = (Ionic.Zlib.CompressionLevel)Math.Max(0, Math.Min(9, CompressionFactor));
			if (EncryptFlag)
			{
				zip.Password = EncryptCode;
				zip.Encryption = SEInfo == SEI.DZSEI_DEF_ON ? EncryptionAlgorithm.WinZipAes256 : EncryptionAlgorithm.PkzipWeak;
			}
			if (AddCommentFlag)
				zip.Comment = Comment ?? string.Empty;

			foreach (string folder in folders)
			{
				if (zip[folder + "/"] == null)
					zip.AddDirectoryByName(folder);
			}
			foreach (KeyValuePair<string, string> file in files)
			{
				zip.UpdateFile(file.Value, Path.GetDirectoryName(file.Key));
			}

			// a source that cannot be read is reported; the answer skips it or stops the whole zip
			zip.ZipErrorAction = ZipErrorAction.InvokeErrorEvent;
			zip.ZipError += (sender, e) =>
			{
				result = ZIPRESPONSE.SPDZ_CANTOPENSOURCE;
				bool abort = Message(MSGID.OCERR_CANTOPENSRC1, e.FileName + ": " + e.Exception.Message);
				e.CurrentEntry.ZipErrorAction = abort ? ZipErrorAction.Throw : ZipErrorAction.Skip;
			};
			zip.SaveProgress += (sender, e) =>
			{
				if (e.CurrentEntry == null)
					return;
				if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
					e.Cancel = cancelled = Status(e.CurrentEntry.FileName, 0);
				else if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead && e.TotalBytesToTransfer > 0)
					e.Cancel = cancelled = Status(e.CurrentEntry.FileName, (int)(100 * e.BytesTransferred / e.TotalBytesToTransfer));
				else if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
					e.Cancel = cancelled = Status(e.CurrentEntry.FileName, 100);
			};

			try
			{
				zip.Save();
			}
			catch (Exception e)
			{
				if (result != ZIPRESPONSE.SPDZ_SUCCESS)
					return result;
				Message(MSGID.OCERR_WRITEERROR, zipPath + ": " + e.Message);
				return ZIPRESPONSE.SPDZ_WRITEERROR;
			}
			return cancelled ? ZIPRESPONSE.SPDZ_CANCELLED : result;
		}
	}

	/// <summary>
	/// An item names a file, a folder, or a folder and a wildcard; entries are named below that
	/// folder. The files below it (and in its subfolders with RecurseFlag) whose names match are
	/// selected, with the folders that hold them.
	/// </summary>
	private void Select(string item, IDictionary<string, string> files, ISet<string> folders)
	{
		string root, pattern;
		if (Directory.Exists(item))
		{
			root = Path.GetFullPath(item);
			pattern = "*";
		}
		else
		{
			root = Path.GetDirectoryName(Path.GetFullPath(item));
			pattern = Path.GetFileName(item);
		}
		if (!Directory.Exists(root))
			return;

		SearchOption search = RecurseFlag ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
		foreach (string path in Directory.GetFiles(root, "*", search))
		{
			string name = DynaZipPaths.Relative(root, path);
			if (!DynaZipPaths.Matches(pattern, name))
				continue;
			if (IncludeOnlyFollowingFlag && !DynaZipPaths.MatchesAny(IncludeFollowing, name))
				continue;

			if (NoDirectoryNamesFlag)
				name = Path.GetFileName(name);
			files[name] = path;
			for (string folder = Path.GetDirectoryName(name); !NoDirectoryEntriesFlag && !String.IsNullOrEmpty(folder); folder = Path.GetDirectoryName(folder))
				folders.Add(DynaZipPaths.ToEntryName(folder));
		}

		if ((ZipSubOptions & ZIPSUBOPTION.DZ_ZOPT_INCLUDEDIR) == 0 || NoDirectoryEntriesFlag || NoDirectoryNamesFlag)
			return;
		foreach (string path in Directory.GetDirectories(root, "*", search))
		{
			string name = DynaZipPaths.Relative(root, path);
			if (DynaZipPaths.Matches(pattern, name) && (!IncludeOnlyFollowingFlag || DynaZipPaths.MatchesAny(IncludeFollowing, name)))
				folders.Add(name);
		}
	}

	/// <summary>Reports an error to the message callback; true when the operation must stop.</summary>
	private bool Message(MSGID id, string text)
	{
		if (!MessageCallbackFlag || ZipMessageCallback == null)
			return true;

		string second = string.Empty;
		int returnCode = Convert.ToInt32(OCRESPONSE.OCR_ABORTOPERATION);
		ZipMessageCallback(id, 0, 0, 0, ref text, ref second, ref returnCode);
		return returnCode == Convert.ToInt32(OCRESPONSE.OCR_ABORTOPERATION);
	}

	/// <summary>Reports an item's progress; true when the callback cancels.</summary>
	private bool Status(string item, int percent)
	{
		if (!MinorStatusFlag || ZipMinorStatus == null)
			return false;

		int cancel = 0;
		ZipMinorStatus(item, percent, ref cancel);
		return cancel != 0;
	}
}
