using System.IO;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace LorlaVex.ASAP2.Tests
{
    [TestFixture]
    public class Asap2GeneratorTest
    {
        private static readonly string Exe = ProgramRunner.Exe("LorlaVex.ASAP2.exe");

        /// <summary>
        /// Copies the sample shipped in data next to the exe, so each run writes its output into a
        /// folder of its own.
        /// </summary>
        private static string FolderWithSample()
        {
            string folder = ProgramRunner.NewFolder();
            File.Copy(Path.Combine(Path.GetDirectoryName(Exe), "data", "VarDecs.xml"), Path.Combine(folder, "VarDecs.xml"));
            return folder;
        }

        /// <summary>
        /// Wraps the given VarDec elements in a minimal file. Every single quote becomes a double
        /// quote, so attribute values here cannot contain an apostrophe.
        /// </summary>
        private static string FolderWith(string varDecs)
        {
            string folder = ProgramRunner.NewFolder();
            File.WriteAllText(Path.Combine(folder, "VarDecs.xml"),
                "<MotoTuneDll DllName='T.dll'><VarDecs>" + varDecs.Replace('\'', '"') + "</VarDecs></MotoTuneDll>");
            return folder;
        }

        /// <summary>
        /// -m and -o are relative to the folder, which is the working folder of the run.
        /// </summary>
        private static string Generate(string folder, string arguments)
        {
            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -o out.a2l " + arguments, folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            return File.ReadAllText(Path.Combine(folder, "out.a2l"));
        }

        [Test]
        public void DefaultModeWritesEachVarDecAsItsKindWithAddressLimitsAndConversion()
        {
            string folder = FolderWithSample();

            string a2l = Generate(folder, "");

            StringAssert.StartsWith("ASAP2_VERSION 1 60\n/begin PROJECT DemoEcu \"\"\n  /begin MODULE DemoEcu \"\"", a2l);
            StringAssert.Contains("BYTE_ORDER LITTLE_ENDIAN", a2l);
            StringAssert.Contains("/begin MEASUREMENT EngineSpeed \"Crankshaft speed\" UWORD CompuMethod_1 0 0 0 8000\n      ECU_ADDRESS 0x40001000\n", a2l);
            StringAssert.Contains("/begin CHARACTERISTIC FuelTrim \"Trim per cylinder\" VAL_BLK 0x00020000 RecordLayout_1 0 CompuMethod_7 -50 50\n      MATRIX_DIM 4 1 1\n", a2l);
            // Linear conversion of 0.01 * raw + 0, so a raw 100 shows as 1.00 %.
            StringAssert.Contains("/begin COMPU_METHOD CompuMethod_7 \"\" LINEAR \"%7.2\" \"%\"\n      COEFFS_LINEAR 0.01 0\n", a2l);
            StringAssert.Contains("/begin CHARACTERISTIC SparkMap \"Spark advance over load and speed\" MAP 0x00020014", a2l);
            StringAssert.Contains("/begin AXIS_DESCR COM_AXIS EngineLoad CompuMethod_8 3 0 100\n        AXIS_PTS_REF LoadAxis\n", a2l);
            StringAssert.Contains("/begin AXIS_PTS RpmAxis \"Speed breakpoints\" 0x00020008 EngineSpeed RecordLayout_2 0 CompuMethod_1 4 0 8000", a2l);
            StringAssert.Contains("/begin CHARACTERISTIC EcuId \"Calibration identifier\" ASCII 0x00020030", a2l);
            // Double quotes inside a description are written escaped as \".
            StringAssert.Contains("/begin MEASUREMENT IdleTarget \"Idle speed \\\"target\\\"\"", a2l);
            StringAssert.Contains("<Errors>0</Errors>", File.ReadAllText(Path.Combine(folder, "out.a2l.log")));
        }

        [Test]
        public void VirtualCalSpacePacksAddressesAndPrintsThemUnsigned()
        {
            string a2l = Generate(FolderWithSample(), "-u VirtualCalSpace");

            // Calibrations are packed from 0x80000000 with no padding (ALIGNMENT_BYTE 1), 0x49 =
            // 73 bytes in all, and measurements take 4 bytes from 0x40000000. Addresses at or
            // above 0x80000000 print as unsigned hex, not negative.
            StringAssert.Contains("/begin MEMORY_SEGMENT CAL \"\" CODE EEPROM INTERN 0x80000000 0x00000049 -1 -1 -1 -1 -1", a2l);
            StringAssert.Contains("/begin MEMORY_SEGMENT MeasRAM \"\" DATA RAM INTERN 0x40000000 0x00000004 -1 -1 -1 -1 -1", a2l);
            StringAssert.Contains("ALIGNMENT_BYTE 1", a2l);
            StringAssert.Contains("/begin CHARACTERISTIC IdleTarget \"Idle speed \\\"target\\\"\" VALUE 0x80000000 ", a2l);
            // SparkMap starts 0x15 = 21 bytes into the packed calibration segment.
            StringAssert.Contains("/begin CHARACTERISTIC SparkMap \"Spark advance over load and speed\" MAP 0x80000015 ", a2l);
            StringAssert.Contains("/begin MEASUREMENT StatusFlags.Fault \"A fault is stored\" UBYTE CompuMethod_6 0 0 0 1\n      ECU_ADDRESS 0x40000003\n", a2l);
        }

        [Test]
        public void Asap1bFileWithMsbLastSetsTheByteOrder()
        {
            string folder = FolderWithSample();
            File.WriteAllText(Path.Combine(folder, "ccp.xml"), "<ASAP1B_CCP><BYTE_ORDER>MSB_LAST</BYTE_ORDER></ASAP1B_CCP>");

            StringAssert.Contains("BYTE_ORDER MSB_LAST", Generate(folder, "-asap1b ccp.xml"));
        }

        [Test]
        public void MissingAsap1bFileOnlyWarns()
        {
            string folder = FolderWithSample();

            StringAssert.Contains("BYTE_ORDER LITTLE_ENDIAN", Generate(folder, "-asap1b nothere.xml"));
            StringAssert.Contains("ASAP1B_CCP file does not exist: nothere.xml", File.ReadAllText(Path.Combine(folder, "out.a2l.log")));
        }

        [Test]
        public void DoubleTokenSwitchIsSkippedAndTheRestParsed()
        {
            string folder = FolderWithSample();

            // An unknown switch starting with two dashes is skipped, and the switches after it
            // still take effect.
            ProgramResult result = ProgramRunner.Run(Exe, "--x -m VarDecs.xml -o out.a2l", folder);

            Assert.AreEqual(0, result.ExitCode, result.Error);
            Assert.IsTrue(File.Exists(Path.Combine(folder, "out.a2l")));
        }

        [Test]
        public void LogInAMissingFolderIsReportedAfterTheA2lIsWritten()
        {
            string folder = FolderWithSample();

            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -o out.a2l -l nofolder/log.xml", folder);

            // Exit code 1, yet out.a2l exists: the A2L is written before the log, so a failing log
            // does not lose it.
            Assert.AreEqual(1, result.ExitCode);
            StringAssert.StartsWith("Failed to write log file: ", result.Error);
            Assert.IsTrue(File.Exists(Path.Combine(folder, "out.a2l")));
        }

        [Test]
        public void MissingTemplateIsRefused()
        {
            string folder = FolderWithSample();

            ProgramResult result = ProgramRunner.Run(Exe, "-m VarDecs.xml -o out.a2l -t nothere.xslt", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("XSLT transform path was provided incorrectly", result.Error);
            // A bad template stops the run before any output file is written.
            Assert.IsFalse(File.Exists(Path.Combine(folder, "out.a2l")));
        }

        [Test]
        public void FlashOrWriteAccessDecidesCharacteristicVersusMeasurement()
        {
            string varDecs =
                "<VarDec Name='inFlash' Class='Var' Type='UInt8' Storage='Flash' Access='RO RO RO RO' Table='0' Item='0' />" +
                "<VarDec Name='writable' Class='Var' Type='UInt8' Storage='Temp' Access='RW RW RW RW' Table='0' Item='1' />";

            string plain = Generate(FolderWith(varDecs), "");
            // Without a virtual calibration space, Flash storage makes a CHARACTERISTIC and write
            // access a READ_WRITE MEASUREMENT.
            StringAssert.Contains("/begin CHARACTERISTIC inFlash \"\" VALUE 0x00000000 RecordLayout_1 0 CompuMethod_1 0 0\n      READ_ONLY\n", plain);
            StringAssert.Contains("/begin MEASUREMENT writable \"\" UBYTE CompuMethod_1 0 0 0 0\n      READ_WRITE\n", plain);

            string virtualSpace = Generate(FolderWith(varDecs), "-u VirtualCalSpace");
            // With VirtualCalSpace the two swap: the writable variable gets the first calibration
            // address, 0x80000000.
            StringAssert.Contains("/begin MEASUREMENT inFlash ", virtualSpace);
            StringAssert.Contains("/begin CHARACTERISTIC writable \"\" VALUE 0x80000000 ", virtualSpace);
        }

        [Test]
        public void MapWithOnePrelookupForRowAndColumnTakesItsFullSize()
        {
            string a2l = Generate(FolderWith(
                "<VarDec Name='Ax' Class='OrdArray' Type='UInt8' Storage='Flash' Access='RW RW RW RW' OrdArrayLen='3' Table='0' Item='0' />" +
                "<VarDec Name='Sq' Class='Map' Type='UInt8' Storage='Flash' Access='RW RW RW RW' RowLen='3' ColLen='3' RowPrelookup='Ax' ColPrelookup='Ax' Table='0' Item='1' />" +
                "<VarDec Name='After' Class='Var' Type='UInt8' Storage='Flash' Access='RW RW RW RW' Table='0' Item='2' />"), "-u VirtualCalSpace");

            // Ax takes 3 bytes (0x80000000 to 0x80000002) and Sq takes 3 x 3 = 9 bytes (up to
            // 0x8000000B). After therefore lands at 0x8000000C, so the shared prelookup does not
            // shrink the map.
            StringAssert.Contains("/begin CHARACTERISTIC After \"\" VALUE 0x8000000C ", a2l);
        }

        [Test]
        public void CalibrationBitsShareTheParentAddressAndLayoutWithTheirMask()
        {
            string a2l = Generate(FolderWith(
                "<VarDec Name='F' Class='BitVar' Type='UInt8' Storage='Flash' Access='RW RW RW RW' OnlineAddress='0x100'>" +
                "<Bits><Bit Name='b' BitNumber='5' TrueText='on' FalseText='off' Group='G' /></Bits></VarDec>"), "");

            // BitNumber 5 gives mask 1 << 5 = 0x20. The bit keeps the parent's address 0x100 and
            // layout but has range 0 to 1, while the UInt8 parent has 0 to 255.
            StringAssert.Contains("/begin CHARACTERISTIC F.b \"\" VALUE 0x00000100 RecordLayout_1 0 CompuMethod_2 0 1\n      BIT_MASK 0x20\n", a2l);
            StringAssert.Contains("/begin CHARACTERISTIC F \"\" VALUE 0x00000100 RecordLayout_1 0 CompuMethod_1 0 255\n", a2l);
            // FalseText maps to 0 and TrueText to 1.
            StringAssert.Contains("/begin COMPU_VTAB CompuVtab_1 \"\" TAB_VERB 2\n      0 \"off\"\n      1 \"on\"\n", a2l);
            StringAssert.Contains("/begin FUNCTION G \"\"\n      /begin DEF_CHARACTERISTIC F.b /end DEF_CHARACTERISTIC\n", a2l);
        }

        [Test]
        public void EnumArrayIsOneBlockWithFixedAxesUnlessAColumnHasItsOwnEnum()
        {
            string headers =
                "<ColHeader><EnumDef><Item Name='x' Value='0' /><Item Name='y' Value='1' /></EnumDef></ColHeader>" +
                "<RowHeader><EnumDef><Item Name='r 0' Value='0' /><Item Name='r 1' Value='1' /><Item Name='r 2' Value='2' /></EnumDef></RowHeader>";
            string a2l = Generate(FolderWith(
                "<VarDec Name='Blk' Class='EnumArray' Type='UInt16' Storage='Flash' Access='RW RW RW RW' RowLen='3' ColLen='2' OnlineAddress='0x200'>" + headers + "</VarDec>" +
                "<VarDec Name='Per' Class='EnumArr' Type='UInt16' Storage='Flash' Access='RW RW RW RW' RowLen='3' ColLen='2' OnlineAddress='0x300'>" + headers +
                "<ColEnum Column='1'><EnumDef><Item Name='off' Value='0' /></EnumDef></ColEnum></VarDec>"), "");

            StringAssert.Contains("/begin CHARACTERISTIC Blk \"\" VAL_BLK 0x00000200 ", a2l);
            // Column count first, then row count: ColLen 2, RowLen 3.
            StringAssert.Contains("MATRIX_DIM 2 3 1", a2l);
            // Three row enum items give fixed axis points 0, 1 and 2.
            StringAssert.Contains("/begin AXIS_DESCR FIX_AXIS NO_INPUT_QUANTITY CompuMethod_3 3 0 3\n        /begin FIX_AXIS_PAR_LIST 0 1 2 /end FIX_AXIS_PAR_LIST\n", a2l);
            // Spaces in enum item names become underscores.
            StringAssert.Contains("0 \"r_0\"", a2l);
            // A column with its own enum splits Per into one VALUE per cell. Row 2, column 1 of a
            // two-column UInt16 array lies at (2 * 2 + 1) * 2 = 10 = 0xA, so 0x300 + 0xA = 0x30A.
            StringAssert.Contains("/begin CHARACTERISTIC Per.r_2.y \"\" VALUE 0x0000030A ", a2l);
            StringAssert.DoesNotContain("CHARACTERISTIC Per \"", a2l);
        }

        [Test]
        public void GroupPathsBuildTheFunctionTreeWithUniqueNames()
        {
            string a2l = Generate(FolderWith(
                "<VarDec Name='a' Class='Var' Type='UInt8' Storage='Temp' Access='RO RO RO RO' Group='A|X' Table='0' Item='0' />" +
                "<VarDec Name='b' Class='Var' Type='UInt8' Storage='Temp' Access='RO RO RO RO' Group='B|X' Table='0' Item='1' />" +
                "<VarDec Name='c' Class='Var' Type='UInt8' Storage='Temp' Access='RO RO RO RO' Group='A | X | Y' Table='0' Item='2' />"), "");

            // Group paths split on '|' with the spaces trimmed. X under A and X under B are
            // different functions, so the second becomes X_1, and c's path A | X | Y reuses A's X
            // and adds Y below it.
            StringAssert.Contains("/begin FUNCTION A \"\"\n      /begin SUB_FUNCTION X /end SUB_FUNCTION\n", a2l);
            StringAssert.Contains("/begin FUNCTION B \"\"\n      /begin SUB_FUNCTION X_1 /end SUB_FUNCTION\n", a2l);
            StringAssert.Contains("/begin FUNCTION X \"\"\n      /begin OUT_MEASUREMENT a /end OUT_MEASUREMENT\n      /begin SUB_FUNCTION Y /end SUB_FUNCTION\n", a2l);
            StringAssert.Contains("/begin FUNCTION X_1 \"\"\n      /begin OUT_MEASUREMENT b /end OUT_MEASUREMENT\n", a2l);
        }
    }
}
