using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace Obtanix.Tests
{
    [TestFixture]
    public class XcpParameterAccessGeneratorTest
    {
        private static readonly string Exe = ProgramRunner.Exe("XcpParameterAccessGenerator.exe");

        /// <summary>
        /// The table starts with a count word at this address, followed by address/info word pairs.
        /// </summary>
        private const uint CountAddress = 0x40001FFC;

        /// <summary>
        /// A folder with copies of data/vardecs.xml (Speed and Load adjacent with equal access, Mode
        /// after them with other access, TrimSecond inside Trim and TrimBlock covering Trim, both with
        /// other access) and data/app.sr (room for 4 entries, count big-endian). A capacity writes
        /// app.sr anew with the count in the given byte order.
        /// </summary>
        private static string Setup(uint? capacity = null, bool littleEndian = false, string renamed = null)
        {
            string folder = ProgramRunner.NewFolder();
            string data = Path.Combine(Path.GetDirectoryName(typeof(XcpParameterAccessGeneratorTest).Assembly.Location), "data");
            string xml = File.ReadAllText(Path.Combine(data, "vardecs.xml"));
            File.WriteAllText(Path.Combine(folder, "vardecs.xml"), renamed == null ? xml : xml.Replace(renamed, "Renamed"));
            File.Copy(Path.Combine(data, "app.sr"), Path.Combine(folder, "app.sr"));
            if (capacity.HasValue)
            {
                byte[] count = BitConverter.GetBytes(capacity.Value);
                if (!littleEndian)
                {
                    Array.Reverse(count);
                }
                // 36 bytes of 0xFF after the count leave nine erased words. Unused slots must
                // still read 0xFFFFFFFF afterwards.
                SRecordFile.Write(Path.Combine(folder, "app.sr"), SRecordFile.Block(CountAddress, count.Concat(Enumerable.Repeat((byte)0xFF, 36)).ToArray()));
            }
            return folder;
        }

        private static uint[] Words(string folder, int count, bool littleEndian)
        {
            SortedDictionary<uint, byte> memory = SRecordFile.Read(Path.Combine(folder, "app.sr"));
            return Enumerable.Range(0, count).Select(i =>
            {
                // Word i is read at CountAddress + 4*i, so word 0 is the count.
                byte[] word = Enumerable.Range(0, 4).Select(b => memory[CountAddress + (uint)(4 * i + b)]).ToArray();
                if (!littleEndian)
                {
                    Array.Reverse(word);
                }
                return BitConverter.ToUInt32(word, 0);
            }).ToArray();
        }

        [Test]
        public void BigEndianTableHasMergedRangesWithOneBasedLevels()
        {
            string folder = Setup();

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            StringAssert.Contains("reduced to 3 entries", result.Output);
            // The count is 3, then three address/info pairs. The last word is still 0xFFFFFFFF, so
            // nothing is written past the entries.
            CollectionAssert.AreEqual(new uint[] { 3, 0x40001000, 0x1F000004, 0x40001004, 0x11000004, 0x4000100C, 0x33000020, 0xFFFFFFFF },
                Words(folder, 8, false));
        }

        [Test]
        public void LittleEndianTableWithLevelZero()
        {
            // The count is set to 4 and stored low byte first, matching -LittleEndian.
            string folder = Setup(4, true);

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr -LittleEndian -useLevelZero", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            CollectionAssert.AreEqual(new uint[] { 3, 0x40001000, 0x000004F0, 0x40001004, 0x00000400, 0x4000100C, 0x00002022 },
                Words(folder, 7, true));
        }

        /// <summary>
        /// Wide starts where TrimBlock moved the Trim range and is longer; Span stretches Mode
        /// into the Trim range.
        /// </summary>
        [TestCase("<VarDec Name=\"Wide\" Class=\"Array\" Type=\"UInt32\" Access=\"NA RW RW RW\" RowLen=\"1\" ColLen=\"10\" Struct=\"cal.wide\" OnlineAddress=\"0x4000100C\" />",
            new uint[] { 3, 0x40001000, 0x1F000004, 0x40001004, 0x11000004, 0x4000100C, 0x33000028 })]
        [TestCase("<VarDec Name=\"Span\" Class=\"Array\" Type=\"UInt16\" Access=\"RW RW RW RW\" RowLen=\"1\" ColLen=\"4\" Struct=\"cal.span\" OnlineAddress=\"0x40001006\" />",
            new uint[] { 2, 0x40001000, 0x1F000004, 0x40001004, 0x33000028 })]
        public void WidenedRangeCoversEveryStoredRangeItReaches(string vardec, uint[] expected)
        {
            string folder = Setup();
            string xml = Path.Combine(folder, "vardecs.xml");
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("</VarDecs>", vardec + "</VarDecs>"));

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            CollectionAssert.AreEqual(expected, Words(folder, expected.Length, false));
        }

        [Test]
        public void DoubleDashSwitchDoesNotStopTheOthers()
        {
            string folder = Setup();

            ProgramResult result = ProgramRunner.Run(Exe, "--verbose -m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            StringAssert.Contains("reduced to 3 entries", result.Output);
        }

        [Test]
        public void TableTooSmallForTheRangesIsReported()
        {
            string folder = Setup(2);
            // The file must stay byte-identical when the table is too small.
            string before = File.ReadAllText(Path.Combine(folder, "app.sr"));

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(2, result.ExitCode);
            StringAssert.Contains("At least 3 entries are needed", result.Error);
            Assert.AreEqual(before, File.ReadAllText(Path.Combine(folder, "app.sr")));
        }

        [Test]
        public void ImageWithABadChecksumIsNotRead()
        {
            string folder = Setup();
            string image = Path.Combine(folder, "app.sr");
            // Changes the last hex digit of one record, so its checksum no longer holds.
            File.WriteAllText(image, File.ReadAllText(image).Replace("FFFFFF97", "FFFFFF98"));

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("Failed to read application memory file", result.Error);
        }

        [Test]
        public void MissingCountVarDecIsReported()
        {
            // Replace changes every occurrence of the name in the XML, so the count VarDec can no
            // longer be found.
            string folder = Setup(renamed: "XCPSlave_ParameterAccess_Config_Count");

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(2, result.ExitCode);
            StringAssert.Contains("\"XCPSlave_ParameterAccess_Config_Count\" was not found", result.Error);
        }

        [Test]
        public void ApplicationCrcFailureIsReported()
        {
            string folder = Setup();

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr -appcrc", folder);

            // An -appcrc failure gives exit code 2 with the received code in the message.
            Assert.AreEqual(2, result.ExitCode);
            StringAssert.Contains("Received code \"0x80004001\"", result.Error);
        }
    }
}
