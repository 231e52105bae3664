using System;
using System.IO;
using DeveloperTools.Tests;
using LorlaVex.TDB.DataModel;
using NUnit.Framework;

namespace Obtanix.Tests
{
    [TestFixture]
    public class AddressAdjusterTest
    {
        private static readonly string Exe = ProgramRunner.Exe("VarDecAddressAdjuster.exe");

        private static string FolderWithSample()
        {
            string folder = ProgramRunner.NewFolder();
            // The adjuster rewrites its input in place, so each test works on its own copy of the
            // sample.
            File.Copy(Path.Combine(Path.GetDirectoryName(Exe), "data", "VarDecs.xml"), Path.Combine(folder, "VarDecs.xml"));
            return folder;
        }

        private static VarDec Find(MotoTuneDll dll, string name)
        {
            return Array.Find(dll.VarDecs, v => v.Name == name);
        }

        [Test]
        public void PositiveAndNegativeRangesRewriteOfflineAddressesInPlace()
        {
            string folder = FolderWithSample();

            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -padj 0x40001000,0x10,0x100 -nadj 0x00020000,0x100,0x10000 -v", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            StringAssert.Contains("Adjusted 11 VarDecs", result.Output);
            MotoTuneDll saved = MotoTuneDll.Load(Path.Combine(folder, "VarDecs.xml"));
            Assert.AreEqual(0x40001100u, Find(saved, "EngineSpeed").OfflineAddress);
            Assert.AreEqual(0x00010000u, Find(saved, "FuelTrim").OfflineAddress);
            Assert.AreEqual(0x00010030u, Find(saved, "EcuId").OfflineAddress);
            // An element the data model does not know survives the rewrite unchanged.
            Assert.AreEqual("12", Array.Find(saved.UnknownElements, e => e.Name == "Table0Revision").InnerText);
        }

        [Test]
        public void RangeWithTwoValuesIsReportedAndNothingIsWritten()
        {
            string folder = FolderWithSample();
            byte[] before = File.ReadAllBytes(Path.Combine(folder, "VarDecs.xml"));

            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -padj 0x40001000,0x10", folder);

            // A malformed range is only reported. The exit code stays 0, the usage text is
            // printed, and the file stays byte-identical.
            Assert.AreEqual(0, result.ExitCode);
            StringAssert.Contains("Incorrectly specified padj switch", result.Error);
            StringAssert.Contains("Nothing to do.", result.Error);
            StringAssert.Contains("-padj", result.Output);
            CollectionAssert.AreEqual(before, File.ReadAllBytes(Path.Combine(folder, "VarDecs.xml")));
        }

        [Test]
        public void DoubleDashSwitchIsSkippedAndTheRestStillRuns()
        {
            string folder = FolderWithSample();

            ProgramResult result = ProgramRunner.Run(Exe, "--verbose -m VarDecs.xml -padj 0x40001000,0x10,0x100", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.AreEqual(0x40001100u, Find(MotoTuneDll.Load(Path.Combine(folder, "VarDecs.xml")), "EngineSpeed").OfflineAddress);
        }

        [Test]
        public void FirstMatchingRangeWinsEndIsInclusiveAndNadjSubtracts()
        {
            string folder = ProgramRunner.NewFolder();
            File.WriteAllText(Path.Combine(folder, "v.xml"),
                "<MotoTuneDll><VarDecs>" +
                "<VarDec Name='a' OnlineAddress='0x1000' /><VarDec Name='b' OnlineAddress='0x100F' />" +
                "<VarDec Name='c' OnlineAddress='0x1010' /><VarDec Name='d' OnlineAddress='0x3000' />" +
                "</VarDecs></MotoTuneDll>");

            // The padj range starting at 0x1000 with 16 covers 0x1000..0x100F. a and b gain 0x20
            // there, even though the nadj range 0x1000..0x101F also holds them. c at 0x1010 falls
            // only in the nadj range and loses 8, giving 0x1008. d matches neither.
            ProgramResult result = ProgramRunner.Run(Exe, "-m v.xml -padj 0x1000,16,0x20 -nadj 0x1000,0x20,8", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            MotoTuneDll saved = MotoTuneDll.Load(Path.Combine(folder, "v.xml"));
            Assert.AreEqual(0x1020u, Find(saved, "a").OfflineAddress);
            Assert.AreEqual(0x102Fu, Find(saved, "b").OfflineAddress);
            Assert.AreEqual(0x1008u, Find(saved, "c").OfflineAddress);
            // A VarDec outside every range keeps an offline address of 0.
            Assert.AreEqual(0u, Find(saved, "d").OfflineAddress);
        }
    }
}
