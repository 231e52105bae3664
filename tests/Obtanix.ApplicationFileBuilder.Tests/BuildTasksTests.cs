using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DeveloperTools.Tests;
using NUnit.Framework;
using static DeveloperTools.Tests.CoffImage;

namespace Obtanix.ApplicationFileBuilder.Tests
{
    /// <summary>
    /// The BuildTasks jobs that take the application id from an object file: S-records plus an
    /// object file, and an SCP script plus an object file, to a text .wapp. The ELF input is the
    /// 006 tests' application.s built with gcc; the TI COFF2 input is written byte by byte. Both
    /// hold the char array ApplicationId = "PUMP-1\0\0".
    /// </summary>
    [TestFixture]
    public class BuildTasksTests
    {
        private const ulong ApplicationFormat = 14004345274117732898ul;
        private string _workFolder;
        private int _coffFileCount;

        [SetUp]
        public void CreateWorkFolder()
        {
            _workFolder = Path.Combine(Path.GetTempPath(), "appfile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_workFolder);
            File.WriteAllText(Path.Combine(_workFolder, "app.scp"), "connect\nprogram app.sr\n");
        }

        [TearDown]
        public void DeleteWorkFolder()
        {
            Directory.Delete(_workFolder, true);
        }

        private string Work(string name)
        {
            return Path.Combine(_workFolder, name);
        }

        private string BuildElf(string name = "application.abs")
        {
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "application.s"), Work("application.s"));
            ProgramRunner.Tool(_workFolder, "gcc", "-m32 -nostdlib -no-pie -Wl,--build-id=none application.s -o " + name);
            return Work(name);
        }

        /// <summary>
        /// A TI COFF2 file: .text, then .data (or .bss) at word address 0x8000 holding the 16-bit
        /// characters; symbols .file "app.c" and _ApplicationId (long name, in the string table)
        /// with its array aux entry (size, dimensions).
        /// </summary>
        private string BuildTiCoff2(string characters = "PUMP-1\0\0", byte storageClass = 2, int dataFlags = 0x40, params short[] dimensions)
        {
            byte[] data = characters.SelectMany(c => BitConverter.GetBytes((ushort)c)).ToArray();
            int[] arrayAux = new[] { 0, 0, 0, 2 * characters.Length }
                .Concat(dimensions.Length == 0 ? new[] { characters.Length } : dimensions.Select(d => (int)d)).ToArray();
            const int dataOffset = 22 + 2 * 48;
            var symbols = new List<byte[]>
            {
                Symbol(".file", 0, -2, 0, 0x67, 1), Aux(Encoding.ASCII.GetBytes("app.c")),
                Symbol(null, 0x8000, 2, 0x32, storageClass, 1), Aux(Words(arrayAux)),
            };

            var file = new List<byte>();
            file.AddRange(Words(0x00C2, 2));
            file.AddRange(Ints(0, dataOffset + data.Length, symbols.Count));
            file.AddRange(Words(0, 0, 0x0099));
            foreach (var section in new[] { new { Name = ".text", Address = 0, Offset = 0, Flags = 0x20 }, new { Name = ".data", Address = 0x8000, Offset = dataOffset, Flags = dataFlags } })
            {
                file.AddRange(SectionHeader(section.Name, section.Address, section.Offset == 0 ? 0 : data.Length, section.Offset, section.Flags));
            }

            file.AddRange(data);
            symbols.ForEach(file.AddRange);
            byte[] strings = Encoding.ASCII.GetBytes("_ApplicationId\0");
            file.AddRange(Ints(4 + strings.Length));
            file.AddRange(strings);
            // A new name each time: the COFF reader leaves its object file open after reading.
            string path = Work("application" + ++_coffFileCount + ".out");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        private static byte[] Ints(params int[] values)
        {
            return values.SelectMany(v => BitConverter.GetBytes(v)).ToArray();
        }

        /// <summary>
        /// The .wapp's text after its 10-byte header, which must name the Application format,
        /// version 1.
        /// </summary>
        private static string ReadWapp(string path)
        {
            byte[] content = File.ReadAllBytes(path);
            Assert.AreEqual(ApplicationFormat, BitConverter.ToUInt64(content, 0));
            Assert.AreEqual(1, BitConverter.ToUInt16(content, 8));
            return Encoding.UTF8.GetString(content, 10, content.Length - 10).Replace("\r\n", "\n");
        }

        /// <summary>
        /// The application id through the SCP job: the .wapp's first line.
        /// </summary>
        private string IdOf(string objectFilePath, string parameterName)
        {
            BuildTasks.BuildApplicationFile(Work("app.scp"), Work("out.wapp"), objectFilePath, parameterName);
            return ReadWapp(Work("out.wapp")).Split('\n')[0];
        }

        private static string SRecord(int address, params byte[] data)
        {
            byte[] body = new[] { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address }.Concat(data).ToArray();
            return "S1" + BitConverter.ToString(body).Replace("-", "") + ((byte)~body.Sum(b => b)).ToString("X2");
        }

        [TestCase("abs", "ApplicationId")]
        [TestCase("out", "_ApplicationId")]
        public void SRecordsAndObjectFileGiveTextWapp(string objectFileKind, string parameterName)
        {
            string objectFile = objectFileKind == "abs" ? BuildElf() : BuildTiCoff2();
            byte[] sixteen = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            // Three contiguous records merge up to the 32-byte buffer, a gap starts a new line,
            // header and end records are skipped; the second file is moved by its offset.
            File.WriteAllLines(Work("app.sr"), new[]
            {
                "S00600004844521B", SRecord(0x1000, sixteen), SRecord(0x1010, sixteen), SRecord(0x1020, sixteen),
                SRecord(0x1100, 0xAA, 0x55), "S9030000FC",
            });
            File.WriteAllLines(Work("cal.sr"), new[] { SRecord(0x0010, 1, 2, 3) });

            BuildTasks.BuildApplicationFile(new[] { Work("app.sr"), Work("cal.sr") }, new[] { "0", "8000" }, 32,
                Work("app.wapp"), "PUMP", objectFile, parameterName);

            string sixteenText = BitConverter.ToString(sixteen).Replace("-", " ");
            Assert.AreEqual(
                "sidIdentifier PUMP-1\nproduct PUMP\nbegin 00001000 00008013\n" +
                "write 00001000 32 " + sixteenText + " " + sixteenText + "\n" +
                "write 00001020 16 " + sixteenText + "\nwrite 00001100 2 AA 55\nwrite 00008010 3 01 02 03\nend\n",
                ReadWapp(Work("app.wapp")));
        }

        [Test]
        public void ScpScriptAndElfGiveWapp()
        {
            BuildTasks.BuildApplicationFile(Work("app.scp"), Work("app.wapp"), BuildElf(), "ApplicationId");

            Assert.AreEqual("sidIdentifier PUMP-1\nconnect\nprogram app.sr\n", ReadWapp(Work("app.wapp")));
        }

        [Test]
        public void ObjectFileWithoutTheIdArrayIsRefused()
        {
            string objectFile = BuildElf();

            var e = Assert.Throws<ApplicationException>(() =>
                BuildTasks.BuildApplicationFile(Work("app.scp"), Work("app.wapp"), objectFile, "ModuleId"));
            StringAssert.EndsWith("no parameter matched name", e.Message);
        }

        /// <summary>
        /// Only a one-dimensional array whose initial values are bytes gives an id: the ELF's
        /// int and structure variables, a COFF two-dimensional char array and 16-bit characters
        /// beyond a byte do not.
        /// </summary>
        [Test]
        public void OnlyByteArraysGiveTheId()
        {
            string elf = BuildElf();
            AssertNoId(elf, "Counter");
            AssertNoId(elf, "Gains");
            AssertNoId(BuildTiCoff2("PUMP-1\0\0", 2, 0x40, 2, 4), "_ApplicationId");
            AssertNoId(BuildTiCoff2("PUMP-\u01411\0"), "_ApplicationId");
        }

        private void AssertNoId(string objectFilePath, string parameterName)
        {
            var e = Assert.Throws<ApplicationException>(() => IdOf(objectFilePath, parameterName));
            StringAssert.EndsWith("no parameter matched name", e.Message);
        }

        [Test]
        public void CoffStaticArrayIsNamedAfterItsFile()
        {
            string coff = BuildTiCoff2(storageClass: 3);

            AssertNoId(coff, "_ApplicationId");
            Assert.AreEqual("sidIdentifier PUMP-1", IdOf(coff, "app..c._ApplicationId"));
        }

        [Test]
        public void CoffArrayWithoutInitialValueIsRefused()
        {
            string coff = BuildTiCoff2(dataFlags: 0x80);

            var e = Assert.Throws<ApplicationException>(() => IdOf(coff, "_ApplicationId"));
            StringAssert.EndsWith("initial value was null or empty", e.Message);
        }

        [Test]
        public void OnlyAbsFilesAreReadAsElf()
        {
            string elf = BuildElf("application.elf");

            Assert.Throws<FormatException>(() => IdOf(elf, "ApplicationId"));
        }
    }
}
