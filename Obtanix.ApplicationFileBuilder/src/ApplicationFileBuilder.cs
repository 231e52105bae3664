/*
 * Turns one or more S-Record text streams, or an SCP text file, into an application file written
 * through a FormattedStream. The S-Record constructor parses every stream at once: it shifts each
 * file's addresses by that file's hex offset, keeps the lowest start and highest end seen, and
 * stores the records in file order. BuildApplicationFile first reads the application id from the
 * object file and writes it as the sidIdentifier line. If _sRecords was filled, it then writes
 * product, begin, grouped write lines and end; otherwise it copies the SCP lines and closes that
 * stream. The caller owns the other streams.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Obtanix.Utility;

namespace Obtanix.ApplicationFileBuilder
{
	class ApplicationFileBuilder
	{
		public const string ApplicationFileExtension = ".wapp";
		/// <summary>
		/// Pads to at least eight uppercase hex digits; a wider value prints all its digits.
		/// </summary>
		const string HexadecimalFormat = "X8";
		const int CurrentFileFormatVersion = 1;

		/// <summary>
		/// Entries are paired by index with _addressOffsets.
		/// </summary>
		Stream [] _sRecordFileStreams;
		readonly ulong [] _addressOffsets;
		Stream _scpFileStream;
		readonly string _objectFilePath;
		/// <summary>
		/// Largest byte count one write line may hold, unless a single record is already larger.
		/// </summary>
		readonly ulong _inputBufferSize;
		readonly string _productId;
		readonly string _applicationIdParameterName;
		/// <summary>
		/// Left null by the SCP constructor, which is what makes BuildApplicationFile copy the SCP
		/// file instead.
		/// </summary>
		List<SRecord> _sRecords;

		/// <summary>
		/// Starts at the maximum so the first Math.Min takes the first record's address; with no
		/// records it stays there and prints as FFFFFFFFFFFFFFFF.
		/// </summary>
		ulong _beginAddress = UInt64.MaxValue;
		/// <summary>
		/// Exclusive end: the highest address plus data size across all records.
		/// </summary>
		ulong _endAddress;

		//this constructor does the processing to parse the S-Record files at this time
		public ApplicationFileBuilder(Stream [] sRecordFileStreams, string [] hexadecimalAddressOffsets, ulong inputBufferSize, 
			string productId, string objectFilePath, string applicationIdParameterName)
		{
			_sRecordFileStreams = sRecordFileStreams;
			_addressOffsets = new ulong [hexadecimalAddressOffsets.Length];

			// Some addresses need an offset to work properly
			for (int x = 0; x < (hexadecimalAddressOffsets.Length); x++ )
			{
				// Plain hex without a "0x" prefix, e.g. "1000" becomes 4096; invalid text throws
				// FormatException.
				_addressOffsets[x] = UInt64.Parse(hexadecimalAddressOffsets[x], System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			_objectFilePath = objectFilePath;
			_inputBufferSize = inputBufferSize;
			_productId = productId;
			_applicationIdParameterName = applicationIdParameterName;

			// Parsing here means a bad S-Record file fails before any output file is opened.
			ParseSRecordFiles();
		}

		//this constructor is used if an scp file is given, no additional processing at this time
		public ApplicationFileBuilder(Stream scpFileStream, string objectFilePath, string applicationIdParameterName)
		{
			_scpFileStream = scpFileStream;
			_objectFilePath = objectFilePath;
			_applicationIdParameterName = applicationIdParameterName;
		}

		public void BuildApplicationFile(Stream applicationFileStream)
		{
			// The extractor's constructor parses the object file and throws if no id is found, so
			// nothing has been written yet.
			ApplicationIdExtracter applicationIdExtracter = new ApplicationIdExtracter(_objectFilePath, _applicationIdParameterName);

			// The writer is flushed at the end but not closed, leaving the stream open for the
			// caller.
			StreamWriter applicationWriter = 
				new StreamWriter(CreateFormattedStream(applicationFileStream));

			applicationWriter.WriteLine(String.Format("sidIdentifier {0}", applicationIdExtracter.ApplicationId));

			// If s-record data was sent in, don't use the scp file (scp is optional)
			if (_sRecords != null)
			{
				applicationWriter.WriteLine(String.Format("product {0}", _productId));
				applicationWriter.WriteLine(String.Format("begin {0} {1}", _beginAddress.ToString(HexadecimalFormat), _endAddress.ToString(HexadecimalFormat)));

				WriteRecords(applicationWriter);
				applicationWriter.WriteLine("end");
			}

			//if s-rec file not used then use scp file directly
			else
			{
				WriteScpFile(applicationWriter);
			}

			applicationWriter.Flush();
		}

		/// <summary>
		/// Merges consecutive records into "write &lt;address&gt; &lt;decimal byte count&gt;
		/// &lt;hex bytes&gt;" lines. A group ends when the next record would push it past
		/// _inputBufferSize or does not start where the last record ended. Example with a buffer of
		/// 32 and 16-byte records at 0x1000, 0x1010 and 0x1020: the first two give "write 00001000
		/// 32 ...", and the third starts a new group because 32 + 16 &gt; 32.
		/// </summary>
		void WriteRecords(StreamWriter applicationWriter)
		{
			SRecord writtenSRecord = null;
			SRecord previousSRecord = null;
			ulong writtenSRecordSize = 0;
			string dataString = String.Empty;

			foreach (SRecord sRecord in _sRecords)
			{
				if (writtenSRecord == null)
				{
					writtenSRecord = sRecord;
					dataString = sRecord.DataAsString;
					writtenSRecordSize = writtenSRecord.DataSize;
				}

				else if (writtenSRecordSize + sRecord.DataSize > _inputBufferSize || 
					(previousSRecord != null && !previousSRecord.AddressesAreContiguous(sRecord)))
				{
					// Emits the finished group; the current record then becomes the first of the
					// next one.
					applicationWriter.WriteLine(String.Format("write {0} {1} {2}", writtenSRecord.AddressAsHexString, writtenSRecordSize, dataString));

					writtenSRecord = sRecord;
					dataString = sRecord.DataAsString;
					writtenSRecordSize = writtenSRecord.DataSize;
				}

				else
				{
					dataString += " " + sRecord.DataAsString;
					writtenSRecordSize += sRecord.DataSize;
				}

				// Contiguity is checked against the last record seen, not the group's first
				// record.
				previousSRecord = sRecord;
			}

			// Flushes the last pending group; if no records were parsed, there is none to write.
			if (writtenSRecord != null)
				applicationWriter.WriteLine(String.Format("write {0} {1} {2}", writtenSRecord.AddressAsHexString, writtenSRecordSize, dataString));
		}

		void WriteScpFile(StreamWriter applicationWriter)
		{
			// Rewinds so earlier reads of the stream do not matter; the stream must be seekable.
			_scpFileStream.Position = 0;
			StreamReader scpReader = new StreamReader(_scpFileStream);

			string scpLine = null;
			while ((scpLine = scpReader.ReadLine()) != null)
			{
				applicationWriter.WriteLine(scpLine);
			}

			scpReader = null; //delete object to clean up
			// After this the builder holds no SCP stream, so a second SCP build would fail.
			_scpFileStream.Close();
			_scpFileStream = null; //delete object to clean up since it's no longer needed
		}

		/// <summary>
		/// Records are not sorted, so grouping in WriteRecords follows the order of files and of
		/// lines within them.
		/// </summary>
		void ParseSRecordFiles()
		{
			_sRecords = new List<SRecord>();
			for (int x = 0; x < _sRecordFileStreams.Length; x++)
			{
				ParseSRecordFile(_sRecordFileStreams[x], _addressOffsets[x]);
			}
		}

		void ParseSRecordFile(Stream sRecordFileStream, ulong addressOffset)
		{
			sRecordFileStream.Position = 0;
			StreamReader sRecordReader = new StreamReader(sRecordFileStream);

			string sRecordLine = null; 
			while ((sRecordLine = sRecordReader.ReadLine()) != null)
			{
				SRecord sRecord;
				try
				{
					// Only ArgumentException is skipped, for lines that are not used records;
					// other parse errors propagate.
					sRecord = new SRecord(sRecordLine, addressOffset);
				}
				catch (ArgumentException)
				{
					continue;
				}

				_beginAddress = Math.Min(_beginAddress, sRecord.Address);
				// For example, a record at 0x2000 with 16 bytes moves the end to at least 0x2010.
				_endAddress = Math.Max(_endAddress, sRecord.Address + sRecord.DataSize);
				
				_sRecords.Add(sRecord);
			}

			sRecordReader = null; //delete to allow it to clean up
		}

		FormattedStream CreateFormattedStream(Stream applicationFileStream)
		{
			FormattedStream applicationFileFormattedStream = null;
			try
			{
				// A constructor failure is rethrown unchanged by the bare throw below.
				applicationFileFormattedStream = new FormattedStream(applicationFileStream, 
					FormattedStream.FormatTypes.Monarch, CurrentFileFormatVersion);
			}
			catch (Exception)
			{
				if (applicationFileFormattedStream != null)
				{
					try
					{
						applicationFileFormattedStream.Close();
						applicationFileFormattedStream = null;
					}
					catch{}
				}

				throw;
			}

			return applicationFileFormattedStream;
		}
	}
}
