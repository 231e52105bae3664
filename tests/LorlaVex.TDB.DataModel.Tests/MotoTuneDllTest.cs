using System.IO;
using LorlaVex.TDB.DataModel;
using NUnit.Framework;

namespace LorlaVex.TDB.DataModel.Tests
{
    [TestFixture]
    public class MotoTuneDllTest
    {
        [Test]
        public void NamesOfTheOtherVocabulariesReadAsTheSameClassAndSaveUnderTheFirstName()
        {
            string path = Path.GetTempFileName();
            // Fixed, Matrix, MAP_SCANNER, U16 and Float64 are names from other vocabularies. They
            // must read as ClassID.Var, Array and Map and as TypeID.UInt16 and Double.
            File.WriteAllText(path,
                "<MotoTuneDll><VarDecs>" +
                "<VarDec Name='a' Class='Fixed' Type='U16' Update='10ms' OnlineAddress='0x80000000' TextLen='7' />" +
                "<VarDec Name='b' Class='Matrix' Type='Float64' />" +
                "<VarDec Name='c' Class='MAP_SCANNER' Type='S8' />" +
                "</VarDecs></MotoTuneDll>");

            MotoTuneDll dll = MotoTuneDll.Load(path);
            Assert.AreEqual(ClassID.Var, dll.VarDecs[0].Class);
            Assert.AreEqual(TypeID.UInt16, dll.VarDecs[0].Type);
            Assert.AreEqual(UpdateID._10ms, dll.VarDecs[0].Update);
            // The hex text parses to an unsigned value above int.MaxValue, hence the u suffix.
            Assert.AreEqual(0x80000000u, dll.VarDecs[0].OnlineAddress);
            Assert.AreEqual(ClassID.Array, dll.VarDecs[1].Class);
            Assert.AreEqual(TypeID.Double, dll.VarDecs[1].Type);
            Assert.AreEqual(ClassID.Map, dll.VarDecs[2].Class);
            Assert.IsNotNull(dll.UnknownElements);
            // With every element known, UnknownElements is an empty array rather than null.
            Assert.AreEqual(0, dll.UnknownElements.Length);

            dll.Save(path);
            string saved = File.ReadAllText(path);
            // Saving writes the first names. Storage="Temp" appears although the input gave no
            // Storage.
            StringAssert.Contains("Class=\"Var\" Type=\"UInt16\" Storage=\"Temp\" Update=\"10ms\"", saved);
            StringAssert.Contains("Class=\"Array\" Type=\"Double\"", saved);
            StringAssert.Contains("TextLen=\"7\"", saved);
            File.Delete(path);
        }

        [Test]
        public void EnumDefCopyIsDeep()
        {
            EnumDef source = new EnumDef();
            source.Items = new NamedValue[] { new NamedValue("a b", 1) };
            EnumDef copy = new EnumDef(source);
            // The copy must own its items: renaming one leaves the source item unchanged.
            copy.Items[0].Name = "a_b";
            Assert.AreEqual("a b", source.Items[0].Name);
        }
    }
}
