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

        private const uint CountAddress = 0x40001FFC;
        private const uint TableAddress = 0x40002000;

        // Speed and Load are adjacent with equal access (one range); Mode follows with other access;
        // TrimSecond lies inside Trim and TrimBlock covers Trim, both with other access.
        private const string VarDecs = @"<?xml version=""1.0"" encoding=""utf-8""?>
<MotoTuneDll DllName=""Demo.dll"">
  <VarDecs>
    <VarDec Name=""XCPSlave_ParameterAccess_Config"" Class=""Array"" Type=""UInt32"" Access=""NA NA"" RowLen=""1"" ColLen=""8"" Struct=""xcp.cfg"" OnlineAddress=""0x40002000"" />
    <VarDec Name=""XCPSlave_ParameterAccess_Config_Count"" Class=""Var"" Type=""UInt32"" Access=""NA NA"" OnlineAddress=""0x40001FFC"" />
    <VarDec Name=""Speed"" Class=""Var"" Type=""UInt16"" Access=""RO RO RO RO"" OnlineAddress=""0x40001000"" />
    <VarDec Name=""Load"" Class=""Var"" Type=""UInt16"" Access=""RO RO RO RO"" OnlineAddress=""0x40001002"" />
    <VarDec Name=""Mode"" Class=""Var"" Type=""UInt32"" Access=""RW RW RW RW"" OnlineAddress=""0x40001004"" />
    <VarDec Name=""Trim"" Class=""Array"" Type=""UInt32"" Access=""NA RW RW RW"" RowLen=""1"" ColLen=""4"" Struct=""cal.trim"" OnlineAddress=""0x40001010"" />
    <VarDec Name=""TrimSecond"" Class=""Var"" Type=""UInt16"" Access=""NA NA RW RW"" OnlineAddress=""0x40001014"" />
    <VarDec Name=""TrimBlock"" Class=""Array"" Type=""UInt32"" Access=""NA RW RW RW"" RowLen=""1"" ColLen=""8"" Struct=""cal.block"" OnlineAddress=""0x4000100C"" />
    <VarDec Name=""Secret"" Class=""Var"" Type=""UInt32"" Access=""NA NA NA NA"" OnlineAddress=""0x40001100"" />
  </VarDecs>
</MotoTuneDll>";

        /// <summary>A folder with the VarDec XML and app.sr holding the count (capacity) and room for the table.</summary>
        private static string Setup(uint capacity, bool littleEndian, string varDecs = VarDecs)
        {
            string folder = ProgramRunner.NewFolder();
            File.WriteAllText(Path.Combine(folder, "vardecs.xml"), varDecs);
            byte[] count = BitConverter.GetBytes(capacity);
            if (!littleEndian)
            {
                Array.Reverse(count);
            }
            SRecordFile.Write(Path.Combine(folder, "app.sr"), SRecordFile.Block(CountAddress, count.Concat(Enumerable.Repeat((byte)0xFF, 36)).ToArray()));
            return folder;
        }

        private static uint[] Words(string folder, int count, bool littleEndian)
        {
            SortedDictionary<uint, byte> memory = SRecordFile.Read(Path.Combine(folder, "app.sr"));
            return Enumerable.Range(0, count).Select(i =>
            {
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
            string folder = Setup(4, false);

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            StringAssert.Contains("reduced to 3 entries", result.Output);
            CollectionAssert.AreEqual(new uint[] { 3, 0x40001000, 0x1F000004, 0x40001004, 0x11000004, 0x4000100C, 0x33000020, 0xFFFFFFFF },
                Words(folder, 8, false));
        }

        [Test]
        public void LittleEndianTableWithLevelZero()
        {
            string folder = Setup(4, true);

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr -LittleEndian -useLevelZero", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            CollectionAssert.AreEqual(new uint[] { 3, 0x40001000, 0x000004F0, 0x40001004, 0x00000400, 0x4000100C, 0x00002022 },
                Words(folder, 7, true));
        }

        [Test]
        public void TableTooSmallForTheRangesIsReported()
        {
            string folder = Setup(2, false);
            string before = File.ReadAllText(Path.Combine(folder, "app.sr"));

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(2, result.ExitCode);
            StringAssert.Contains("At least 3 entries are needed", result.Error);
            Assert.AreEqual(before, File.ReadAllText(Path.Combine(folder, "app.sr")));
        }

        [Test]
        public void MissingCountVarDecIsReported()
        {
            string folder = Setup(4, false, VarDecs.Replace("Config_Count", "Config_Total"));

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr", folder);

            Assert.AreEqual(2, result.ExitCode);
            StringAssert.Contains("\"XCPSlave_ParameterAccess_Config_Count\" was not found", result.Error);
        }

        [Test]
        public void ApplicationCrcFailureIsReported()
        {
            string folder = Setup(4, false);

            ProgramResult result = ProgramRunner.Run(Exe, "-m vardecs.xml -app app.sr -appcrc", folder);

            Assert.AreEqual(2, result.ExitCode);
            StringAssert.Contains("Received code \"0x80004001\"", result.Error);
        }
    }
}
