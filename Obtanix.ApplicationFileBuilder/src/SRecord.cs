/*
 * Parses one S-Record text line into its type, address, data bytes and checksum. Only types 1, 2
 * and 3 are accepted, and they differ only in address width. Any other type, or a line not
 * starting with "S", throws ArgumentException, which the builders use to skip the line. The
 * caller's offset is added to the address while parsing. Contiguity between records is judged by
 * address plus declared data size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obtanix.ApplicationFileBuilder
{
    class SRecord
	{
        enum RecordType
		{
			TwoByteAddress = 1,
			ThreeByteAddress = 2,
			FourByteAddress = 3
		}

        private const int CountPosition = 2;
        private const int CountSize = 2;
        private const int AddressPosition = 4;
        private const int ChecksumSize = 2;
        private const int HexadecimalDataSize = 2;

		readonly RecordType _recordType;
		readonly ulong _address;
		readonly string [] _data;
		readonly int _checksum;
		readonly int _dataSize;

		public SRecord(string recordString, ulong addressOffset)
		{
			if (!recordString.StartsWith("S"))
			{
				throw new ArgumentException("Not a record");
			}

			// A non-digit second character throws FormatException, which the builders do not
			// catch.
			int recordTypeValue = Int32.Parse(recordString[1].ToString());
			if (!Enum.IsDefined(typeof(RecordType), recordTypeValue))
			{
				throw new ArgumentException("Not a used record type");
			}
			_recordType = (RecordType)recordTypeValue;

			// The count byte covers address, data and checksum. Example: "S113..." has count 0x13
			// = 19 and a 2-byte address, giving 19 - 2 - 1 = 16 data bytes.
			_dataSize = Int32.Parse(recordString.Substring(CountPosition, CountSize), NumberStyles.AllowHexSpecifier) - AddressSizeInFile / 2 - 1;
			_address = UInt64.Parse(recordString.Substring(AddressPosition, AddressSizeInFile), NumberStyles.AllowHexSpecifier) + addressOffset;

			List<string> data = new List<string>();
			int dataPosition = AddressPosition + AddressSizeInFile;
			// The data pairs are counted from the line length, independent of _dataSize. A 16-byte
			// S1 line is 42 characters long, and its data runs from index 8 up to 40.
			for (; dataPosition < recordString.Length - ChecksumSize; dataPosition += HexadecimalDataSize)
			{
				data.Add(recordString.Substring(dataPosition, HexadecimalDataSize));
			}
			_data = data.ToArray();
			_checksum = Int32.Parse(recordString.Substring(dataPosition), NumberStyles.AllowHexSpecifier);
		}

		public string AddressAsHexString
		{
			get
			{
				return _address.ToString("X8");
			}
		}

		public ulong Address
		{
			get
			{
				return _address;
			}
		}

		public ulong DataSize
		{
			get
			{
				return (ulong)_dataSize;
			}
		}

		public string DataAsString
		{
			get
			{
				return String.Join(" ", _data);
			}
		}

		public byte[] DataAsBytes
		{
			get
			{
				// Each call builds a new array.
				return Array.ConvertAll<string, byte>(_data, delegate(string value)
				{
					return Byte.Parse(value, NumberStyles.AllowHexSpecifier);
				});
			}
		}

		public bool AddressesAreContiguous(SRecord other)
		{
			// For example, a 16-byte record at 0x1000 is contiguous with one at 0x1010.
			return _address + DataSize == other.Address;
		}

		/// <summary>
		/// Hex characters, twice the address width in bytes.
		/// </summary>
		int AddressSizeInFile
		{
			get
			{
				switch (_recordType)
				{
					case RecordType.TwoByteAddress:
						return 4;
					case RecordType.ThreeByteAddress:
						return 6;
					case RecordType.FourByteAddress:
						return 8;
					default:
						throw new ArgumentException("Invalid Record Type");
				}
			}
		}
	}
}
