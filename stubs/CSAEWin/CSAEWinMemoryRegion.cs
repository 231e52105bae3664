// Stand-in for LorlaVex.InteropWrappers.CSAEWin (the maker's wrapper around a native Windows
// S-record engine, not available here): the memory-region view of an S-record image.
using System;
using System.Collections.Generic;

namespace LorlaVex.InteropWrappers.CSAEWin
{
    public class MemoryRegion
    {
        public MemoryRegion(uint startAddress, byte[] memoryData)
        {
            StartAddress = startAddress;
            MemoryData = memoryData;
        }

        public uint StartAddress { get; private set; }

        public byte[] MemoryData { get; private set; }

        public uint MemoryDataLength
        {
            get { return (uint)MemoryData.Length; }
        }
    }

    public static class CSAEWinMemoryRegion
    {
        /// <summary>
        /// Reads scheme + path and returns its contiguous regions keyed by start address. Gaps of
        /// up to gap bytes between runs are bridged and filled with 0xFF (erased memory). Returns
        /// null, with the reason on the error output, when the image cannot be read.
        /// </summary>
        public static SortedDictionary<uint, MemoryRegion> CSAEWinParseMemoryRegions(string scheme, string path, uint gap, out uint count)
        {
            count = 0;
            IntPtr handle = CSAEWinInteropWrapper.CSAEOpen(scheme + path);
            if (handle == IntPtr.Zero)
            {
                Console.Error.WriteLine("ERROR: Could not read the memory image {0}{1}.", scheme, path);
                return null;
            }

            SortedDictionary<uint, MemoryRegion> regions = new SortedDictionary<uint, MemoryRegion>();
            uint start = 0;
            List<byte> data = null;
            foreach (KeyValuePair<uint, List<byte>> run in CSAEWinInteropWrapper.Image(handle).Runs())
            {
                if (data != null && run.Key - (start + (uint)data.Count) <= gap)
                {
                    data.AddRange(FilledGap(run.Key - (start + (uint)data.Count)));
                }
                else
                {
                    if (data != null)
                    {
                        regions.Add(start, new MemoryRegion(start, data.ToArray()));
                    }
                    start = run.Key;
                    data = new List<byte>();
                }
                data.AddRange(run.Value);
            }
            if (data != null)
            {
                regions.Add(start, new MemoryRegion(start, data.ToArray()));
            }
            CSAEWinInteropWrapper.CSAEClose(handle);

            count = (uint)regions.Count;
            return regions;
        }

        private static byte[] FilledGap(uint length)
        {
            byte[] fill = new byte[length];
            for (int i = 0; i < fill.Length; i++)
            {
                fill[i] = 0xFF;
            }
            return fill;
        }
    }
}
