using System;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.ApplicationFileBuilder;

namespace ApplicationFileBuilderExample
{
    /// <summary>
    /// Builds a text .wapp with BuildTasks, from S-record files or from an SCP script, taking the
    /// application id from an object file (.abs: ELF with DWARF, otherwise COFF), and prints it.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length >= 7 && args[0] == "srec")
                {
                    // srec <out.wapp> <product> <object file> <id parameter> <buffer size> <file.sr>=<hex offset> ...
                    string[] sRecords = args.Skip(6).ToArray();
                    BuildTasks.BuildApplicationFile(
                        sRecords.Select(s => s.Split('=')[0]).ToArray(),
                        sRecords.Select(s => s.Contains("=") ? s.Split('=')[1] : "0").ToArray(),
                        UInt64.Parse(args[5]), args[1], args[2], args[3], args[4]);
                }
                else if (args.Length == 5 && args[0] == "scp")
                {
                    // scp <script.scp> <out.wapp> <object file> <id parameter>
                    BuildTasks.BuildApplicationFile(args[1], args[2], args[3], args[4]);
                }
                else
                {
                    Console.Error.WriteLine("usage: ApplicationFileBuilderExample.exe srec <out.wapp> <product id> <object file> <id parameter> <buffer size> <file.sr>[=<hex offset>] ...");
                    Console.Error.WriteLine("       ApplicationFileBuilderExample.exe scp <script.scp> <out.wapp> <object file> <id parameter>");
                    return 1;
                }
            }
            catch (ApplicationException e)
            {
                Console.Error.WriteLine("ERROR: {0}", e.Message);
                return 2;
            }

            // The file starts with the 10-byte format header (type and version), then the text.
            string applicationFilePath = args[0] == "srec" ? args[1] : args[2];
            byte[] content = File.ReadAllBytes(applicationFilePath);
            Console.WriteLine("{0}: format {1}, version {2}", applicationFilePath, BitConverter.ToUInt64(content, 0), BitConverter.ToUInt16(content, 8));
            Console.Write(Encoding.UTF8.GetString(content, 10, content.Length - 10));
            return 0;
        }
    }
}
