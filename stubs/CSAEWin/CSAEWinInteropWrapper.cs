// Stand-in for LorlaVex.InteropWrappers.CSAEWin, the maker's wrapper around a native Windows
// S-record engine, which is not available here. It keeps memory images behind handles and reads and
// writes plain Motorola S-record files ("sr://<path>"). The compressed "srz://" form and the
// application CRC belong to the device's own formats, which nothing here describes: they answer
// with E_NOTIMPL. Return codes: 0 success, negative failure.
using System;
using System.Collections.Generic;
using System.IO;

namespace LorlaVex.InteropWrappers.CSAEWin
{
    public enum E_SAEEndian
    {
        BIG_ENDIAN,
        LITTLE_ENDIAN
    }

    public static class CSAEWinInteropWrapper
    {
        public const int S_OK = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_HANDLE = unchecked((int)0x80070006);
        public const int E_INVALIDARG = unchecked((int)0x80070057);

        private const string PlainScheme = "sr://";
        private const string CompressedScheme = "srz://";

        private static readonly Dictionary<IntPtr, SRecordImage> images = new Dictionary<IntPtr, SRecordImage>();
        private static int lastHandle;

        /// <summary>
        /// Reads an S-record file; IntPtr.Zero when the URI, the file or a record is not valid.
        /// </summary>
        public static IntPtr CSAEOpen(string uri)
        {
            string path;
            if (ParseUri(uri, out path) != S_OK)
            {
                return IntPtr.Zero;
            }
            try
            {
                return Add(SRecordImage.Read(path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Starts an empty image; the URI only names it, the file is given again to CSAEWrite.
        /// </summary>
        public static IntPtr CSAENew(string uri)
        {
            string path;
            return ParseUri(uri, out path) == S_OK ? Add(new SRecordImage()) : IntPtr.Zero;
        }

        public static int CSAEWrite(IntPtr handle, string uri)
        {
            SRecordImage image;
            string path;
            int result = Find(handle, out image);
            if (result == S_OK)
            {
                result = ParseUri(uri, out path);
                if (result == S_OK)
                {
                    try
                    {
                        image.Write(path);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        result = E_FAIL;
                    }
                }
            }
            return result;
        }

        public static int CSAEClose(IntPtr handle)
        {
            lock (images)
            {
                return images.Remove(handle) ? S_OK : E_HANDLE;
            }
        }

        /// <summary>
        /// Copies length bytes of data into the image at address; pageSize is the number of data
        /// bytes per record when the image is written.
        /// </summary>
        public static int CSAEInsertFlatBinaryImage(IntPtr handle, uint address, byte pageSize, byte[] data, uint length)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            if (result != S_OK)
            {
                return result;
            }
            if (data == null || length > data.Length || (ulong)address + length > 0x100000000ul)
            {
                return E_INVALIDARG;
            }
            if (pageSize > 0)
            {
                image.RecordLength = pageSize;
            }
            for (uint i = 0; i < length; i++)
            {
                image.Set(address + i, data[i]);
            }
            return S_OK;
        }

        public static int CSAESetTargetEndian(IntPtr handle, E_SAEEndian endian)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            if (result == S_OK)
            {
                image.Endian = endian;
            }
            return result;
        }

        /// <summary>
        /// Reads a 32-bit word in the target byte order; fails when a byte is not in the image.
        /// </summary>
        public static int CSAEReadData_uint32_T(IntPtr handle, uint address, ref uint value)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            if (result != S_OK)
            {
                return result;
            }
            uint word = 0;
            for (uint i = 0; i < 4; i++)
            {
                byte b;
                if ((ulong)address + i > UInt32.MaxValue || !image.TryGet(address + i, out b))
                {
                    return E_FAIL;
                }
                word |= (uint)b << (int)(8 * (image.Endian == E_SAEEndian.BIG_ENDIAN ? 3 - i : i));
            }
            value = word;
            return S_OK;
        }

        /// <summary>
        /// Writes a 32-bit word in the target byte order over bytes the image already holds; fails
        /// when one of the four bytes is not in the image.
        /// </summary>
        public static int CSAEWriteData_uint32_T(IntPtr handle, uint address, uint value)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            if (result != S_OK)
            {
                return result;
            }
            for (uint i = 0; i < 4; i++)
            {
                byte b;
                if ((ulong)address + i > UInt32.MaxValue || !image.TryGet(address + i, out b))
                {
                    return E_FAIL;
                }
            }
            for (uint i = 0; i < 4; i++)
            {
                image.Set(address + i, (byte)(value >> (int)(8 * (image.Endian == E_SAEEndian.BIG_ENDIAN ? 3 - i : i))));
            }
            return S_OK;
        }

        public static int CSAEGetHeaderValidFlags(IntPtr handle, out uint flags)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            flags = result == S_OK ? image.HeaderValidFlags : 0;
            return result;
        }

        public static int CSAESetHeaderValidFlags(IntPtr handle, uint flags)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            if (result == S_OK)
            {
                image.HeaderValidFlags = flags;
            }
            return result;
        }

        /// <summary>
        /// The application CRC layout is the device's own and not described here.
        /// </summary>
        public static int CSAECalculateApplicationCRC(IntPtr handle, uint fill)
        {
            SRecordImage image;
            int result = Find(handle, out image);
            return result == S_OK ? E_NOTIMPL : result;
        }

        internal static SRecordImage Image(IntPtr handle)
        {
            SRecordImage image;
            Find(handle, out image);
            return image;
        }

        private static int ParseUri(string uri, out string path)
        {
            path = null;
            if (uri != null && uri.StartsWith(PlainScheme, StringComparison.OrdinalIgnoreCase))
            {
                path = uri.Substring(PlainScheme.Length);
                return path.Length > 0 ? S_OK : E_INVALIDARG;
            }
            return uri != null && uri.StartsWith(CompressedScheme, StringComparison.OrdinalIgnoreCase) ? E_NOTIMPL : E_INVALIDARG;
        }

        private static IntPtr Add(SRecordImage image)
        {
            lock (images)
            {
                IntPtr handle = new IntPtr(++lastHandle);
                images.Add(handle, image);
                return handle;
            }
        }

        private static int Find(IntPtr handle, out SRecordImage image)
        {
            lock (images)
            {
                return images.TryGetValue(handle, out image) ? S_OK : E_HANDLE;
            }
        }
    }
}
