/*
 * Builds COFF2 test-file pieces as byte arrays in host byte order through BitConverter: 16-bit
 * word lists, 18-byte symbol and auxiliary entries, and section headers, which callers join
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeveloperTools.Tests
{
    /// <summary>
    /// Pieces of a TI COFF2 object file written byte by byte (binutils here has no TI COFF target).
    /// </summary>
    public static class CoffImage
    {
        public static byte[] Words(params int[] values)
        {
            // Each value is cut to a short, giving two bytes; 0x10000 becomes 00 00.
            return values.SelectMany(v => BitConverter.GetBytes((short)v)).ToArray();
        }

        /// <summary>
        /// An 18-byte symbol; a null name points at offset 4 of the string table.
        /// </summary>
        public static byte[] Symbol(string name, int value, short section, short type, byte storageClass, byte auxCount)
        {
            var entry = new byte[18];
            if (name == null)
            {
                // Bytes 0-3 stay zero and bytes 4-7 hold the string-table offset.
                BitConverter.GetBytes(4).CopyTo(entry, 4);
            }
            else
            {
                // Names must fit eight bytes, since later fields overwrite bytes 8 onward.
                Encoding.ASCII.GetBytes(name).CopyTo(entry, 0);
            }

            BitConverter.GetBytes(value).CopyTo(entry, 8);
            BitConverter.GetBytes(section).CopyTo(entry, 12);
            BitConverter.GetBytes(type).CopyTo(entry, 14);
            entry[16] = storageClass;
            entry[17] = auxCount;
            return entry;
        }

        public static byte[] Aux(byte[] content)
        {
            var entry = new byte[18];
            // Shorter content is zero-padded; content over 18 bytes throws.
            content.CopyTo(entry, 0);
            return entry;
        }

        public static byte[] SectionHeader(string name, int address, int sizeInWords, int dataOffset, int flags)
        {
            var header = new List<byte>();
            header.AddRange(Encoding.ASCII.GetBytes(name.PadRight(8, '\0')));
            // Address fills two fields, then nine 4-byte fields plus name and trailing words make
            // 48 bytes.
            foreach (int field in new[] { address, address, sizeInWords, dataOffset, 0, 0, 0, 0, flags })
            {
                header.AddRange(BitConverter.GetBytes(field));
            }

            header.AddRange(Words(0, 0));
            return header.ToArray();
        }
    }
}
