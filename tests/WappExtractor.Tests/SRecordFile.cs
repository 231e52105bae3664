using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NUnit.Framework;

namespace DeveloperTools.Tests
{
    /// <summary>
    /// Reads and writes the data bytes of Motorola S-record files for the tests.
    /// </summary>
    public static class SRecordFile
    {
        /// <summary>The data bytes by address; every record's checksum must hold.</summary>
        public static SortedDictionary<uint, byte> Read(string path)
        {
            var memory = new SortedDictionary<uint, byte>();
            foreach (string line in File.ReadAllLines(path))
            {
                // A line is 'S', a type digit, then hex pairs. bytes[0] is the count and the last
                // byte is the checksum.
                byte[] bytes = new byte[(line.Length - 2) / 2];
                int sum = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Byte.Parse(line.Substring(2 + 2 * i, 2), NumberStyles.HexNumber);
                    sum += bytes[i];
                }
                // The checksum is the ones' complement of the sum of the other bytes, so all bytes
                // together sum to 0xFF modulo 256.
                Assert.AreEqual(0xFF, sum & 0xFF, "checksum of " + line);
                // Types 1, 2 and 3 carry 2, 3 and 4 address bytes. Every other type, S0 and S7
                // included, adds no data.
                int addressSize = line[1] - '0' + 1;
                if (addressSize < 2 || addressSize > 4)
                {
                    continue;
                }
                uint address = 0;
                for (int i = 1; i <= addressSize; i++)
                {
                    address = (address << 8) | bytes[i];
                }
                for (int i = addressSize + 1; i < bytes.Length - 1; i++)
                {
                    // Add throws on a duplicate address, so overlapping records fail the read.
                    memory.Add(address++, bytes[i]);
                }
            }
            return memory;
        }

        /// <summary>Writes S3 records of 16 bytes from each (address, data) pair.</summary>
        public static void Write(string path, params KeyValuePair<uint, byte[]>[] blocks)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (KeyValuePair<uint, byte[]> block in blocks)
                {
                    for (int offset = 0; offset < block.Value.Length; offset += 16)
                    {
                        // The last record of a block holds the remaining 1 to 16 bytes. An empty
                        // block writes no record.
                        int length = Math.Min(16, block.Value.Length - offset);
                        // The count covers 4 address bytes, the data and the checksum: 16 data
                        // bytes give 21 (0x15).
                        var bytes = new List<byte> { (byte)(length + 5) };
                        bytes.AddRange(BitConverter.GetBytes(block.Key + (uint)offset));
                        // BitConverter gives the low byte first on a little-endian host. Reversing
                        // puts the most significant byte first, as S3 records store it.
                        bytes.Reverse(1, 4);
                        bytes.AddRange(new ArraySegment<byte>(block.Value, offset, length));
                        int sum = 0;
                        bytes.ForEach(b => sum += b);
                        // Keeps the low 8 bits of the complement, e.g. sum 0x105 gives 0xFA.
                        bytes.Add((byte)~sum);
                        writer.WriteLine("S3" + BitConverter.ToString(bytes.ToArray()).Replace("-", ""));
                    }
                }
                // S7 end record with start address 0: count 0x05, complement of 0x05 is 0xFA.
                writer.WriteLine("S70500000000FA");
            }
        }

        public static KeyValuePair<uint, byte[]> Block(uint address, params byte[] data)
        {
            return new KeyValuePair<uint, byte[]>(address, data);
        }
    }
}
