using System.IO;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace SidXmlCompressor.Tests
{
    [TestFixture]
    public class SidXmlCompressorTest
    {
        private static readonly string Exe = ProgramRunner.Exe("SidXmlCompressor.exe");

        [Test]
        public void CompressThenDecompressGivesTheSameBytes()
        {
            string folder = ProgramRunner.NewFolder();
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Sid Identifier=\"1\"><DataItem Name=\"A\" /></Sid>\n";
            File.WriteAllText(Path.Combine(folder, "x.sid"), xml);

            // The output name comes from the input name, x.sid becoming x_crypt.sid.
            ProgramResult compress = ProgramRunner.Run(Exe, "-sid x.sid", folder);
            Assert.AreEqual(0, compress.ExitCode, compress.Error);
            byte[] packed = File.ReadAllBytes(Path.Combine(folder, "x_crypt.sid"));
            // The first ten bytes of the packed file are pinned, so any change to its header fails
            // here.
            CollectionAssert.AreEqual(new byte[] { 0x16, 0x3A, 0xB5, 0x1F, 0xD4, 0x6D, 0x59, 0xC2, 0x01, 0x00 },
                new MemoryStream(packed, 0, 10).ToArray());

            // Decompressing must give back the original bytes exactly, including the declaration
            // and the trailing newline.
            ProgramResult decompress = ProgramRunner.Run(Exe, "-sid x_crypt.sid -o back.sid -decompress", folder);
            Assert.AreEqual(0, decompress.ExitCode, decompress.Error);
            CollectionAssert.AreEqual(File.ReadAllBytes(Path.Combine(folder, "x.sid")),
                File.ReadAllBytes(Path.Combine(folder, "back.sid")));
        }

        [Test]
        public void DoubleDashSwitchIsSkippedAndTheRestStillRuns()
        {
            string folder = ProgramRunner.NewFolder();
            File.WriteAllText(Path.Combine(folder, "x.sid"), "<?xml version=\"1.0\"?><Sid/>");

            ProgramResult result = ProgramRunner.Run(Exe, "--verbose -sid x.sid", folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.IsTrue(File.Exists(Path.Combine(folder, "x_crypt.sid")));
        }

        [Test]
        public void FileWithoutXmlDeclarationIsRefused()
        {
            string folder = ProgramRunner.NewFolder();
            // With no XML declaration the input is refused even though it is well-formed XML.
            File.WriteAllText(Path.Combine(folder, "plain.sid"), "<Sid Identifier=\"1\"/>   ");

            ProgramResult result = ProgramRunner.Run(Exe, "-sid plain.sid", folder);
            Assert.AreEqual(2, result.ExitCode);
            // The misspelling matches the program's message and must stay as it is.
            StringAssert.Contains("unrecognizd file contents", result.Error);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "plain_crypt.sid")));
        }

        [Test]
        public void DecompressRefusesAFileWithoutTheHeader()
        {
            string folder = ProgramRunner.NewFolder();
            File.WriteAllText(Path.Combine(folder, "x.sid"), "<?xml version=\"1.0\"?><Sid/>");

            ProgramResult result = ProgramRunner.Run(Exe, "-sid x.sid -decompress", folder);
            Assert.AreEqual(2, result.ExitCode);
            // Plain XML passed with -decompress fails the header check and exits with code 2.
            StringAssert.Contains("unrecognizd file header", result.Error);
        }

        [Test]
        public void MissingSidSwitchShowsUsageAndFails()
        {
            ProgramResult result = ProgramRunner.Run(Exe, "", ProgramRunner.NewFolder());
            // Usage goes to standard output and the exit code is 1.
            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("-sid <sid>", result.Output);
        }
    }
}
