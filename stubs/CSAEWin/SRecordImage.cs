// Stand-in for LorlaVex.InteropWrappers.CSAEWin (the maker's wrapper around a native Windows
// S-record engine, not available here): the memory image behind one handle, read from and written
// to Motorola S-record files (S0 header, S1/S2/S3 data, S5 count, S7/S8/S9 start address).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LorlaVex.InteropWrappers.CSAEWin
{
    internal class SRecordImage
    {
        private const int PageSize = 256;
        /// <summary>
        /// The largest data length one record can hold with a 4-byte address (the count byte covers
        /// address, data and checksum).
        /// </summary>
        private const int MaxRecordLength = 250;

        private class Page
        {
            public readonly byte[] Data = new byte[PageSize];
            public readonly bool[] Used = new bool[PageSize];
        }

        private readonly Dictionary<uint, Page> pages = new Dictionary<uint, Page>();

        public string Header;
        public uint StartAddress;
        public int RecordLength = 32;
        public E_SAEEndian Endian = E_SAEEndian.BIG_ENDIAN;
        /// <summary>
        /// The device's application header is not described here, so the flags are only kept for
        /// the handle's lifetime; an image read from a file starts with none set.
        /// </summary>
        public uint HeaderValidFlags;

        public void Set(uint address, byte value)
        {
            Page page;
            if (!pages.TryGetValue(address / PageSize, out page))
            {
                page = new Page();
                pages.Add(address / PageSize, page);
            }
            page.Data[address % PageSize] = value;
            page.Used[address % PageSize] = true;
        }

        public bool TryGet(uint address, out byte value)
        {
            Page page;
            value = 0xFF;
            if (!pages.TryGetValue(address / PageSize, out page) || !page.Used[address % PageSize])
            {
                return false;
            }
            value = page.Data[address % PageSize];
            return true;
        }

        /// <summary>
        /// The image's contiguous runs of bytes in ascending address order.
        /// </summary>
        public IEnumerable<KeyValuePair<uint, List<byte>>> Runs()
        {
            List<byte> run = null;
            uint runStart = 0;
            foreach (uint key in pages.Keys.OrderBy(k => k))
            {
                Page page = pages[key];
                for (uint i = 0; i < PageSize; i++)
                {
                    if (!page.Used[i])
                    {
                        continue;
                    }
                    uint address = key * PageSize + i;
                    if (run != null && runStart + (uint)run.Count != address)
                    {
                        yield return new KeyValuePair<uint, List<byte>>(runStart, run);
                        run = null;
                    }
                    if (run == null)
                    {
                        run = new List<byte>();
                        runStart = address;
                    }
                    run.Add(page.Data[i]);
                }
            }
            if (run != null)
            {
                yield return new KeyValuePair<uint, List<byte>>(runStart, run);
            }
        }

        public static SRecordImage Read(string path)
        {
            SRecordImage image = new SRecordImage();
            int lineNumber = 0;
            int longestRecord = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.Length < 4 || line.Length % 2 != 0 || line[0] != 'S' || line[1] < '0' || line[1] > '9' || line[1] == '4')
                {
                    throw new InvalidDataException(String.Format("{0}({1}): not an S-record", path, lineNumber));
                }
                byte[] bytes = new byte[(line.Length - 2) / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (!Byte.TryParse(line.Substring(2 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    {
                        throw new InvalidDataException(String.Format("{0}({1}): not hexadecimal", path, lineNumber));
                    }
                }
                int type = line[1] - '0';
                int addressSize = AddressSize(type);
                if (bytes[0] != bytes.Length - 1 || bytes.Length < addressSize + 2)
                {
                    throw new InvalidDataException(String.Format("{0}({1}): wrong byte count", path, lineNumber));
                }
                if (Checksum(bytes, bytes.Length - 1) != bytes[bytes.Length - 1])
                {
                    throw new InvalidDataException(String.Format("{0}({1}): wrong checksum", path, lineNumber));
                }
                uint address = 0;
                for (int i = 1; i <= addressSize; i++)
                {
                    address = (address << 8) | bytes[i];
                }
                int dataLength = bytes.Length - addressSize - 2;
                switch (type)
                {
                    case 0:
                        image.Header = Encoding.ASCII.GetString(bytes, 1 + addressSize, dataLength);
                        break;
                    case 1:
                    case 2:
                    case 3:
                        for (int i = 0; i < dataLength; i++)
                        {
                            image.Set(address + (uint)i, bytes[1 + addressSize + i]);
                        }
                        longestRecord = Math.Max(longestRecord, dataLength);
                        break;
                    case 7:
                    case 8:
                    case 9:
                        image.StartAddress = address;
                        break;
                }
            }
            if (longestRecord > 0)
            {
                image.RecordLength = longestRecord;
            }
            return image;
        }

        /// <summary>
        /// Writes the S0 header, the data in records that do not cross a multiple of RecordLength,
        /// the S5 count (up to 0xFFFF records) and the termination record. The address width is the
        /// narrowest one that holds every address.
        /// </summary>
        public void Write(string path)
        {
            List<KeyValuePair<uint, List<byte>>> runs = Runs().ToList();
            uint highest = StartAddress;
            foreach (KeyValuePair<uint, List<byte>> run in runs)
            {
                highest = Math.Max(highest, run.Key + (uint)run.Value.Count - 1);
            }
            int dataType = highest <= 0xFFFF ? 1 : highest <= 0xFFFFFF ? 2 : 3;
            int recordLength = Math.Max(1, Math.Min(RecordLength, MaxRecordLength));

            using (StreamWriter writer = new StreamWriter(path, false, Encoding.ASCII))
            {
                writer.NewLine = "\r\n";
                string header = Header ?? Path.GetFileName(path);
                writer.WriteLine(Record(0, 0, Encoding.ASCII.GetBytes(header), 0, Math.Min(header.Length, MaxRecordLength)));
                int count = 0;
                foreach (KeyValuePair<uint, List<byte>> run in runs)
                {
                    byte[] data = run.Value.ToArray();
                    int offset = 0;
                    while (offset < data.Length)
                    {
                        uint address = run.Key + (uint)offset;
                        int length = (int)Math.Min((long)data.Length - offset, recordLength - address % (uint)recordLength);
                        writer.WriteLine(Record(dataType, address, data, offset, length));
                        offset += length;
                        count++;
                    }
                }
                if (count <= 0xFFFF)
                {
                    writer.WriteLine(Record(5, (uint)count, new byte[0], 0, 0));
                }
                writer.WriteLine(Record(10 - dataType, StartAddress, new byte[0], 0, 0));
            }
        }

        private static int AddressSize(int type)
        {
            switch (type)
            {
                case 2:
                case 6:
                case 8:
                    return 3;
                case 3:
                case 7:
                    return 4;
                default:
                    return 2;
            }
        }

        private static byte Checksum(byte[] bytes, int length)
        {
            int sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += bytes[i];
            }
            return (byte)~sum;
        }

        private static string Record(int type, uint address, byte[] data, int offset, int length)
        {
            int addressSize = AddressSize(type);
            byte[] bytes = new byte[addressSize + length + 2];
            bytes[0] = (byte)(bytes.Length - 1);
            for (int i = 0; i < addressSize; i++)
            {
                bytes[addressSize - i] = (byte)(address >> (8 * i));
            }
            Array.Copy(data, offset, bytes, 1 + addressSize, length);
            bytes[bytes.Length - 1] = Checksum(bytes, bytes.Length - 1);
            return "S" + type + BitConverter.ToString(bytes).Replace("-", String.Empty);
        }
    }
}
