using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using DeveloperTools.Tests;
using NUnit.Framework;
using static DeveloperTools.Tests.CoffImage;
using Obtanix.ObjectFile;
using Obtanix.ObjectFile.Coff;
using Obtanix.ObjectFile.ELF;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.Tests
{
    [TestFixture]
    public class ObjectFileReaderTests
    {
        private string _workFolder;

        /// <summary>
        /// Records each report as one line: "kind name @address = values".
        /// </summary>
        private class RecordingListener : IObjectFileParserListener
        {
            /// <summary>
            /// Reports keep their arrival order, so the tests also check the order in which the
            /// parser calls the listener.
            /// </summary>
            public readonly List<string> Reports = new List<string>();

            public void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues)
            {
                Reports.Add(string.Format("array {0}[{1}] @{2:X} = {3}", name, string.Join(",", dimensionSizes), address, Join(initialValues)));
            }

            public void OnDataItem(string name, uint address, IDataType type, string initialValue)
            {
                Reports.Add(string.Format("item {0} @{1:X} = {2}", name, address, initialValue ?? "null"));
            }

            public void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue)
            {
                Reports.Add(string.Format("enum {0} of {1} @{2:X} = {3}", name, enumName, address, initialValue));
            }

            public void OnEnumerationDefinition(string name, ListDictionary enumerations)
            {
                Reports.Add(string.Format("enumdef {0} = {1}", name, string.Join(" ", enumerations.Keys.Cast<string>().Select(k => k + ":" + enumerations[k]))));
            }

            public void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address)
            {
                Reports.Add("events " + eventStatusDescriptor.Name);
            }

            public void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size)
            {
                Reports.Add(string.Format("string {0}({1}) @{2:X} = {3}", name, size, address, Join(characterInitialValues)));
            }

            private static string Join(string[] values)
            {
                // A null array and a null element both print as "null", so missing initial values
                // show up in the expected strings.
                return values == null ? "null" : string.Join(" ", values.Select(v => v ?? "null"));
            }
        }

        [SetUp]
        public void CreateWorkFolder()
        {
            // Each test gets its own folder, which TearDown deletes with everything in it.
            _workFolder = Path.Combine(Path.GetTempPath(), "objfile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_workFolder);
        }

        [TearDown]
        public void DeleteWorkFolder()
        {
            Directory.Delete(_workFolder, true);
        }

        /// <summary>
        /// Assembles and links the test program in the work folder with gcc (relative paths).
        /// </summary>
        private string BuildElf(params string[] extraOptions)
        {
            // The source is copied only if it is absent, so a copy already edited by EditSource is
            // built as it stands.
            if (!File.Exists(Path.Combine(_workFolder, "application.s")))
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "application.s"), Path.Combine(_workFolder, "application.s"));
            // -no-pie and -nostdlib keep the link addresses fixed, and the expected @804A000
            // addresses depend on that. -m32 yields a 32-bit ELF, and --build-id=none leaves out
            // the build-id note.
            ProgramRunner.Tool(_workFolder, "gcc", "-m32 -nostdlib -no-pie -Wl,--build-id=none " + string.Join(" ", extraOptions) + " application.s -o application.abs");
            return Path.Combine(_workFolder, "application.abs");
        }

        private static List<string> ParseElf(string path)
        {
            var listener = new RecordingListener();
            using (Stream stream = File.OpenRead(path))
            {
                new ElfParser(stream).Parse(listener);
            }

            return listener.Reports;
        }

        [Test]
        public void ElfVariablesAreReportedWithTheirInitialValues()
        {
            // Each array element is reported as an item, and the whole array once more as a
            // potential string of 8. Counter follows at 804A008, right after those 8 bytes.
            List<string> reports = ParseElf(BuildElf());

            CollectionAssert.AreEqual(new[]
            {
                "item ApplicationId[0] @804A000 = 80", "item ApplicationId[1] @804A001 = 85",
                "item ApplicationId[2] @804A002 = 77", "item ApplicationId[3] @804A003 = 80",
                "item ApplicationId[4] @804A004 = 45", "item ApplicationId[5] @804A005 = 49",
                "item ApplicationId[6] @804A006 = 0", "item ApplicationId[7] @804A007 = 0",
                "string ApplicationId(8) @804A000 = 80 85 77 80 45 49 0 0",
                "item Counter @804A008 = 1234",
                "item app..c.LocalCount @804A00C = -7",
                "item Gains.p @804A010 = 10",
                "item Gains.i @804A012 = 20",
            }, reports);
        }

        /// <summary>
        /// Writes application.s into the work folder with each (old, new) pair of edits applied.
        /// </summary>
        private void EditSource(params string[] edits)
        {
            string text = File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "application.s"));
            // Edits come in (old, new) pairs and are applied in order, so a later pair sees the
            // text left by the earlier ones. Replace changes every occurrence.
            for (int i = 0; i < edits.Length; i += 2)
            {
                text = text.Replace(edits[i], edits[i + 1]);
            }

            File.WriteAllText(Path.Combine(_workFolder, "application.s"), text);
        }

        [Test]
        public void ElfArrayWithoutStrideTakesTheElementTypeSize()
        {
            EditSource("0x2e, 0x0f", "0x3a, 0x0f");   // the stride becomes a source file number

            CollectionAssert.Contains(ParseElf(BuildElf()), "string ApplicationId(8) @804A000 = 80 85 77 80 45 49 0 0");
        }

        [Test]
        public void ElfArrayByteSizeIsReadInItsForm()
        {
            EditSource("0x0b, 0x0f", "0x0b, 0x05", ".uleb128 8, 8", ".value\t8\n\t.uleb128 8");   // a 2-byte size

            CollectionAssert.Contains(ParseElf(BuildElf()), "string ApplicationId(8) @804A000 = 80 85 77 80 45 49 0 0");
        }

        [Test]
        public void ElfMemberTypeOfAnotherFormIsReadPast()
        {
            EditSource("0x49, 0x13\n\t.uleb128 0x38", "0x49, 0x12\n\t.uleb128 0x38", ".long\ttype_short", ".value\ttype_short");   // 2-byte member type references

            CollectionAssert.IsSubsetOf(new[] { "item Counter @804A008 = 1234", "item app..c.LocalCount @804A00C = -7" }, ParseElf(BuildElf()));
        }

        [Test]
        public void ElfReaderAcceptsOnlyExecutables()
        {
            // -r leaves a relocatable object instead of an executable, which the reader must
            // refuse.
            string objectFile = BuildElf("-r");
            Assert.Throws<FormatException>(() => ParseElf(objectFile));
        }

        /// <summary>
        /// A TI COFF2 file: .text, then .data at word address 0x8000 holding the 8 16-bit
        /// characters of "PUMP-1", a 16-bit local value and a two-member structure; symbols .file
        /// "app.c", the external char array _ApplicationId (long name, in the string table), the
        /// static int _local, an enum tag with its members and end, a structure tag with its
        /// members (offsets in bits) and end, and the structure variable _Gains.
        /// </summary>
        private static byte[] BuildTiCoff2(short versionId = 0x00C2)
        {
            // Addresses count 16-bit words. The 8 characters fill 0x8000 to 0x8007, the local
            // value sits at 0x8008, and the structure's two words sit at 0x8009 and 0x800A: 22
            // bytes in all.
            var data = new List<byte>();
            foreach (char c in "PUMP-1\0\0")
            {
                data.AddRange(BitConverter.GetBytes((ushort)c));
            }

            data.AddRange(BitConverter.GetBytes((short)-7));
            data.AddRange(Words(10, 20));

            const int headerSize = 22, sectionHeaderSize = 48;
            // With 2 section headers, the data begins at 22 + 2 * 48 = 118 and the symbols at 118
            // + 22 = 140.
            int dataOffset = headerSize + 2 * sectionHeaderSize;
            int symbolOffset = dataOffset + data.Count;
            var symbols = new List<byte[]>
            {
                Symbol(".file", 0, -2, 0, 0x67, 1), Aux(Encoding.ASCII.GetBytes("app.c")),
                Symbol(null, 0x8000, 2, 0x32, 0x02, 1), Aux(Words(0, 0, 0, 16, 8)),
                Symbol("_local", 0x8008, 2, 0x04, 0x03, 1), Aux(new byte[0]),
                Symbol("_mode", 0, -2, 0x0A, 0x0F, 1), Aux(new byte[0]),
                Symbol("_OFF", 0, -1, 0x0B, 0x10, 0), Symbol("_ON", 1, -1, 0x0B, 0x10, 0),
                Symbol(".eos", 2, -1, 0, 0x66, 1), Aux(BitConverter.GetBytes(6)),
                Symbol("_gains", 0, -2, 0x08, 0x0A, 1), Aux(new byte[0]),
                Symbol("_p", 0, -1, 0x03, 0x08, 0), Symbol("_i", 16, -1, 0x03, 0x08, 0),
                Symbol(".eos", 32, -1, 0, 0x66, 1), Aux(BitConverter.GetBytes(12)),
                Symbol("_Gains", 0x8009, 2, 0x08, 0x02, 1), Aux(BitConverter.GetBytes(12)),
            };

            var file = new List<byte>();
            // These fields must add up to headerSize: 2 + 2 + 4 + 4 + 4 + 2 + 2 + 2 = 22.
            file.AddRange(Words(versionId, 2));
            file.AddRange(BitConverter.GetBytes(0));
            file.AddRange(BitConverter.GetBytes(symbolOffset));
            // The count includes every Aux entry, since each takes one slot in the symbol table.
            file.AddRange(BitConverter.GetBytes(symbols.Count));
            file.AddRange(Words(0, 0, 0x0099));
            file.AddRange(SectionHeader(".text", 0, 0, 0, 0x20));
            file.AddRange(SectionHeader(".data", 0x8000, data.Count, dataOffset, 0x40));
            file.AddRange(data);
            symbols.ForEach(file.AddRange);
            byte[] strings = Encoding.ASCII.GetBytes("_ApplicationId\0");
            // The string table's length includes its own 4 bytes: 4 + 15 = 19.
            file.AddRange(BitConverter.GetBytes(4 + strings.Length));
            file.AddRange(strings);
            return file.ToArray();
        }

        private List<string> ParseCoff(byte[] content)
        {
            string path = Path.Combine(_workFolder, "application.out");
            File.WriteAllBytes(path, content);
            var listener = new RecordingListener();
            var parser = new CoffFileParser(path, listener);
            parser.Parse();
            // Close must release the file, and CoffCloseReleasesTheFile depends on it doing so.
            parser.Close();
            return listener.Reports;
        }

        [Test]
        public void CoffSymbolsAreReportedWithTheirInitialValues()
        {
            List<string> reports = ParseCoff(BuildTiCoff2());

            CollectionAssert.AreEqual(new[]
            {
                "array _ApplicationId[8] @8000 = 80 85 77 80 45 49 0 0",
                "string _ApplicationId(8) @8000 = 80 85 77 80 45 49 0 0",
                "item app..c._local @8008 = -7",
                "enumdef _mode = _OFF:0 _ON:1",
                "item _Gains._p @8009 = null",
                "item _Gains._i @800A = null",
            }, reports);
        }

        [Test]
        public void CoffCloseReleasesTheFile()
        {
            ParseCoff(BuildTiCoff2());

            // Mono refuses, within one process, a write that an open read handle does not share.
            File.Open(Path.Combine(_workFolder, "application.out"), FileMode.Open, FileAccess.Write).Close();
        }

        [Test]
        public void CoffReaderRefusesUnknownVersions()
        {
            Assert.Throws<FormatException>(() => ParseCoff(BuildTiCoff2(0x014C)));
        }
    }
}
