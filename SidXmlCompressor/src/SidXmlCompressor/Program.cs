/*
 * Compresses an XML file into a headered gzip file, or restores it. Main registers the sid, o and
 * decompress switches with CommandLineParser, whose handlers fill the static Options fields during
 * Parse. It then reads the whole input into memory. Compress mode accepts input that begins with
 * an XML declaration (UTF-16 LE or UTF-8 with a byte order mark, or plain "<?xml "), and writes a
 * fixed 10-byte header followed by gzip data. Decompress mode checks that header and gunzips the
 * rest. Exit code 1 means the sid switch is missing, and 2 means the header or content was
 * rejected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Obtanix;

namespace SidXmlCompressor
{
    class Program
    {
        static void Main(string[] args)
        {
            // Environment.CommandLine is the raw line, including the executable path, which Parse
            // splits off itself; args is not used.
            CommandLineParser parser = new CommandLineParser(System.Environment.CommandLine);
            parser.CaseInsensitive = true;
            parser.AddSwitch(
                "sid",
                delegate(string @switch, string value)
                {
                    Options.SidPath = value;
                });
            parser.AddSwitch(
                "o",
                delegate(string @switch, string value)
                {
                    Options.OutputPath = value;
                });
            parser.AddSwitch(
                "decompress",
                delegate(string @switch, string value)
                {
                    Options.Decompress = true;
                });
            // Must follow every AddSwitch call, because handlers fire during Parse and that is
            // when the Options fields get set.
            parser.Parse();

            // Help switches are not registered, so they are found among the unrecognized ones. The
            // match is exact and case-sensitive.
            if (parser.UnrecognizedSwitches.Contains("-?") || parser.UnrecognizedSwitches.Contains("-help"))
            {
                // Help wins over all other switches and leaves the exit code at 0.
                ShowUsage();
                return;
            }
            else if (string.IsNullOrEmpty(Options.SidPath))
            {
                ShowUsage();
                Console.Error.WriteLine("\nERROR: An \"sid\" command line switch must be provided \n");
                Environment.ExitCode = 1;
                return;
            }

            if (string.IsNullOrEmpty(Options.OutputPath))
            {
                // The default output sits beside the input: for dir\a.sid, compress writes
                // dir\a_crypt.sid and decompress writes dir\a_xml.sid. For a bare file name the
                // directory part is empty, so the output lands in the current directory.
                Options.OutputPath = Path.Combine(Path.GetDirectoryName(Options.SidPath),
                    Path.GetFileNameWithoutExtension(Options.SidPath) + 
                    (Options.Decompress ? "_xml.sid" : "_crypt.sid"));
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();
            
            // Read entire file to memory
            MemoryStream memoryStream;
            int fileSizeBytes;
            using (FileStream filestream = File.OpenRead(Options.SidPath))
            {
                // The cast limits input to files under 2 GB.
                fileSizeBytes = (int)filestream.Length;
                // The capacity is preset to the file length so CopyTo fills the buffer without
                // regrowing it; the GetBuffer reads later rely on that buffer.
                memoryStream = new MemoryStream(fileSizeBytes);

                // Read the whole source file into the byte array.
                filestream.CopyTo(memoryStream);
                memoryStream.Position = 0;
            }

            if (Options.Decompress)
            {
                // GetBuffer exposes the stream's internal array without copying; fileSizeBytes,
                // not the array length, bounds the valid data.
                byte[] data = memoryStream.GetBuffer();

                // The 10-byte header written on compress must match exactly; a shorter file is
                // refused.
                if (data.Length >= 10 &&
                    data[0] == 0x16 &&
                    data[1] == 0x3A &&
                    data[2] == 0xB5 &&
                    data[3] == 0x1F &&
                    data[4] == 0xD4 &&
                    data[5] == 0x6D &&
                    data[6] == 0x59 &&
                    data[7] == 0xC2 &&
                    data[8] == 0x01 &&
                    data[9] == 0x00)
                {
                    FileStream stream = new FileStream(Options.OutputPath, FileMode.Create);
                    // The payload starts right after the header: for a 100-byte file the gzip
                    // reader sees bytes 10 through 99, which is 90 bytes.
                    GZipStream gzip = new GZipStream(
                        new MemoryStream(data, 10, fileSizeBytes - 10),
                        CompressionMode.Decompress, true);

                    // Data is copied in 1 MB chunks; a Read that returns 0 marks the end of the
                    // gzip data and ends the loop.
                    byte[] buffer = new byte[1024 * 1024];
                    int decompressBytes = 0;
                    try
                    {
                        do
                        {
                            decompressBytes = gzip.Read(buffer, 0, buffer.Length);
                            if (decompressBytes > 0)
                            {
                                stream.Write(buffer, 0, decompressBytes);
                            }
                        }
                        while (decompressBytes > 0);
                    }
                    catch
                    {
                        // A corrupt payload leaves no partial output file behind.
                        gzip.Close();
                        stream.Close();
                        File.Delete(Options.OutputPath);
                        // Rethrowing keeps the original exception, so the program ends with it
                        // after the cleanup.
                        throw;
                    }
                    gzip.Close();
                    stream.Close();
                }
                else
                {
                    Console.Error.WriteLine(
@"
ERROR: Failed to decompress due to unrecognizd file header
");
                    // Code 2 separates rejected content from the missing-argument case, which uses
                    // code 1.
                    Environment.ExitCode = 2;
                }
            }
            else if (IsXmlUtf16ByteMarker(memoryStream) ||
                IsXmlUtf8ByteMarker(memoryStream) || 
                IsXmlUtf8(memoryStream))
            {
                // The output file is created only after a content check passes, so rejected input
                // leaves no file behind.
                FileStream stream = new FileStream(Options.OutputPath, FileMode.Create);

                // Write out data marker for GZipped stream
                stream.Write(new byte[] { 
                    0x16, 0x3A, 0xB5, 0x1F, 
                    0xD4, 0x6D, 0x59, 0xC2,
                    0x01, 0x00 }, 0, 10);

                // leaveOpen is true so the header stream stays usable, and Close on the gzip
                // flushes the compressed trailer before the file is closed.
                GZipStream gzip = new GZipStream(stream, CompressionMode.Compress, true);
                // The whole input is compressed in one Write, limited to fileSizeBytes so any
                // spare buffer capacity is excluded.
                gzip.Write(memoryStream.GetBuffer(), 0, fileSizeBytes);
                gzip.Close();
                stream.Close();
            }
            else
            {
                Console.Error.WriteLine(
@"
ERROR: Failed to compress due to unrecognizd file contents
");
                Environment.ExitCode = 2;
            }

            stopwatch.Stop();
        }

        /// <summary>
        /// Detects a UTF-16 little-endian byte order mark followed by "&lt;?xml", with each
        /// character taking two bytes.
        /// </summary>
        private static bool IsXmlUtf16ByteMarker(MemoryStream input)
        {
            byte[] data = input.GetBuffer();
            return data.Length >= 12 &&
                data[0] == 0xFF && data[1] == 0xFE &&
                data[2] == '<' && data[3] == 0x00 &&
                data[4] == '?' && data[5] == 0x00 &&
                data[6] == 'x' && data[7] == 0x00 &&
                data[8] == 'm' && data[9] == 0x00 &&
                data[10] == 'l' && data[11] == 0x00;
        }

        private static bool IsXmlUtf8ByteMarker(MemoryStream input)
        {
            byte[] data = input.GetBuffer();
            // Needs at least 8 bytes: the UTF-8 byte order mark EF BB BF followed by the five
            // single-byte characters of "<?xml".
            return data.Length >= 8 &&
                    data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF &&
                    data[3] == '<' && data[4] == '?' && data[5] == 'x' &&
                    data[6] == 'm' && data[7] == 'l';
        }

        private static bool IsXmlUtf8(MemoryStream input)
        {
            byte[] data = input.GetBuffer();

            // Without a byte order mark, this requires "<?xml " followed by a space at the very
            // start of the file.
            return data.Length >= 6 &&
                    data[0] == '<' && data[1] == '?' && data[2] == 'x' && 
                    data[3] == 'm' && data[4] == 'l' && data[5] == ' ';
        }

        private static void ShowUsage()
        {
            // Usage text goes to standard output, while the error messages in Main go to standard
            // error.
            Console.Write(Options.Help);
        }
    }
}
