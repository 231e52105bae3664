using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DeveloperTools.Tests;
using LorlaVex.TDB.DataModel;
using NUnit.Framework;

namespace LorlaVex.Tests
{
    /// <summary>
    /// Builds the sample ELF, turns it into ELF XML with LorlaVexElfParser.exe and resolves
    /// data/VarDecs.xml with VarDecAddressResolver.exe; addresses are read against nm.
    /// </summary>
    [TestFixture]
    public class AddressResolverTest
    {
        /// <summary>
        /// All tests share one folder, so each writes its output under a distinct name.
        /// </summary>
        private string folder;
        private string resolver;
        private Dictionary<string, uint> nm;

        [OneTimeSetUp]
        public void BuildElfXml()
        {
            folder = ProgramRunner.NewFolder();
            resolver = ProgramRunner.Exe("VarDecAddressResolver.exe");
            string testDirectory = TestContext.CurrentContext.TestDirectory;
            File.Copy(Path.Combine(testDirectory, "sample.c"), Path.Combine(folder, "sample.c"));
            File.Copy(Path.Combine(testDirectory, "data", "VarDecs.xml"), Path.Combine(folder, "VarDecs.xml"));

            // The ELF is 32-bit so every symbol address fits the uint values compared below.
            // Without a C runtime, main is the entry point.
            ProgramRunner.Tool(folder, "gcc", "-m32 -gdwarf-4 -O0 -nostdlib -static -Wl,-e,main sample.c -o sample.elf");
            // A flash copy of .data, 0x1000 above it, as the load image of the initialised RAM
            ProgramRunner.Tool(folder, "objcopy", "--dump-section .data=data.bin sample.elf");
            // The 0x1000 added to offline addresses in the InitialisedRAM test follows from this
            // section address. Moving it changes those expectations.
            ProgramRunner.Tool(folder, "objcopy", "--add-section .data_rom=data.bin --set-section-flags .data_rom=alloc,load,readonly,data --change-section-address .data_rom=0x0804D000 sample.elf sample.elf");

            nm = new Dictionary<string, uint>();
            foreach (string line in ProgramRunner.Tool(folder, "nm", "sample.elf").Split('\n'))
            {
                string[] parts = line.Split(' ');
                // Only "address type name" lines from nm are kept. Undefined symbols and blank
                // lines split into other shapes and are skipped.
                if (parts.Length == 3)
                {
                    nm[parts[2]] = uint.Parse(parts[0], NumberStyles.HexNumber);
                }
            }

            ProgramResult elfXml = ProgramRunner.Run(ProgramRunner.Exe("LorlaVexElfParser.exe"), "-i sample.elf -o sample.xml", folder);
            Assert.AreEqual(0, elfXml.ExitCode, elfXml.Output + elfXml.Error);
        }

        [OneTimeTearDown]
        public void RemoveFolder()
        {
            Directory.Delete(folder, true);
        }

        private static VarDec VarDec(MotoTuneDll document, string name)
        {
            return document.VarDecs.Single(v => v.Name == name);
        }

        [Test]
        public void ResolvesScalarsElementsMembersAndTypedefChains()
        {
            ProgramResult result = ProgramRunner.Run(resolver, "-i VarDecs.xml -e sample.xml -o resolved.xml", folder);

            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            MotoTuneDll resolved = MotoTuneDll.Load(Path.Combine(folder, "resolved.xml"));
            Assert.AreEqual(nm["counter"], VarDec(resolved, "Counter").OnlineAddress);
            // an enum variable named by Name alone
            Assert.AreEqual(nm["current_gear"], VarDec(resolved, "current_gear").OnlineAddress);
            // int samples[8]: element 3
            Assert.AreEqual(nm["samples"] + 3 * 4, VarDec(resolved, "SampleThree").OnlineAddress);
            // struct limits { char tag; speed_t maximum; int table[4]; }
            Assert.AreEqual(nm["engine_limits"] + 2, VarDec(resolved, "EngineMaximum").OnlineAddress);
            // tag sits at 0 and maximum at 2, so table starts at 4. table[2] is then 4 + 2 * 4 =
            // 12 bytes in.
            Assert.AreEqual(nm["engine_limits"] + 4 + 2 * 4, VarDec(resolved, "EngineTableTwo").OnlineAddress);
            // limits_t pump_limits: the typedef is followed to the struct
            Assert.AreEqual(nm["pump_limits"] + 2, VarDec(resolved, "PumpMaximum").OnlineAddress);
            // speed_t gear_speed[GEAR_COUNT], indexed by the enumerator GEAR_SECOND (2)
            Assert.AreEqual(nm["gear_speed"] + 2 * 2, VarDec(resolved, "SecondGearSpeed").OnlineAddress);
            // without -InitialisedRAM no offline address is set
            Assert.AreEqual(0U, VarDec(resolved, "Counter").OfflineAddress);
        }

        [Test]
        public void UnknownNameAndSharedWritableAddressAreReported()
        {
            ProgramResult result = ProgramRunner.Run(resolver, "-i VarDecs.xml -e sample.xml -o reported.xml", folder);

            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            StringAssert.Contains("VarDec Missing not found in ELF", result.Output);
            StringAssert.Contains("Found 1 vardecs with errors", result.Output);
            // The shared address is printed as eight uppercase hex digits.
            StringAssert.Contains("Vardecs CounterAlias and Counter share the same address of 0x" + nm["counter"].ToString("X8"), result.Output);
            // A name the ELF does not contain keeps an online address of 0 and counts as the one
            // VarDec with errors.
            Assert.AreEqual(0U, VarDec(MotoTuneDll.Load(Path.Combine(folder, "reported.xml")), "Missing").OnlineAddress);
        }

        [Test]
        public void InitialisedRamMapsDataItemsToTheirFlashCopy()
        {
            // Without -o the output lands beside the input, so this run gets its own folder so its
            // VarDecs.updated.xml stays separate.
            string copy = Path.Combine(folder, "ram");
            Directory.CreateDirectory(copy);
            File.Copy(Path.Combine(folder, "VarDecs.xml"), Path.Combine(copy, "VarDecs.xml"));
            File.Copy(Path.Combine(folder, "sample.xml"), Path.Combine(copy, "sample.xml"));

            ProgramResult result = ProgramRunner.Run(resolver, "-i VarDecs.xml -e sample.xml -InitialisedRAM .data,.data_rom", copy);

            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            // without -o the result is saved beside the input
            MotoTuneDll resolved = MotoTuneDll.Load(Path.Combine(copy, "VarDecs.updated.xml"));
            Assert.AreEqual(nm["counter"] + 0x1000, VarDec(resolved, "Counter").OfflineAddress);
            Assert.AreEqual(nm["current_gear"] + 0x1000, VarDec(resolved, "current_gear").OfflineAddress);
            Assert.AreEqual(nm["engine_limits"] + 4 + 2 * 4 + 0x1000, VarDec(resolved, "EngineTableTwo").OfflineAddress);
            // Temp storage and items outside .data keep no offline address
            Assert.AreEqual(0U, VarDec(resolved, "SecondGearSpeed").OfflineAddress);
        }

        [Test]
        public void DoubleDashSwitchIsSkippedAndTheRestStillRuns()
        {
            ProgramResult result = ProgramRunner.Run(resolver, "--verbose -i VarDecs.xml -e sample.xml -o dash.xml", folder);

            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            Assert.AreEqual(nm["counter"], VarDec(MotoTuneDll.Load(Path.Combine(folder, "dash.xml")), "Counter").OnlineAddress);
        }

        [Test]
        public void SwitchNamesAreMatchedLiterally()
        {
            string seen = string.Empty;
            // "i." is taken literally and not as a pattern. "-ix" therefore goes unrecognised,
            // together with its value.
            CommandLineParser parser = new CommandLineParser("resolver.exe -? -ix a.xml");
            parser.AddSwitch("?", delegate(string @switch, string value) { seen += "?"; });
            parser.AddSwitch("i.", delegate(string @switch, string value) { seen += "i."; });

            parser.Parse();

            Assert.AreEqual("?", seen);
            CollectionAssert.AreEqual(new[] { "-ix a.xml" }, parser.UnrecognizedSwitches);
        }

        [Test]
        public void MissingElfXmlShowsUsageAndFails()
        {
            ProgramResult result = ProgramRunner.Run(resolver, "-i VarDecs.xml -e missing.xml", folder);

            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("ERROR: missing.xml does not exist.", result.Error);
            // A missing ELF XML file is reported on standard error, the usage on standard output,
            // and the exit code is 1.
            StringAssert.Contains("usage:", result.Output);
        }
    }
}
