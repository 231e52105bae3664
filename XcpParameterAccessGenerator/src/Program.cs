/*
 * Builds a compact parameter access table inside an application image. Main parses switches into
 * Options, loads the XML vardec description and opens the S-record image, then turns each readable
 * vardec into a byte range with read and write access levels. Overlapping ranges are folded
 * together keyed by start address, keeping the highest levels, and touching ranges with equal
 * levels are then joined. The result is written as pairs of 32-bit words at a named configuration
 * vardec, its count goes to a second vardec, the CRC is optionally recomputed, and the image is
 * saved over its input.
 */
using LorlaVex.InteropWrappers.CSAEWin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LorlaVex.TDB.DataModel;

namespace Obtanix
{
    /// <summary>
    /// Treats any two ranges that share a byte as equal and orders the rest by start, so a binary
    /// search over sorted, non-overlapping ranges finds one that overlaps a new range. For example,
    /// 0x100 with length 8 covers 0x100 to 0x107, so a range starting at 0x104 compares equal,
    /// while one starting at 0x108 sorts after it.
    /// </summary>
    class ParameterRangeComparer : IComparer<ParameterAccessEntry>
    {
        public int Compare(ParameterAccessEntry first, ParameterAccessEntry second)
        {
            //Indicate that two members are equal (return 0) if their range in bytes overlap.

            if (first.Start <= second.Start &&
                first.Start + first.Length - 1 >= second.Start) return 0;

            if (second.Start < first.Start &&
                second.Start + second.Length - 1 >= first.Start) return 0;

            return first.Start.CompareTo(second.Start);
        }
    }

    /// <summary>
    /// A byte range of target memory, from Start up to Start + Length, with the levels needed to
    /// read and write it. Reference keeps the vardec it was built from, for naming in overlap
    /// warnings.
    /// </summary>
    class ParameterAccessEntry
    {
        public uint Start;
        public uint Length;
        public byte ReadAccess;
        public byte WriteAccess;

        public VarDec Reference;

        /// <summary>
        /// True only when nextEntry begins at the byte right after this one ends and both levels
        /// match, such as 0x100 with length 4 followed by 0x104.
        /// </summary>
        public bool CanMerge(ParameterAccessEntry nextEntry)
        {
            return this.Start + this.Length == nextEntry.Start &&
                this.ReadAccess == nextEntry.ReadAccess &&
                this.WriteAccess == nextEntry.WriteAccess;
        }
        /// <summary>
        /// Only extends Length, so it relies on CanMerge having confirmed that nextEntry starts
        /// where this one ends.
        /// </summary>
        public void Merge(ParameterAccessEntry nextEntry)
        {
            this.Length += nextEntry.Length;
        }

        public ParameterAccessEntry()
        {

        }

        public ParameterAccessEntry(VarDec vardec)
        {
            this.Start = vardec.OnlineAddress;
            this.Length = ParameterAccessEntry.VarDecSizeInBytes(vardec);

            //describe matrix handling.  each matrix is considered a single vardec 
            //and each composite column is written as a separate vardec.  The row header
            //is not examined at all for online access, so we need to check writes to the matrix
            //to see if we need to grab the row header too.  for matrices
            //we'll check the type = matrix|ndarray AND structure name ends with ".data" AND rowcol > 1

            if ((vardec.Class == ClassID.Matrix || vardec.Class == ClassID.NDArray) && 
                vardec.Struct.EndsWith(".data") && vardec.ColLen > 1 && vardec.RowLen > 1)
            {
                // For example, a 3×4 Uint16 data matrix at 0x2000 (24 bytes) becomes 0x1FFC with
                // length 28, so the four bytes before the data get the same access levels.
                this.Start -= 4;
                this.Length += 4;
            }

            ParameterAccessEntry.CalculateAccessLevels(vardec.Access, 
                out this.ReadAccess, out this.WriteAccess);

            this.Reference = vardec;
        }

        /// <summary>
        /// The access string is split on spaces into one token per level. The read level is the
        /// position of the first token containing "R", and the write level is the first token
        /// containing "W" at or after it, each plus one when levels are one-justified. "- R RW"
        /// gives read 2 and write 3, or 1 and 2 with -useLevelZero. A level never found stays 255,
        /// and a "W" before any "R" is ignored.
        /// </summary>
        static void CalculateAccessLevels(string access, out byte readAccess, out byte writeAccess)
        {
            bool readFound = false;
            bool writeFound = false;
            readAccess = 255;
            writeAccess = 255;

            string[] tokens = access.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < tokens.Length; i++)
            {
                if (!readFound && tokens[i].Contains("R"))
                {
                    readAccess = (byte)((Options.AccessLevelsOneJustified) ? i + 1 : i);
                    readFound = true;
                }
                if (readFound && !writeFound && tokens[i].Contains("W"))
                {
                    writeAccess = (byte)((Options.AccessLevelsOneJustified) ? i + 1 : i);
                    writeFound = true;
                }
            }
        }

        /// <summary>
        /// The element count depends on the class: rows times columns for matrix, n-d array and
        /// enum, the text length for text, the ordinal-array length for lookup tables and ordinal
        /// arrays, and 1 otherwise. It is multiplied by the element size in long before the cast,
        /// so a 3×4 Uint16 matrix gives 12 × 2 = 24 bytes.
        /// </summary>
        static uint VarDecSizeInBytes(VarDec source)
        {
            int elementCount = 1;
            switch (source.Class)
            {
                case ClassID.Matrix:
                case ClassID.NDArray:
                case ClassID.Enum:
                    elementCount = source.RowLen * source.ColLen;
                    break;
                case ClassID.Text:
                    elementCount = source.TextLen;
                    break;
                case ClassID.LookupTable:
                case ClassID.OrdArray:
                    elementCount = source.OrdArrayLen;
                    break;
            }
            return (uint)((long)elementCount * ParameterAccessEntry.VarDecElementSize(source.Type));
        }

        /// <summary>
        /// Bytes per element by type; any type not listed counts as 1 byte.
        /// </summary>
        static uint VarDecElementSize(TypeID type)
        {
            uint size = 1;
            switch (type)
            {
                case TypeID.Bool:
                case TypeID.Uint8:
                case TypeID.Character:
                    size = 1;
                    break;
                case TypeID.Uint16:
                case TypeID.Fixed16:
                    size = 2;
                    break;
                case TypeID.Uint24:
                    size = 3;
                    break;
                case TypeID.Uint32:
                case TypeID.Fixed:
                case TypeID.Float:
                    size = 4;
                    break;
                case TypeID.Float64:
                    size = 8;
                    break;
            }

            return size;
        }
    }

    class Program
    {
        /// <summary>
        /// Exit code 1 marks missing or unusable inputs and 2 marks failures in building or writing
        /// the table; help and a completed run leave it at 0.
        /// </summary>
        static void Main(string[] args)
        {
            // Environment.CommandLine includes the program path, which Parse separates off before
            // reading switches.
            CommandLineParser parser = new CommandLineParser(Environment.CommandLine);
            // Lets "-APP" or "-M" match the registered names; each handler receives the text after
            // its switch with quotes removed.
            parser.CaseInsensitive = true;
            parser.AddSwitch("m", delegate(string @switch, string value)
            {
                Options.MotoTuneXmlPath = value;
            });
            parser.AddSwitch("app", delegate(string @switch, string value)
            {
                Options.ApplicationMemoryPath = value;
            });
            // The last three are flags, so any text after them is passed in and ignored.
            parser.AddSwitch("useLevelZero", delegate(string @switch, string value)
            {
                Options.AccessLevelsOneJustified = false;
            });
            parser.AddSwitch("appcrc", delegate(string @switch, string value)
            {
                Options.CalculateAppCrc = true;
            });
            parser.AddSwitch("LittleEndian", delegate(string @switch, string value)
            {
                Options.IsBigEndian = false;
            });
            
            parser.Parse();

            // Help is detected only as these exact unrecognized texts, so "-HELP", "/help" or
            // "-help x" do not show it.
            if (parser.UnrecognizedSwitches.Contains("-?") || 
                parser.UnrecognizedSwitches.Contains("-help"))
            {
                ShowUsage();
                return;
            }
            if (string.IsNullOrEmpty(Options.ApplicationMemoryPath))
            {
                ShowUsage();
                Console.Error.WriteLine("\nPlease provide a valid application memory image file path.\n");
                Environment.ExitCode = 0x01;
                return;
            }
            // An empty path prints the usage first, but a path that does not exist prints only the
            // error.
            if (!File.Exists(Options.ApplicationMemoryPath))
            {
                Console.Error.WriteLine("{0} does not exist", Options.ApplicationMemoryPath);
                Environment.ExitCode = 0x01;
                return;
            }
            if (string.IsNullOrEmpty(Options.MotoTuneXmlPath))
            {
                ShowUsage();
                Console.Error.WriteLine("\nPlease provide a valid MotoTuneDLL path.\n");
                Environment.ExitCode = 0x01;
                return;
            }
            if (!File.Exists(Options.MotoTuneXmlPath))
            {
                Console.Error.WriteLine("{0} does not exist", Options.MotoTuneXmlPath);
                Environment.ExitCode = 0x01;
                return;
            }

            MotoTuneDll parameterSpec = null;
            try
            {
                // Any exception while loading the XML is reported with its message and exit code
                // 1.
                parameterSpec = MotoTuneDll.Load(Options.MotoTuneXmlPath);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("\nFailed to load MotoTuneDLL xml format: " + ex.Message);
                Environment.ExitCode = 0x01;
                return;
            }


            //ok, open the SuperXNApp file
            string extension = Path.GetExtension(Options.ApplicationMemoryPath).ToLower();
            string scheme = (extension == ".srz") ? "srz://" : "sr://";
            IntPtr sae = CSAEWinInteropWrapper.CSAEOpen(scheme + 
                Options.ApplicationMemoryPath);

            // A zero handle means the image could not be opened.
            if (sae == IntPtr.Zero)
            {
                Console.Error.WriteLine("\nFailed to read application memory file.\n");
                Environment.ExitCode = 0x01;
                return;
            }

            uint headerFlags;
            // Header flags are read before anything is written, so their state at opening can be
            // restored before saving.
            CSAEWinInteropWrapper.CSAEGetHeaderValidFlags(sae, out headerFlags);

            bool hdrValid = headerFlags != 0;

            // The byte order is set before any data is read from or written to the image.
            CSAEWinInteropWrapper.CSAESetTargetEndian(sae, (Options.IsBigEndian) ?
                E_SAEEndian.BIG_ENDIAN : E_SAEEndian.LITTLE_ENDIAN);


            if (parameterSpec.VarDecs == null || parameterSpec.VarDecs.Length == 0)
            {
                Console.Error.WriteLine("\nSupplied MotoTuneDLL xml file has no VarDecs.\n");
                Environment.ExitCode = 0x01;
                return;
            }
            // This starting value is only what is passed by reference to the capacity read below,
            // which replaces it.
            uint vardecFill = (uint)parameterSpec.VarDecs.Length;

            SortedDictionary<uint, ParameterAccessEntry> ranges = new SortedDictionary<uint, ParameterAccessEntry>();

            VarDec config = null;
            VarDec configMaxEntries = null;
            // The two configuration names are checked before the read filter, so those vardecs are
            // found even without "R" access; with duplicate names, the last one wins.
            foreach (VarDec vd in parameterSpec.VarDecs)
            {
                if (vd.Name == Options.ParameterAccessConfigName) config = vd;
                if (vd.Name == Options.ParameterAccessConfigMaxEntriesName) configMaxEntries = vd;

                // Only vardecs with a capital "R" somewhere in their access string get a range.
                if (!vd.Access.Contains("R")) continue;

                ParameterAccessEntry entry = new ParameterAccessEntry(vd);

                if (ranges.ContainsKey(entry.Start))
                {
                    // Same start address: the larger length and the higher of each level are kept,
                    // then StoreWidened folds in any other stored range that the longer range now
                    // overlaps.
                    ParameterAccessEntry existing = ranges[entry.Start];

                    //if the lengths are conflicting, take the biggest
                    if (existing.Length != entry.Length && existing.Length < entry.Length)
                        existing.Length = entry.Length;

                    //inconsistent access?  take the highest levels
                    if (existing.ReadAccess != entry.ReadAccess ||
                        existing.WriteAccess != entry.WriteAccess)
                    {
                        Console.Out.WriteLine("Warning: the VarDec named \"{0}\" and the vardec named \"{1}\" overlap in address and " + 
                            "have differing access. The highest access levels are being used", vd.Name, existing.Reference.Name);
                        existing.ReadAccess = (existing.ReadAccess > entry.ReadAccess) ? existing.ReadAccess : 
                            entry.ReadAccess;
                        existing.WriteAccess = (existing.WriteAccess > entry.WriteAccess) ? existing.WriteAccess :
                            entry.WriteAccess;
                    }
                    StoreWidened(ranges, existing);
                }
                else
                {
                    //search through the existing list to see if this entry already exists as
                    //part of a range start and end.
                    ParameterAccessEntry[] allranges = new ParameterAccessEntry[ranges.Count];
                    ranges.Values.CopyTo(allranges, 0);

                    // SortedDictionary yields values in key order, and StoreWidened keeps stored
                    // ranges apart, so this snapshot is sorted. The comparer's overlap-as-equal
                    // rule lets the search return an overlapping range, or a negative index when
                    // there is none.
                    int index = Array.BinarySearch(allranges, entry, new ParameterRangeComparer());

                    if (index >= 0)
                    {
                        ParameterAccessEntry existing = allranges[index];

                        // A stored range that overlaps only partly is stretched to cover the union
                        // of the two ranges, and one that the new range covers takes its bounds;
                        // when the new range lies entirely inside, the stored range is left as is.
                        if (existing.Start < entry.Start &&
                            existing.Start + existing.Length < entry.Start + entry.Length)
                        {
                            // For example, stored 0x100 with length 8 and new 0x104 with length 8
                            // give length 12, covering 0x100 to 0x10B.
                            existing.Length += (entry.Start + entry.Length) - 
                                (existing.Start + existing.Length);
                        }
                        else if (entry.Start < existing.Start &&
                            existing.Start + existing.Length > entry.Start + entry.Length)
                        {
                            // For example, stored 0x104 with length 8 and new 0x100 with length 8
                            // become start 0x100 with length 12.
                            existing.Length += existing.Start - entry.Start;
                            existing.Start = entry.Start;
                        }
                        else if (entry.Start < existing.Start)
                        {
                            // The new range starts earlier and ends at or past the stored end, so
                            // its bounds replace the stored ones.
                            existing.Start = entry.Start;
                            existing.Length = entry.Length;
                        }

                        //check the access levels here and use the highest
                        if (existing.ReadAccess != entry.ReadAccess ||
                            existing.WriteAccess != entry.WriteAccess)
                        {
                            Console.Out.WriteLine("Warning: the VarDec named \"{0}\" overlaps with \"{1}\" and " +
                                "the highest access levels are being used", vd.Name, allranges[index].Reference.Name);
                            existing.ReadAccess = (existing.ReadAccess > entry.ReadAccess) ? existing.ReadAccess :
                                entry.ReadAccess;
                            existing.WriteAccess = (existing.WriteAccess > entry.WriteAccess) ? existing.WriteAccess :
                                entry.WriteAccess;
                        }
                        // The start may have moved, so the range is taken out from under its old
                        // key and stored under the new one, absorbing any neighbour it now
                        // reaches.
                        StoreWidened(ranges, existing);
                    }
                    else
                    {
                        // No stored range overlaps, so the entry is stored as is under its start.
                        ranges.Add(entry.Start, entry);
                    }
                }
            }

            // Both configuration vardecs must exist with a nonzero address; otherwise nothing is
            // written and the exit code is 2.
            if (config == null)
            {
                Console.Error.Write("ERROR: A required VarDec by the name of \"{0}\" was not found.\n",
                    Options.ParameterAccessConfigName);
                Environment.ExitCode = 2;
                return;
            }
            if (config.OnlineAddress == 0)
            {
                Console.Error.Write("ERROR: The address of the required VarDec named \"{0}\" cannot be zero.\n",
                    Options.ParameterAccessConfigName);
                Environment.ExitCode = 2;
                return;
            }

            if (configMaxEntries == null)
            {
                Console.Error.Write("ERROR: A required VarDec by the name of \"{0}\" was not found.\n",
                    Options.ParameterAccessConfigMaxEntriesName);
                Environment.ExitCode = 2;
                return;
            }
            if (configMaxEntries.OnlineAddress == 0)
            {
                Console.Error.Write("ERROR: The address of the required VarDec named \"{0}\" cannot be zero.\n",
                    Options.ParameterAccessConfigMaxEntriesName);
                Environment.ExitCode = 2;
                return;
            }


            // The snapshot is in ascending start order, and ranges is emptied to be refilled with
            // the joined entries.
            ParameterAccessEntry[] mergeRange = new ParameterAccessEntry[ranges.Count];
            ranges.Values.CopyTo(mergeRange, 0);
            ranges.Clear();

            //now gather the ranges together into a compact eight-byte start,length,access8,4bits for read and 4 for write
            for (uint i = 0, j = 1; i < mergeRange.Length; j++)
            {
                // For example, 0x100 length 4 and 0x104 length 4 with equal levels, followed by
                // 0x108 length 2 with another write level, give 0x100 length 8 and then 0x108
                // length 2.
                while (j < mergeRange.Length && mergeRange[i].CanMerge(mergeRange[j]))
                {
                    mergeRange[i].Merge(mergeRange[j++]);
                }
                ranges.Add(mergeRange[i].Start, mergeRange[i]);
                // i jumps to the first entry not merged, and the loop's j++ then sets j to the
                // entry after it.
                i = j;
            }

            //now get the number of entries allocated
            if (CSAEWinInteropWrapper.CSAEReadData_uint32_T(sae, configMaxEntries.OnlineAddress, 
                    ref vardecFill) < 0)
            {
                Console.Error.Write("ERROR: Failure while reading address 0x{0:X8} in \"{1}\".\n", 
                    configMaxEntries.OnlineAddress, Path.GetFileName(Options.ApplicationMemoryPath));
                Environment.ExitCode = 2;
                return;
            }

            // The value read from the count vardec is the table's capacity in entries; more joined
            // ranges than that stops with exit code 2 before anything is written.
            if (ranges.Count > vardecFill)
            {
                Console.Error.Write("ERROR: Insufficient storage allocated to \"{0}\". At least {1} entries are needed.\n", 
                    Options.ParameterAccessConfigName, ranges.Count);
                Environment.ExitCode = 2;
                return;
            }
            // From here the same variable holds the number of entries actually written, which is
            // stored back to the count vardec after the table.
            vardecFill = (uint)ranges.Count;
            Console.Out.Write("The parameter access lookup table was reduced to {0} entries.\n", vardecFill);

            // Each entry takes eight bytes: the start word, then the packed length/access word.
            uint address = config.OnlineAddress;
           
            //write the ranges to the config vardec
            foreach (KeyValuePair<uint, ParameterAccessEntry> kvp in ranges)
            {

                ParameterAccessEntry range = kvp.Value;
                // A negative return means the write failed; any failure stops the run with exit
                // code 2 before the image is saved.
                if (CSAEWinInteropWrapper.CSAEWriteData_uint32_T(sae, address, range.Start) < 0)
                {
                    Console.Error.Write("ERROR: Failure while writing address 0x{0:X8} in \"{1}\".\n", 
                        address, Path.GetFileName(Options.ApplicationMemoryPath));
                    Environment.ExitCode = 2;
                    return;
                }
                address += 4;

                //Convert the Length/ReadAccess/WriteAccess into a 32-bit value (save memory)
                //  The 0xF mask on the two byte values indicates that if the value requested to be written is greater
                //  than 15, the value gets truncated to 15.  Also, that value will be interpreted as 255.

                uint lengthAccessWord;
                if (Options.IsBigEndian)
                {
                    // For example, read 2, write 3 and length 0x10 give 0x23000010; a level of 255
                    // is masked to 15. The length is ORed into the low bits, alongside the level
                    // nibbles.
                    lengthAccessWord = ((uint)(range.ReadAccess & 0xF) << 28) | ((uint)(range.WriteAccess & 0xF) << 24) | (range.Length);
                }
                else
                {
                    // The same range gives (0x10 << 8) | (3 << 4) | 2 = 0x1032, with the length in
                    // the upper 24 bits.
                    lengthAccessWord = ((range.Length) << 8) | ((uint)(range.WriteAccess & 0xF) << 4) | (uint)(range.ReadAccess & 0xF);
                }
                if (CSAEWinInteropWrapper.CSAEWriteData_uint32_T(sae, address, lengthAccessWord) < 0)
                {
                    Console.Error.Write("ERROR: Failure while writing address 0x{0:X8} in \"{1}\".\n",
                        address, Path.GetFileName(Options.ApplicationMemoryPath));
                    Environment.ExitCode = 2;
                    return;
                }
                address += 4;
            }

            // The count is written last, after every table entry.
            if (CSAEWinInteropWrapper.CSAEWriteData_uint32_T(sae, configMaxEntries.OnlineAddress, 
                vardecFill) < 0)
            {
                Console.Error.Write("ERROR: Failure while writing address 0x{0:X8} in \"{1}\".\n", 
                    configMaxEntries.OnlineAddress, Path.GetFileName(Options.ApplicationMemoryPath));
                Environment.ExitCode = 2;
                return;
            }

            //update the app CRC
            if (Options.CalculateAppCrc)
            {
                int result;
                // The CRC is recomputed after the table and count are written, so it covers the
                // changed memory; a negative result is reported in hex.
                if ((result = CSAEWinInteropWrapper.CSAECalculateApplicationCRC(sae, 0xFF)) < 0)
                {
                    Console.Error.Write("ERROR: Failed to updated application CRC values.  Received code \"0x{0:X8}\".\n", result);
                    Environment.ExitCode = 2;
                    return;
                }
            }

            if (!hdrValid)
            {
                // If the header had no valid flags when opened, they are set back to zero,
                // whatever the writes or CRC step set.
                CSAEWinInteropWrapper.CSAESetHeaderValidFlags(sae, 0);
            }

            // The image is written back to the path it was read from, with the same scheme.
            if (CSAEWinInteropWrapper.CSAEWrite(sae, scheme + Options.ApplicationMemoryPath) < 0)
            {
                Console.Error.Write("ERROR: Failed to save updated \"{0}\".\n", Path.GetFileName(Options.ApplicationMemoryPath));
                Environment.ExitCode = 2;
                return;
            }

            CSAEWinInteropWrapper.CSAEClose(sae);
        }


        /// <summary>
        /// Stores a widened range again under its start, folding in every other stored range it
        /// now overlaps (highest access levels kept), so the stored ranges stay apart and keyed by
        /// their starts.
        /// </summary>
        static void StoreWidened(SortedDictionary<uint, ParameterAccessEntry> ranges, ParameterAccessEntry widened)
        {
            // Iterating over a copy lets entries be removed inside the loop. The range itself
            // always passes the test, so its old key is removed even when its start has changed.
            foreach (KeyValuePair<uint, ParameterAccessEntry> kvp in ranges.ToArray())
            {
                ParameterAccessEntry other = kvp.Value;
                // Ranges that only touch do not compare equal, so they are left for the later join
                // step.
                if (other != widened && new ParameterRangeComparer().Compare(widened, other) != 0) continue;

                ranges.Remove(kvp.Key);
                // For example, folding 0x100 with length 12 into a widened 0x108 with length 8
                // gives start 0x100 and length 16.
                uint end = Math.Max(widened.Start + widened.Length, other.Start + other.Length);
                widened.Start = Math.Min(widened.Start, other.Start);
                widened.Length = end - widened.Start;
                widened.ReadAccess = Math.Max(widened.ReadAccess, other.ReadAccess);
                widened.WriteAccess = Math.Max(widened.WriteAccess, other.WriteAccess);
            }
            // Any stored entry keyed at the final start was either this range or one overlapping
            // it, and both were removed above, so Add meets no duplicate key.
            ranges.Add(widened.Start, widened);
        }

        /// <summary>
        /// Usage goes to standard output, while the error message printed after it goes to standard
        /// error.
        /// </summary>
        static void ShowUsage()
        {
            Console.Write(Options.Help);
        }
    }
}
