using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace Obtanix.DBCFile.Tests
{
    [TestFixture]
    public class DbcInterfaceTest
    {
        /// <summary>
        /// The native parser is loaded from the folder of the test assembly, so the library has to
        /// be copied beside it.
        /// </summary>
        private static readonly string Parser =
            Path.Combine(Path.GetDirectoryName(typeof(DbcInterfaceTest).Assembly.Location), "libcandb.so");

        /// <summary>
        /// The database covers an extended identifier, a big-endian signed signal, a value table,
        /// multiplexing, a database default, and a float signal.
        /// </summary>
        private const string Database = @"VERSION """"
NS_ :
	CM_
	BA_DEF_
BS_:
BU_: Engine Gateway

BO_ 2566844926 EngineData: 8 Engine
 SG_ EngineSpeed : 0|16@1+ (0.125,0) [0|8031.875] ""rpm"" Gateway
 SG_ EngineTemp : 23|8@0- (1,-40) [-40|215] ""degC"" Gateway
 SG_ GearState : 32|4@1+ (1,0) [0|15] """" Gateway

BO_ 256 Status: 16 Gateway
 SG_ Mode M : 0|8@1+ (1,0) [0|255] """" Engine
 SG_ Pressure m1 : 8|16@1+ (0.1,0) [0|6553.5] ""kPa"" Engine

BO_ 512 Fast: 64 Gateway
 SG_ Value : 0|32@1- (1,0) [0|0] """" Engine

CM_ BO_ 2566844926 ""Engine values"";
CM_ SG_ 256 Mode ""Selects the meaning of bytes 1 and 2"";
BA_DEF_ BO_ ""GenMsgCycleTime"" INT 0 10000;
BA_DEF_ BO_ ""VFrameFormat"" ENUM ""StandardCAN"",""ExtendedCAN"",""StandardCAN_FD"";
BA_DEF_ BO_ ""CANFD_BRS"" ENUM ""0"",""1"";
BA_DEF_DEF_ ""CANFD_BRS"" ""1"";
BA_ ""GenMsgCycleTime"" BO_ 256 100;
BA_ ""VFrameFormat"" BO_ 256 2;
BA_ ""VFrameFormat"" BO_ 512 2;
BA_ ""CANFD_BRS"" BO_ 512 0;
BA_ ""VFrameFormat"" BO_ 2566844926 1;
VAL_ 2566844926 GearState 0 ""Park"" 3 ""Drive"" ;
SIG_VALTYPE_ 512 Value : 1;
";

        private static List<DbcMessage> Parse(string text, string parser, List<string> messages)
        {
            // A fresh file name per call keeps parses from different tests apart.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dbc");
            File.WriteAllText(file, text);
            // ParseDbcFile throws without a UserMessageCallback, so every parse here routes its
            // reports into the caller's list.
            DbcInterface dbc = new DbcInterface { UserMessageCallback = messages.Add };
            return dbc.ParseDbcFile(parser, file);
        }

        [Test]
        public void ReadsMessagesSignalsAttributesAndValueTables()
        {
            List<string> reports = new List<string>();
            List<DbcMessage> messages = Parse(Database, Parser, reports);

            CollectionAssert.IsEmpty(reports);
            Assert.AreEqual(3, messages.Count);

            DbcMessage engine = messages[0];
            Assert.AreEqual("EngineData", engine.Name);
            // In the file, the identifier 2566844926 is 0x80000000 plus 0x18FEF1FE. The high bit
            // marks an extended frame, and the reader reports the remaining 29 bits.
            Assert.AreEqual(0x18FEF1FEu, engine.Identifier);
            Assert.IsTrue(engine.Extended);
            Assert.AreEqual(8, engine.Length);
            Assert.AreEqual("Engine values", engine.Comment);
            Assert.IsNull(engine.GenMsgCycleTime);
            Assert.IsFalse(engine.UseCanFD, "VFrameFormat 1 is not CAN FD");
            Assert.AreEqual(ByteOrder.LittleEndian, engine.Signals[0].ByteOrder);
            Assert.AreEqual(0.125, engine.Signals[0].Factor);
            Assert.AreEqual("rpm", engine.Signals[0].Units);
            DbcSignal temperature = engine.Signals[1];
            Assert.AreEqual(ByteOrder.BigEndian, temperature.ByteOrder);
            Assert.IsTrue(temperature.Signed);
            // For a big-endian (@0) signal the start bit stays as written in the file, 23.
            Assert.AreEqual(23, temperature.StartBit);
            Assert.AreEqual(-40, temperature.Offset);
            Assert.AreEqual(-40, temperature.Minimum);
            List<NamedValue> gears = engine.Signals[2].ValueList;
            Assert.AreEqual(2, gears.Count);
            Assert.AreEqual("Drive", gears[1].Name);
            Assert.AreEqual(3, gears[1].Value);

            DbcMessage status = messages[1];
            Assert.IsFalse(status.Extended);
            Assert.AreEqual(0x100u, status.Identifier);
            // Only message 256 sets GenMsgCycleTime, which is why EngineData reports null for it.
            Assert.AreEqual(100.0, status.GenMsgCycleTime);
            Assert.IsTrue(status.UseCanFD);
            Assert.AreEqual(true, status.CanFD_BRS, "the database default applies");
            Assert.IsTrue(status.Signals[0].Multiplexor);
            Assert.AreEqual("Selects the meaning of bytes 1 and 2", status.Signals[0].Comment);
            Assert.IsTrue(status.Signals[1].Multiplexed);
            Assert.IsNull(status.Signals[1].ValueList);

            DbcMessage fast = messages[2];
            Assert.IsTrue(fast.UseCanFD);
            Assert.AreEqual(false, fast.CanFD_BRS, "the message's own value wins over the default");
            Assert.AreEqual(DbcValueType.Float, fast.Signals[0].ValueType);
        }

        [Test]
        public void SyntaxErrorIsReportedThroughTheCallback()
        {
            List<string> reports = new List<string>();
            // Here the identifier and name are swapped, which the grammar rejects. The result is
            // null and a single report, not an exception.
            List<DbcMessage> messages = Parse("BO_ Engine 100: 8 Node\n", Parser, reports);

            Assert.IsNull(messages);
            Assert.AreEqual(new[] { "Error: Could not parse DBC file, returned result M_CDB_YYERROR" }, reports);
        }

        [Test]
        public void MissingParserLibraryIsReported()
        {
            List<string> reports = new List<string>();
            List<DbcMessage> messages = Parse(Database, "no-such-parser.so", reports);

            Assert.IsNull(messages);
            // A parser library that cannot be loaded is reported through the callback the same way
            // as a syntax error.
            Assert.AreEqual(new[] { "Error: Failed to access DLL at no-such-parser.so" }, reports);
        }

        [Test]
        public void ParsingWithoutCallbackIsRefused()
        {
            // Without a callback the call throws instead of returning null, whatever the file and
            // library.
            Assert.Throws<InvalidProgramException>(() => new DbcInterface().ParseDbcFile(Parser, "x.dbc"));
        }
    }
}
