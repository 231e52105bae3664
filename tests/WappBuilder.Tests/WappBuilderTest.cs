using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace Obtanix.Tests
{
    [TestFixture]
    public class WappBuilderTest
    {
        private static readonly string Builder = ProgramRunner.Exe("WappBuilder.exe");
        private static readonly string Extractor = ProgramRunner.Exe("WappExtractor.exe");

        /// <summary>
        /// The tests compare against these bytes, so they must match softboot.sr and b.sr in data/
        /// and the code part of a.sr.
        /// </summary>
        private static readonly byte[] SoftBoot = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        private static readonly byte[] Code = Enumerable.Range(0, 40).Select(i => (byte)(i * 3)).ToArray();
        private static readonly byte[] SecondApp = Enumerable.Repeat((byte)0xAA, 20).ToArray();

        /// <summary>
        /// A folder with copies of data/: demo.sid (ApplicationCompatibilityArr, 8 bytes at
        /// 0x10001000; OtherIds, 4 bytes at 0x10001008), softboot.sr, b.sr and a.sr, whose
        /// compatibility array holds the pairs 0x12,0x34 and 0x56,0xFF (wildcard), then 0x00 (end)
        /// and 0x22,0x33; OtherIds holds 0x77,0x01. A first id writes a.sr anew with that first byte.
        /// </summary>
        private static string Setup(byte? firstId = null)
        {
            string folder = ProgramRunner.NewFolder();
            string data = Path.Combine(Path.GetDirectoryName(typeof(WappBuilderTest).Assembly.Location), "data");
            foreach (string file in Directory.GetFiles(data))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            if (firstId.HasValue)
            {
                // Code at 0x10000000, then 12 bytes at 0x10001000: the 8-byte compatibility array
                // (first pair firstId,0x34) followed by the 4 OtherIds bytes 0x77,0x01,0x00,0x00.
                SRecordFile.Write(Path.Combine(folder, "a.sr"), SRecordFile.Block(0x10000000, Code),
                    SRecordFile.Block(0x10001000, firstId.Value, 0x34, 0x56, 0xFF, 0x00, 0x00, 0x22, 0x33, 0x77, 0x01, 0x00, 0x00));
            }
            return folder;
        }

        private static string[] Extract(string folder, string wapp)
        {
            ProgramResult result = ProgramRunner.Run(Extractor, "-wapp " + wapp, folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            // CR is dropped so Windows and Unix line endings compare alike. Blank lines are
            // dropped as well.
            return result.Output.Replace("\r", "").Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        private static byte[] Bytes(SortedDictionary<uint, byte> memory, uint address, int length)
        {
            // A missing address throws, so a gap inside the range fails the test.
            return Enumerable.Range(0, length).Select(i => memory[address + (uint)i]).ToArray();
        }

        [Test]
        public void BuildsNextToTheFirstAppAndExtractsTheSameData()
        {
            string folder = Setup();

            // No -o is given, so the output is named after the first app and lands next to it as
            // a.wapp.
            ProgramResult result = ProgramRunner.Run(Builder, "-sb softboot.sr -app a.sr,b.sr -sid demo.sid", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            string[] ids = Extract(folder, "a.wapp");
            // The wildcard 0xFF expands to 0x56,0x00 through 0x56,0xFE (Range(0, 0xFF) gives 255
            // values). The pair 0x22,0x33 after the 0x00 end marker must not appear.
            string[] expected = new[] { "0x12,0x34" }.Concat(Enumerable.Range(0, 0xFF).Select(i => string.Format("0x56,0x{0:X2}", i))).ToArray();
            CollectionAssert.AreEqual(expected, ids);
            CollectionAssert.AreEqual(SoftBoot, Bytes(SRecordFile.Read(Path.Combine(folder, "a_sb.sr")), 0x8000, SoftBoot.Length));
            SortedDictionary<uint, byte> app = SRecordFile.Read(Path.Combine(folder, "a_app.sr"));
            // 40 code bytes + 12 array/OtherIds bytes + 20 bytes from b.sr = 72. Any other byte in
            // the image fails this.
            Assert.AreEqual(Code.Length + 12 + SecondApp.Length, app.Count);
            CollectionAssert.AreEqual(Code, Bytes(app, 0x10000000, Code.Length));
            CollectionAssert.AreEqual(SecondApp, Bytes(app, 0x10010000, SecondApp.Length));
        }

        [Test]
        public void GivenOutputAndIdParameter()
        {
            string folder = Setup();
            Directory.CreateDirectory(Path.Combine(folder, "out"));

            // -id reads a different SID parameter. -o moves the output, so no a.wapp may appear
            // next to the app.
            ProgramResult result = ProgramRunner.Run(Builder, "-sb softboot.sr -app a.sr -sid demo.sid -id System.Module.OtherIds -o out/x.wapp", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "a.wapp")));
            CollectionAssert.AreEqual(new[] { "0x77,0x01" }, Extract(folder, "out/x.wapp"));
        }

        [Test]
        public void DoubleDashSwitchDoesNotStopTheOthers()
        {
            string folder = Setup();

            ProgramResult result = ProgramRunner.Run(Builder, "--verbose -sb softboot.sr -app a.sr -sid demo.sid", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.IsTrue(File.Exists(Path.Combine(folder, "a.wapp")));
        }

        [Test]
        public void SidWithoutTheParameterIsReported()
        {
            string folder = Setup();

            ProgramResult result = ProgramRunner.Run(Builder, "-sb softboot.sr -app a.sr -sid demo.sid -id System.Module.Missing", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("Could not find System.Module.Missing in SID file", result.Error);
            // The lookup fails before anything is written.
            Assert.IsFalse(File.Exists(Path.Combine(folder, "a.wapp")));
        }

        [Test]
        public void EmptyFirstCompatibilityEntryIsReported()
        {
            // 0xFF as the first byte makes the first pair 0xFF,0x34, which the builder must
            // refuse.
            string folder = Setup(0xFF);

            ProgramResult result = ProgramRunner.Run(Builder, "-sb softboot.sr -app a.sr -sid demo.sid", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("does not contain a valid compatibility array at address 0x10001000", result.Error);
        }
    }
}
