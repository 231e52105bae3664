// Stand-in for CDUnZipSNET, the unzip (extract) class of the DynaZip .NET component, a commercial
// Windows zip library that no registry serves. Only the members that LorlaVex.MotoZip uses are
// here; own code written from that caller, handing the zip work to DotNetZip (Ionic.Zip).
// Setting ActionDZ runs the action; ErrorCode then tells how it went.
using System;
using System.IO;
using Ionic.Zip;

public class CDUnZipSNET
{
	public enum DUZACTION
	{
		DUZACTION_UNZIP,
		DUZACTION_GetZIPGlobalComment
	}

	/// <summary>Kept for the caller; folders are always made as the entries name them.</summary>
	public enum UNZIPSUBOPTION
	{
		DUZ_XOPT_NONE,
		DUZ_XOPT_KEEPDIR
	}

	public enum UNZIPRESPONSE
	{
		SPDZ_SUCCESS,
		SPDZ_NOTHINGTODO,
		SPDZ_BADZIP,
		SPDZ_BADPASSWORD,
		SPDZ_READERROR,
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

	public delegate void OnUnZipMessageCallback(MSGID MsgID, UInt32 mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int ReturnCode);
	public delegate void OnUnZipMinorStatus(string ItemName, int Percent, ref int bCancel);

	public event OnUnZipMessageCallback UnZipMessageCallback;
	public event OnUnZipMinorStatus UnZipMinorStatus;

	public string Destination { get; set; }
	public bool OverwriteFlag { get; set; }
	public bool NoDirectoryItemsFlag { get; set; }
	public bool NoDirectoryNamesFlag { get; set; }
	/// <summary>Without it Filespec only matches entries at the top of the zip.</summary>
	public bool RecurseFlag { get; set; }
	public string Filespec { get; set; }
	public UNZIPSUBOPTION UnzipSubOptions { get; set; }
	public string ZIPFile { get; set; }
	/// <summary>A zip held in memory; used only when MemoryBlockSize is above 0.</summary>
	public byte[] MemoryBlock { get; set; }
	public int StartingOffset { get; set; }
	public int MemoryBlockSize { get; set; }
	public bool MessageCallbackFlag { get; set; }
	public bool MinorStatusFlag { get; set; }
	public string DecryptCode { get; set; }
	public bool DecryptFlag { get; set; }
	/// <summary>Most characters that ReturnString takes.</summary>
	public int ReturnCount { get; set; }
	public string ReturnString { get; private set; }
	public UNZIPRESPONSE ErrorCode { get; private set; }

	private DUZACTION actionDZ;

	public DUZACTION ActionDZ
	{
		get { return actionDZ; }
		set
		{
			actionDZ = value;
			ZipFile zip;
			try
			{
				zip = MemoryBlockSize > 0
					? ZipFile.Read(new MemoryStream(MemoryBlock, StartingOffset, MemoryBlockSize))
					: ZipFile.Read(DynaZipPaths.Unquote(ZIPFile));
			}
			catch (Exception e)
			{
				Message(MSGID.OCERR_BADZIP, ZIPFile + ": " + e.Message);
				ErrorCode = UNZIPRESPONSE.SPDZ_BADZIP;
				return;
			}

			using (zip)
			{
				if (value == DUZACTION.DUZACTION_GetZIPGlobalComment)
				{
					string comment = zip.Comment ?? string.Empty;
					ReturnString = comment.Length > ReturnCount ? comment.Substring(0, ReturnCount) : comment;
					ErrorCode = UNZIPRESPONSE.SPDZ_SUCCESS;
				}
				else
					ErrorCode = Unzip(zip);
			}
		}
	}

	/// <summary>Extracts the entries that Filespec selects below Destination.</summary>
	private UNZIPRESPONSE Unzip(ZipFile zip)
	{
		string destination = Path.GetFullPath(DynaZipPaths.Unquote(Destination));
		string password = DecryptFlag ? DecryptCode : null;
		UNZIPRESPONSE result = UNZIPRESPONSE.SPDZ_NOTHINGTODO;

		foreach (ZipEntry entry in zip.Entries)
		{
			string name = entry.FileName.TrimEnd('/');
			if (!RecurseFlag && name.IndexOf('/') >= 0)
				continue;
			if (!DynaZipPaths.Matches(Filespec ?? "*", name))
				continue;
			if (NoDirectoryNamesFlag)
				name = Path.GetFileName(name);
			string target = Path.Combine(destination, name.Replace('/', Path.DirectorySeparatorChar));
			if (result == UNZIPRESPONSE.SPDZ_NOTHINGTODO)
				result = UNZIPRESPONSE.SPDZ_SUCCESS;

			if (Status(entry.FileName, 0))
				return UNZIPRESPONSE.SPDZ_CANCELLED;
			if (entry.IsDirectory)
			{
				if (!NoDirectoryItemsFlag && !NoDirectoryNamesFlag)
					Directory.CreateDirectory(target);
				continue;
			}
			if (File.Exists(target) && !OverwriteFlag)
				continue;

			// the entry is read whole before the file is written, so a wrong password leaves no file
			var data = new MemoryStream();
			try
			{
				entry.ExtractWithPassword(data, password);
			}
			catch (BadPasswordException)
			{
				result = UNZIPRESPONSE.SPDZ_BADPASSWORD;
				if (Message(MSGID.OCERR_READERROR, entry.FileName + ": the password is missing or wrong"))
					return result;
				continue;
			}
			catch (Exception e)
			{
				result = UNZIPRESPONSE.SPDZ_READERROR;
				if (Message(MSGID.OCERR_READERROR, entry.FileName + ": " + e.Message))
					return result;
				continue;
			}

			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.WriteAllBytes(target, data.ToArray());
				File.SetLastWriteTime(target, entry.LastModified);
			}
			catch (Exception e)
			{
				result = UNZIPRESPONSE.SPDZ_WRITEERROR;
				if (Message(MSGID.OCERR_WRITEERROR, target + ": " + e.Message))
					return result;
				continue;
			}
			if (Status(entry.FileName, 100))
				return UNZIPRESPONSE.SPDZ_CANCELLED;
		}
		return result;
	}

	/// <summary>Reports an error to the message callback; true when the operation must stop.</summary>
	private bool Message(MSGID id, string text)
	{
		if (!MessageCallbackFlag || UnZipMessageCallback == null)
			return true;

		string second = string.Empty;
		int returnCode = Convert.ToInt32(OCRESPONSE.OCR_ABORTOPERATION);
		UnZipMessageCallback(id, 0, 0, 0, ref text, ref second, ref returnCode);
		return returnCode == Convert.ToInt32(OCRESPONSE.OCR_ABORTOPERATION);
	}

	/// <summary>Reports an item's progress; true when the callback cancels.</summary>
	private bool Status(string item, int percent)
	{
		if (!MinorStatusFlag || UnZipMinorStatus == null)
			return false;

		int cancel = 0;
		UnZipMinorStatus(item, percent, ref cancel);
		return cancel != 0;
	}
}
