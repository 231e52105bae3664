using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeveloperTools.Tests;
using NUnit.Framework;
using Obtanix.Firmware;

namespace Obtanix.Tests
{
    [TestFixture]
    public class WappExtractorTest
    {
        private static readonly string Exe = ProgramRunner.Exe("WappExtractor.exe");

        private static readonly byte[] SoftBoot = { 0x10, 0x20, 0x30, 0x40, 0x50 };
        private static readonly byte[] FirstBlock = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
        private static readonly byte[] SecondBlock = { 0xAA, 0xBB, 0xCC };

        private static string WriteWapp(string folder, string name, WAppFirmware.DataBlock softBoot)
        {
            // The two app blocks leave a gap between 0x10064 and 0x20010. The tests check that the
            // gap is not filled.
            var firmware = new WAppFirmware("sid7", new[] { "0x01,0x02", "0x03,0xFE" }, softBoot,
                new[] { new WAppFirmware.DataBlock(0x10000, FirstBlock), new WAppFirmware.DataBlock(0x20010, SecondBlock) });
            using (FileStream stream = File.Create(Path.Combine(folder, name)))
            {
                new WAppDocument(name, firmware).Save(stream);
            }
            return name;
        }

        private static void AssertBlock(SortedDictionary<uint, byte> memory, uint address, byte[] data)
        {
            // A missing address throws, so a hole inside the block fails the test.
            CollectionAssert.AreEqual(data, Enumerable.Range(0, data.Length).Select(i => memory[address + (uint)i]).ToArray());
        }

        [Test]
        public void ExtractsToDefaultNamesAndPrintsPlatformIds()
        {
            string folder = ProgramRunner.NewFolder();
            WriteWapp(folder, "fw.wapp", new WAppFirmware.DataBlock(0x8000, SoftBoot));

            ProgramResult result = ProgramRunner.Run(Exe, "-wapp fw.wapp", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            // The platform ids are printed one per line, in the order given, before any other
            // output.
            StringAssert.StartsWith("0x01,0x02\n0x03,0xFE\n", result.Output.Replace("\r", ""));
            SortedDictionary<uint, byte> softBoot = SRecordFile.Read(Path.Combine(folder, "fw_sb.sr"));
            Assert.AreEqual(SoftBoot.Length, softBoot.Count);
            AssertBlock(softBoot, 0x8000, SoftBoot);
            SortedDictionary<uint, byte> application = SRecordFile.Read(Path.Combine(folder, "fw_app.sr"));
            // 100 + 3 = 103 bytes, so nothing outside the two blocks is written.
            Assert.AreEqual(FirstBlock.Length + SecondBlock.Length, application.Count);
            AssertBlock(application, 0x10000, FirstBlock);
            AssertBlock(application, 0x20010, SecondBlock);
        }

        [Test]
        public void WritesToGivenNames()
        {
            string folder = ProgramRunner.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            WriteWapp(folder, "fw.wapp", new WAppFirmware.DataBlock(0x8000, SoftBoot));

            ProgramResult result = ProgramRunner.Run(Exe, "-wapp fw.wapp -sb out/boot.sr -app out/main.sr", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            AssertBlock(SRecordFile.Read(Path.Combine(folder, "out/boot.sr")), 0x8000, SoftBoot);
            AssertBlock(SRecordFile.Read(Path.Combine(folder, "out/main.sr")), 0x20010, SecondBlock);
            // A given name replaces the default one, so no fw_sb.sr may appear.
            Assert.IsFalse(File.Exists(Path.Combine(folder, "fw_sb.sr")));
        }

        [Test]
        public void DoubleDashSwitchIsSkippedAndTheRestStillRuns()
        {
            string folder = ProgramRunner.NewFolder();
            WriteWapp(folder, "fw.wapp", new WAppFirmware.DataBlock(0x8000, SoftBoot));

            ProgramResult result = ProgramRunner.Run(Exe, "--verbose -wapp fw.wapp", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            AssertBlock(SRecordFile.Read(Path.Combine(folder, "fw_sb.sr")), 0x8000, SoftBoot);
        }

        [Test]
        public void EmptySoftBootBlockWritesNoSoftBootFile()
        {
            string folder = ProgramRunner.NewFolder();
            // A zero-length soft boot block means there is no soft boot, so no _sb.sr file may
            // appear.
            WriteWapp(folder, "nosb.wapp", new WAppFirmware.DataBlock(0, new byte[0]));

            ProgramResult result = ProgramRunner.Run(Exe, "-wapp nosb.wapp", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "nosb_sb.sr")));
            AssertBlock(SRecordFile.Read(Path.Combine(folder, "nosb_app.sr")), 0x10000, FirstBlock);
        }

        [Test]
        public void FileThatIsNotAWappIsRefused()
        {
            string folder = ProgramRunner.NewFolder();
            // A lone S0 record in a .wapp file. It must be refused before any .sr output is
            // written.
            File.WriteAllText(Path.Combine(folder, "text.wapp"), "S00600004844521B\n");

            ProgramResult result = ProgramRunner.Run(Exe, "-wapp text.wapp", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("not a version 2 application file", result.Error);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "text_app.sr")));
        }

        [Test]
        public void MissingWappShowsUsageAndFails()
        {
            // A missing input file prints the usage text to standard output, not to the error
            // stream.
            ProgramResult result = ProgramRunner.Run(Exe, "-wapp absent.wapp", ProgramRunner.NewFolder());

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("-wapp <wapp_file>", result.Output);
        }

        [Test]
        public void CompressedOutputIsReportedAsUnsupported()
        {
            string folder = ProgramRunner.NewFolder();
            WriteWapp(folder, "fw.wapp", new WAppFirmware.DataBlock(0, new byte[0]));

            // The .srz extension asks for compressed S-record output. The save fails and the code
            // is echoed in the message.
            ProgramResult result = ProgramRunner.Run(Exe, "-wapp fw.wapp -app fw.srz", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("Saving Application srecord file failed with error code 0x80004001", result.Error);
        }
    }
}
