/*
 * Builds an application file from a softboot S-Record stream and application S-Record streams.
 * Each stream is split into DataBlocks of contiguous bytes, with addresses taken as they appear in
 * the file. Only the softboot stream's first block is used; the application streams' blocks are
 * joined in stream order. Together with the SID id and platform ids they form a WAppFirmware,
 * which WAppDocument saves to the given stream. The caller owns and closes every stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.Firmware;

namespace Obtanix.ApplicationFileBuilder
{
	class SoftBootApplicationFileBuilder
	{
		public const string ApplicationFileExtension = ".wapp";
		const int CurrentFileFormatVersion = 2;

        Stream _softBootSRecordFileStream;
		readonly IEnumerable<Stream> _applicationSRecordFileStreams;
		readonly string _sidIdentifier;
		readonly IEnumerable<string> _platformIds;
		readonly string _filePath;

		public SoftBootApplicationFileBuilder(string filePath, Stream softBootSRecordFileStream, IEnumerable<Stream> applicationSRecordFileStreams, IEnumerable<string> platformIds, string sidIdentifier)
		{
			_filePath = filePath;
			_softBootSRecordFileStream = softBootSRecordFileStream;
            _applicationSRecordFileStreams = applicationSRecordFileStreams;
			_sidIdentifier = sidIdentifier;
			_platformIds = platformIds;
		}

		public void BuildApplicationFile(Stream applicationFileStream)
		{
			WAppFirmware.DataBlock[] softbootBlocks = GetDataBlocks(_softBootSRecordFileStream);

            // GetDataBlocks always returns at least one block, so index 0 exists even for a file
            // with no usable records.
            WAppFirmware.DataBlock softBootDataBlock = softbootBlocks[0];

            List<WAppFirmware.DataBlock> applicationDataBlocks = new List<WAppFirmware.DataBlock>();
			foreach (Stream applicationSRecordFileStream in _applicationSRecordFileStreams)
			{
                applicationDataBlocks.AddRange(GetDataBlocks(applicationSRecordFileStream));
			}

			WAppFirmware wAppFirmware = new WAppFirmware(_sidIdentifier, _platformIds, softBootDataBlock, applicationDataBlocks.ToArray());
			// The path is passed to the document, but the bytes go to applicationFileStream.
			WAppDocument wAppDocument = new WAppDocument(_filePath,wAppFirmware);
			wAppDocument.Save(applicationFileStream);
		}

		WAppFirmware.DataBlock[] GetDataBlocks(Stream sRecordFileStream)
		{
			// Rewinds so earlier reads do not matter; the stream must be seekable.
			sRecordFileStream.Position = 0;
			StreamReader sRecordReader = new StreamReader(sRecordFileStream);

            uint currentDataBlockAddress = 0;
            List<WAppFirmware.DataBlock> dataBlocks = new List<WAppFirmware.DataBlock>();

            List<byte> currentDataBlock = new List<byte>();
            SRecord previousRecord = null;
		    
            string sRecordLine = null;
			while ((sRecordLine = sRecordReader.ReadLine()) != null)
			{
				SRecord sRecord;
				try
				{
					// An offset of zero keeps the file's own addresses.
					sRecord = new SRecord(sRecordLine, 0);
				}
				catch (ArgumentException)
				{
					continue;
				}

                if (previousRecord == null)
                {
                    // In the default unchecked context, the cast keeps only the low 32 bits of the
                    // address.
                    currentDataBlockAddress = (uint)sRecord.Address;
                    currentDataBlock.AddRange(sRecord.DataAsBytes);
                    previousRecord = sRecord;
                }
                else if (previousRecord.AddressesAreContiguous(sRecord))
                {
                    // Unlike the other builder's write lines, a block has no size limit and grows
                    // as long as the records stay contiguous.
                    currentDataBlock.AddRange(sRecord.DataAsBytes);
                    previousRecord = sRecord;
                }
                else
                {   // Create DataBlock and start a new one
                    dataBlocks.Add(new WAppFirmware.DataBlock(currentDataBlockAddress, currentDataBlock.ToArray()));
                    currentDataBlock = new List<byte>();
                    currentDataBlock.AddRange(sRecord.DataAsBytes);
                    currentDataBlockAddress = (uint)sRecord.Address;
                    previousRecord = sRecord;
                }
			}

            // The list is never null, so this always adds a final block, empty at address 0 if no
            // records were parsed.
            if (currentDataBlock != null)
            {   // Create the last DataBlock
                dataBlocks.Add(new WAppFirmware.DataBlock(currentDataBlockAddress, currentDataBlock.ToArray()));
            }

			sRecordReader = null; //delete to allow it to clean up
            return dataBlocks.ToArray();
		}
	}
}
