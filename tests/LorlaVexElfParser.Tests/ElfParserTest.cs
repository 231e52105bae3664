using System;
using System.IO;
using System.Linq;
using DeveloperTools.Tests;
using LorlaVex.Elf.DataModel;
using NUnit.Framework;

namespace LorlaVex.Elf.Parser.Tests
{
    /// <summary>
    /// Runs LorlaVexElfParser.exe on ELF files built here from sample.c.
    /// </summary>
    [TestFixture]
    public class ElfParserTest
    {
        /// <summary>
        /// Shared by all tests; sample.elf is built once in OneTimeSetUp, and later tests add their
        /// own files beside it.
        /// </summary>
        private string folder;
        private string exe;

        /// <summary>Builds sample.c as a 32-bit little-endian executable with DWARF 4.</summary>
        public static string BuildSample(string folder)
        {
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "sample.c"), Path.Combine(folder, "sample.c"));
            // -m32 with -gdwarf-4 gives a 32-bit little-endian ELF with DWARF 4. -O0 keeps the
            // variables in place. -nostdlib -static with entry main links without a C runtime.
            ProgramRunner.Tool(folder, "gcc", "-m32 -gdwarf-4 -O0 -nostdlib -static -Wl,-e,main sample.c -o sample.elf");
            return "sample.elf";
        }

        [OneTimeSetUp]
        public void BuildElf()
        {
            folder = ProgramRunner.NewFolder();
            exe = ProgramRunner.Exe("LorlaVexElfParser.exe");
            BuildSample(folder);
        }

        [OneTimeTearDown]
        public void RemoveFolder()
        {
            // Recursive, so every ELF, dump and XML written by the tests goes with the folder.
            Directory.Delete(folder, true);
        }

        private Document Run(string arguments, string xml)
        {
            ProgramResult result = ProgramRunner.Run(exe, arguments, folder);
            // Output and error go into the failure message so a failed parse shows what the tool
            // reported.
            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            return Document.Load(Path.Combine(folder, xml));
        }

        private static Variable Variable(Document document, string name)
        {
            // Single fails the test unless there is exactly one sample.c unit. SingleOrDefault
            // gives null for a variable that was left out, which the declared-only checks rely on.
            return document.CompilationUnits.Single(cu => cu.Name == "sample.c").Variables.SingleOrDefault(v => v.Name == name);
        }

        [Test]
        public void DefaultsWriteSymbolsSectionsAndDefinedVariables()
        {
            Document document = Run("-i sample.elf", "sample.elf.xml");

            Assert.IsFalse(document.IsBigEndianTarget);
            Symbol counter = document.GlobalSymbolDictionary["counter"];
            Assert.AreEqual(".data", counter.Section);
            Assert.AreEqual(4U, counter.Size);
            Assert.AreEqual(counter.Address, Variable(document, "counter").Address);
            Assert.AreEqual(document.GlobalSymbolDictionary["gear_speed"].Address, Variable(document, "gear_speed").Address);
            Assert.AreEqual(6UL, Variable(document, "gear_speed").SizeInBytes);

            // static symbols go to the non-global list only
            Assert.IsFalse(document.GlobalSymbolDictionary.ContainsKey("hidden_total"));
            Assert.IsTrue(document.NonGlobalSymbols.Any(s => s.Name == "hidden_total" && s.Section == ".bss"));

            // declared-only variables are left out by default, and no section bytes are written
            Assert.IsNull(Variable(document, "external_only"));
            Section data = document.Sections.Single(s => s.Name == ".data");
            Assert.AreEqual(Section.EType.PROGBITS, data.Type);
            // Without -incl_sect_bin, section bytes are never written, even for a PROGBITS
            // section.
            Assert.IsNull(data.Contents);
            Assert.AreEqual(Section.EType.NOBITS, document.Sections.Single(s => s.Name == ".bss").Type);

            // DWARF 4 gives the unit's high pc as a length from its low pc
            CompilationUnit unit = document.CompilationUnits.Single();
            // main is the unit's only subprogram, so a correctly computed unit end equals main's
            // end.
            Assert.AreEqual(unit.Subprograms.Single().EndingAddress, unit.EndingAddress);
        }

        [Test]
        public void UnitEndingWithoutClosingEntriesKeepsItsRoot()
        {
            // Drop the last two bytes of the unit (the ends of main's and the unit's child lists)
            ProgramRunner.Tool(folder, "objcopy", "--dump-section .debug_info=info.bin sample.elf");
            byte[] info = File.ReadAllBytes(Path.Combine(folder, "info.bin"));
            // The copy drops the last two bytes; for a 200-byte section, cut is 198 bytes long.
            byte[] cut = new byte[info.Length - 2];
            Array.Copy(info, cut, cut.Length);
            // The first four bytes of a 32-bit DWARF unit hold its length after those four bytes.
            // That length must shrink by the same 2 bytes, or the unit would run past the section
            // end. BitConverter uses the host's byte order, so this matches the little-endian ELF
            // on a little-endian host.
            Array.Copy(BitConverter.GetBytes(BitConverter.ToUInt32(info, 0) - 2), cut, 4);
            File.WriteAllBytes(Path.Combine(folder, "cut.bin"), cut);
            // The changed section goes into a new cut.elf, so sample.elf stays intact for the
            // other tests.
            ProgramRunner.Tool(folder, "objcopy", "--update-section .debug_info=cut.bin sample.elf cut.elf");

            Document document = Run("-i cut.elf", "cut.elf.xml");

            CompilationUnit unit = document.CompilationUnits.Single();
            Assert.AreEqual("sample.c", unit.Name);
            Assert.AreEqual(document.GlobalSymbolDictionary["counter"].Address, Variable(document, "counter").Address);
        }

        [Test]
        public void VariablesCarryTheModelTypeNamespaces()
        {
            Document document = Run("-i sample.elf -o types.xml", "types.xml");

            Assert.AreEqual(TypeReference.TypeNamespace.Fundamental, Variable(document, "counter").TypeReference.Namespace);
            Assert.AreEqual(TypeReference.TypeNamespace.Struct, Variable(document, "engine_limits").TypeReference.Namespace);
            Assert.AreEqual(TypeReference.TypeNamespace.TypeDefinition, Variable(document, "pump_limits").TypeReference.Namespace);
            Assert.AreEqual(TypeReference.TypeNamespace.Enumeration, Variable(document, "current_gear").TypeReference.Namespace);
            // The first modifier on the pointer variable's type must be the pointer.
            Assert.IsInstanceOf<PointerModifier>(Variable(document, "sample_cursor").TypeReference.TypeModifiers[0]);

            CompilationUnit unit = document.CompilationUnits.Single();
            Enumeration gear = unit.Enums.Single(e => e.Name == "gear");
            Assert.AreEqual(new[] { "GEAR_PARK", "GEAR_FIRST", "GEAR_SECOND", "GEAR_COUNT" }, gear.Enumerators.Select(e => e.Name).ToArray());
            Assert.AreEqual(2UL, gear.Enumerators[2].Value);
            Member maximum = unit.Structs.Single(s => s.Name == "limits").Members.Single(m => m.Name == "maximum");
            Assert.AreEqual(2UL, maximum.Offset);
            Assert.AreEqual("limits", unit.TypeDefs.Single(t => t.Name == "limits_t").TypeReference.Name);
            Assert.AreEqual("main", unit.Subprograms.Single().Name);
        }

        [Test]
        public void IncludeSectionBinaryWritesSectionBytes()
        {
            Document document = Run("-i sample.elf -o binary.xml -incl_sect_bin", "binary.xml");

            byte[] data = document.Sections.Single(s => s.Name == ".data").Contents;
            // counter = 7 is the first word of .data, little-endian
            Assert.AreEqual(new byte[] { 7, 0, 0, 0 }, data.Take(4).ToArray());
            Assert.IsNull(document.Sections.Single(s => s.Name == ".bss").Contents);
        }

        [Test]
        public void IncludeAllKeepsDeclaredOnlyVariables()
        {
            Document document = Run("-i sample.elf -o all.xml -compilation_unit_variables include_all", "all.xml");

            Variable declared = Variable(document, "external_only");
            Assert.IsNotNull(declared);
            // A declared-only variable is kept with include_all but has no address.
            Assert.IsNull(declared.Address);
        }

        [Test]
        public void DoubleDashSwitchIsSkippedAndTheRestStillRuns()
        {
            Document document = Run("--verbose -i sample.elf -o dash.xml", "dash.xml");

            Assert.AreEqual(".data", document.GlobalSymbolDictionary["counter"].Section);
        }

        [Test]
        public void MissingInputShowsUsageAndFails()
        {
            ProgramResult result = ProgramRunner.Run(exe, "-i missing.elf", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("missing.elf does not exist", result.Error);
            StringAssert.Contains("Please provide the path to an ELF file.", result.Error);
            StringAssert.Contains("usage:", result.Output);
            // Failing on a missing input must not leave an output XML behind.
            Assert.IsFalse(File.Exists(Path.Combine(folder, "missing.elf.xml")));
        }

        [Test]
        public void ArrayOfPointersCountsEveryElement()
        {
            // Only the first element is initialised, so the whole array must still be counted from
            // its type, not from its initialiser.
            File.WriteAllText(Path.Combine(folder, "pointers.c"), "int value;\nint *table[3] = { &value };\nint main(void) { return *table[0]; }\n");
            ProgramRunner.Tool(folder, "gcc", "-m32 -gdwarf-4 -O0 -nostdlib -static -Wl,-e,main pointers.c -o pointers.elf");

            Document document = Run("-i pointers.elf", "pointers.elf.xml");

            // Three elements of 4-byte pointers in a 32-bit build: 3 × 4 = 12 bytes.
            Assert.AreEqual(12UL, document.CompilationUnits.Single().Variables.Single(v => v.Name == "table").SizeInBytes);
        }

        [Test]
        public void BigEndianElfIsReadInItsByteOrder()
        {
            // clang compiles sample.c for big-endian PowerPC and ld.lld links it with entry main,
            // so no PowerPC gcc is needed.
            ProgramRunner.Tool(folder, "clang", "--target=powerpc-unknown-linux-gnu -gdwarf-4 -O0 -c sample.c -o sample-be.o");
            ProgramRunner.Tool(folder, "ld.lld", "-e main sample-be.o -o sample-be.elf");

            Document document = Run("-i sample-be.elf", "sample-be.elf.xml");

            Assert.IsTrue(document.IsBigEndianTarget);
            Symbol counter = document.GlobalSymbolDictionary["counter"];
            Assert.AreEqual(".data", counter.Section);
            Assert.AreEqual(4U, counter.Size);
            Assert.AreEqual(counter.Address, Variable(document, "counter").Address);
            Assert.AreEqual(TypeReference.TypeNamespace.Enumeration, Variable(document, "current_gear").TypeReference.Namespace);
            // Struct member offsets must come out the same as in the little-endian build.
            Assert.AreEqual(2UL, document.CompilationUnits.Single().Structs.Single(s => s.Name == "limits").Members.Single(m => m.Name == "maximum").Offset);
        }
    }
}
