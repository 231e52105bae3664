using System;
using System.IO;
using System.Text.RegularExpressions;
using DeveloperTools.Tests;
using LorlaVex.TDB.DataModel;
using NUnit.Framework;

namespace Obtanix.MotoDatabase.Tests
{
    [TestFixture]
    public class MotoDatabaseTest
    {
        private static readonly string Exe = ProgramRunner.Exe("Obtanix.MotoDatabase.exe");

        private static string FolderWithSample()
        {
            string folder = ProgramRunner.NewFolder();
            // Each test works in a new folder with its own copy of the sample and an out folder.
            // The -o and -l paths are relative to that folder.
            File.Copy(Path.Combine(Path.GetDirectoryName(Exe), "data", "VarDecs.xml"), Path.Combine(folder, "VarDecs.xml"));
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            return folder;
        }

        private static string Read(string folder, string file)
        {
            return File.ReadAllText(Path.Combine(folder, "out", file));
        }

        [Test]
        public void WritesTableDbAndDatabaseFromTheSample()
        {
            string folder = FolderWithSample();

            // -includeFiles produces the #include line checked below. Without -xcptdb, only
            // TableDB.c and Database.c are written.
            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -o out -l run.log -includeFiles Params.h", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            string tableDb = Read(folder, "TableDB.c");
            StringAssert.Contains("#include \"Params.h\"", tableDb);
            StringAssert.Contains("extern sint2 FuelTrim[];", tableDb);
            StringAssert.Contains("{(void* __FAR_POINTER) &EcuIdent.text[0], 0xC0+0x30+0x04+0x01, 0, CLASS_TEXT, 16, Context, 0, 1, 1 }, /* EcuId */", tableDb);
            string database = Read(folder, "Database.c");
            StringAssert.Contains("{      12       ,Table0             ,4             }", database);
            StringAssert.Contains("ENUMDec_List VarDecEnum_1[3]=", database);
            StringAssert.Contains("{ \"Running\", \"Engine is running\", 0, \"Engine|Status\", \"Yes\", \"No\", 0},", database);
            StringAssert.Contains("\\\"target\\\"", database);
            StringAssert.Contains("<Errors>0</Errors>", File.ReadAllText(Path.Combine(folder, "run.log")));
            // The XCP table is written only under -xcptdb.
            Assert.IsFalse(File.Exists(Path.Combine(folder, "out", "MotoCoder_Services_XCPSlaveTableDB.c")));
        }

        [Test]
        public void XcpSwitchWritesOnlyTheXcpTableAndTheReaddressedXml()
        {
            string folder = FolderWithSample();

            // -xcptdb replaces the normal outputs instead of adding to them. -u writes the VarDecs
            // back out with the online addresses they were given.
            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -o out -xcptdb -u updated.xml", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            string xcp = Read(folder, "MotoCoder_Services_XCPSlaveTableDB.c");
            StringAssert.Contains("{ 0x80000000, (void* __FAR_POINTER) &IdleTarget, 1, 1, 0, 2 }, /* IdleTarget */", xcp);
            StringAssert.Contains("{ 0x40000017, (void* __FAR_POINTER) &SparkMap, 0, 1, 0, 24 }, /* SparkMap */", xcp);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "out", "TableDB.c")));
            Assert.IsFalse(File.Exists(Path.Combine(folder, "out", "Database.c")));
            MotoTuneDll updated = MotoTuneDll.Load(Path.Combine(folder, "updated.xml"));
            Assert.AreEqual(0x80000002u, Array.Find(updated.VarDecs, v => v.Name == "EcuId").OnlineAddress);
        }

        [Test]
        public void MissingVarDecFileIsReportedWithUsage()
        {
            string folder = ProgramRunner.NewFolder();

            ProgramResult result = ProgramRunner.Run(Exe, "-m nothere.xml -o .", folder);

            // A failure exits with 1, puts the reason on standard error and the usage on standard
            // output.
            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("nothere.xml does not exist", result.Error);
            StringAssert.Contains("Please provide a valid MotoTune XML path", result.Error);
            StringAssert.Contains("usage:", result.Output);
        }

        [Test]
        public void DoubleDashSwitchEndsParsingAndTheNextSwitchStillApplies()
        {
            string folder = FolderWithSample();

            // A leading double-dash switch must not stop the switches after it. TableDB.c
            // appearing shows that -m and -o were still read.
            ProgramResult result = ProgramRunner.Run(Exe, "--verbose -m VarDecs.xml -o out -l run.log", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.IsTrue(File.Exists(Path.Combine(folder, "out", "TableDB.c")));
        }

        private const string Access = " Access='RO RW RW RW' Class='Var' Type='UInt16' ";

        /// <summary>
        /// Table 1 has no entries, so it gets the first VarDec, a. In table 2, items 1 and 2 are
        /// missing and are filled with b, table 2's first entry. That gives b b b c and a length of
        /// 4.
        /// </summary>
        [Test]
        public void ItemGapsAreFilledWithTheFirstEntryAndEmptyTablesWithTheFirstVarDec()
        {
            string folder = ProgramRunner.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            File.WriteAllText(Path.Combine(folder, "v.xml"),
                "<MotoTuneDll><VarDecs>" +
                "<VarDec Name='a' Table='0' Item='0'" + Access + "/>" +
                "<VarDec Name='b' Table='2' Item='0'" + Access + "/>" +
                "<VarDec Name='c' Table='2' Item='3'" + Access + "/>" +
                "</VarDecs></MotoTuneDll>");

            ProgramResult result = ProgramRunner.Run(Exe, "-m v.xml -o out -nodll", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            string tableDb = Read(folder, "TableDB.c");
            Assert.AreEqual(new[] { "a" }, Names(tableDb, 0));
            Assert.AreEqual(new[] { "a" }, Names(tableDb, 1));
            Assert.AreEqual(new[] { "b", "b", "b", "c" }, Names(tableDb, 2));
            StringAssert.Contains("{ Table2, 4 },", tableDb);
        }

        /// <summary>
        /// Two address ranges appear, 0x40000000 and 0x80000000. Within a range, addresses follow
        /// table then item, not file order: early (table 0) takes 0x40000000 and late (table 1)
        /// follows at 0x40000002. The second early reuses the first one's address.
        /// </summary>
        [Test]
        public void XcpAddressesFollowTableAndItemAndRepeatedNamesShareOne()
        {
            string folder = ProgramRunner.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            File.WriteAllText(Path.Combine(folder, "v.xml"),
                "<MotoTuneDll><VarDecs>" +
                "<VarDec Name='late' Table='1' Item='0' Storage='Temp'" + Access + "/>" +
                "<VarDec Name='early' Table='0' Item='1' Storage='Temp'" + Access + "/>" +
                "<VarDec Name='cal' Table='0' Item='2' Storage='Context'" + Access + "/>" +
                "<VarDec Name='early' Table='0' Item='3' Storage='Temp'" + Access + "/>" +
                "<VarDec Name='txt' Table='0' Item='4' Storage='Temp' Class='Text' Type='Text' TextLen='5' Access='RO RO RO RO' />" +
                "</VarDecs></MotoTuneDll>");

            ProgramResult result = ProgramRunner.Run(Exe, "-m v.xml -o out -xcptdb -u u.xml", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            VarDec[] v = MotoTuneDll.Load(Path.Combine(folder, "u.xml")).VarDecs;
            Assert.AreEqual(0x40000002u, v[0].OnlineAddress);
            Assert.AreEqual(0x40000000u, v[1].OnlineAddress);
            Assert.AreEqual(0x80000000u, v[2].OnlineAddress);
            Assert.AreEqual(0x40000000u, v[3].OnlineAddress);
            Assert.AreEqual(0x80000002u, v[4].OnlineAddress);
        }

        private static string[] Names(string tableDb, int table)
        {
            string body = Regex.Match(tableDb, "Table" + table + @"\[\][^{]*\{(.*?)\n\};", RegexOptions.Singleline).Groups[1].Value;
            MatchCollection names = Regex.Matches(body, @"/\* (\w+) \*/");
            string[] result = new string[names.Count];
            for (int i = 0; i < names.Count; i++)
                result[i] = names[i].Groups[1].Value;
            return result;
        }
    }
}
