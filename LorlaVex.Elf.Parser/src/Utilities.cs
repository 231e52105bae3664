using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// Reading helpers for the ELF and DWARF readers.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Reads a packed structure from the stream; each field's bytes are reversed when the
        /// file's byte order differs from this machine's.
        /// </summary>
        public static T ReadStruct<T>(BinaryReader binaryReader, bool isBigEndian) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = binaryReader.ReadBytes(size);
            if (bytes.Length < size)
            {
                throw new EndOfStreamException(String.Format("Unable to read {0} ({1} bytes)", typeof(T).Name, size));
            }

            if (isBigEndian == BitConverter.IsLittleEndian)
            {
                foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    int offset = Marshal.OffsetOf(typeof(T), field.Name).ToInt32();
                    Array.Reverse(bytes, offset, Marshal.SizeOf(field.FieldType));
                }
            }

            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Reads a zero-terminated string; the end of the stream also ends it.
        /// </summary>
        public static string ReadString(BinaryReader binaryReader)
        {
            List<byte> bytes = new List<byte>();
            while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
            {
                byte b = binaryReader.ReadByte();
                if (b == 0)
                {
                    break;
                }
                bytes.Add(b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
