using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using NAnt.Core;
using NAnt.Core.Types;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace NAnt.IxdalinGTM.Tasks.Tests {
    /// <summary>
    /// The asm-mcs tasks run through the NAnt stand-in's Project, with the asm-mcs stand-in script
    /// (stubs/asm-mcs) as the installed assembler.
    /// </summary>
    [TestFixture]
    public class AsmMcsTasksTests {
        private string _registry;
        private string _dir;
        private Project _project;
        private List<BuildEventArgs> _messages;

        [OneTimeSetUp]
        public void UseOwnRegistry() {
            // Registry keys written under Mono land in this folder, so the version test writes to
            // a throwaway registry. It is set once, before any registry access in the fixture.
            _registry = Path.Combine(Path.GetTempPath(), "asmmcs-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _registry);
        }

        [OneTimeTearDown]
        public void RemoveRegistry() {
            if (Directory.Exists(_registry)) {
                Directory.Delete(_registry, true);
            }
        }

        [SetUp]
        public void SetUp() {
            _dir = Path.Combine(Path.GetTempPath(), "asmmcs-" + Guid.NewGuid().ToString("N"));
            // vendor.inc is placed under InstallDir/Include and is never listed in IncludeDirs.
            // boot.s still expects it to be found.
            Directory.CreateDirectory(Path.Combine(_dir, "tool", "Include"));
            Directory.CreateDirectory(Path.Combine(_dir, "asm", "inc"));
            Directory.CreateDirectory(Path.Combine(_dir, "out"));
            // The path is relative to the test output folder, five levels up.
            string script = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../../../../stubs/asm-mcs/asm-mcs.exe"));
            // The link takes the name and place the task runs the assembler from, under
            // InstallDir.
            ProgramRunner.Tool(_dir, "ln", "-s \"" + script + "\" \"" + Path.Combine(_dir, "tool", "asm-mcs.exe") + "\"");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<project name='test'/>");
            _project = new Project(doc, Level.Info, 0);
            _project.BaseDirectory = _dir;
            _messages = new List<BuildEventArgs>();
            // Messages are never cleared within a test, so every count below is cumulative across
            // all runs.
            _project.MessageLogged += (sender, e) => _messages.Add(e);
        }

        [TearDown]
        public void TearDown() {
            Directory.Delete(_dir, true);
        }

        private string Write(string name, string text) {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private void Execute(Task task) {
            task.Project = _project;
            task.Execute();
        }

        private asmmcsTask Asm() {
            asmmcsTask asm = new asmmcsTask { InstallDir = new DirectoryInfo(Path.Combine(_dir, "tool")), OutputDir = new DirectoryInfo(Path.Combine(_dir, "out")) };
            asm.Sources.BaseDirectory = new DirectoryInfo(Path.Combine(_dir, "asm"));
            asm.Sources.Includes.Add("*.s");
            asm.IncludeDirs.BaseDirectory = new DirectoryInfo(_dir);
            asm.IncludeDirs.Includes.Add("asm/inc");
            return asm;
        }

        private int Assembled() {
            return _messages.FindAll(m => m.Message.StartsWith("Assembling")).Count;
        }

        [Test]
        public void AssemblesThenRebuildsWhenAnIncludeChanges() {
            Write("tool/Include/vendor.inc", "V = 1\n");
            Write("asm/inc/board.inc", "B = 2\n");
            Write("asm/boot.s", ".include \"vendor.inc\"\n  .include \"board.inc\"\nstart: mov r1, B\n");
            Write("asm/plain.s", "nop\n");
            Execute(Asm());
            Assert.That(Assembled(), Is.EqualTo(2));
            // Both included files appear in the generated C, which shows each include was
            // resolved.
            Assert.That(File.ReadAllText(Path.Combine(_dir, "out/boot.c")), Does.Contain("\"B = 2\\n\"").And.Contain("\"V = 1\\n\""));
            Assert.That(File.Exists(Path.Combine(_dir, "out/boot.h")));

            Execute(Asm());
            Assert.That(Assembled(), Is.EqualTo(2), "up-to-date sources are skipped");

            // an include found through the configured include directory is newer than the output
            File.SetLastWriteTime(Path.Combine(_dir, "asm/inc/board.inc"), DateTime.Now.AddMinutes(1));
            Execute(Asm());
            // Only boot.s is assembled again, because plain.s includes nothing.
            Assert.That(_messages.FindAll(m => m.Message.StartsWith("Assembling")).ConvertAll(m => Path.GetFileName(m.Message)),
                Is.EqualTo(new[] { "boot.s", "plain.s", "boot.s" }));
        }

        [Test]
        public void ErrorInAssemblerOutputFailsTheTask() {
            Write("asm/bad.s", ".include \"nowhere.inc\"\n");
            // The missing include fails the task, logs an Error message naming the file, and
            // leaves no bad.c behind.
            Assert.Throws<BuildException>(() => Execute(Asm()));
            Assert.That(_messages.Exists(m => m.MessageLevel == Level.Error && m.Message.Contains("nowhere.inc")));
            Assert.That(File.Exists(Path.Combine(_dir, "out/bad.c")), Is.False);
        }

        /// <summary>Records the properties the version container set for it.</summary>
        private class Recorder : Task {
            public List<string> Seen;
            protected override void ExecuteTask() {
                Seen.Add(Properties["asm.version"] + "=" + Properties["asm.dir"]);
            }
        }

        [Test]
        public void VersionsRunNestedTasksOncePerRegistryVersion() {
            foreach (string version in new[] { "3.1", "3.2" }) {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Ixdalin\asm-mcs\" + version)) {
                    key.SetValue("INSTALL_DIR", "/opt/asm-" + version);
                }
            }
            List<string> seen = new List<string>();
            // Periods keeps each version as written, so "3.1" is not changed into another form.
            IxdalinGTMVersionTask versions = new IxdalinGTMVersionTask { ProductVersion = "asm.version", InstallDir = "asm.dir", VersionType = IxdalinGTMVersionTask.VersionStyle.Periods };
            // This is a factory, so each version gets a new Recorder while all of them share one
            // list.
            versions.NestedTasks.Add(() => new Recorder { Seen = seen });
            Execute(versions);
            // The sort removes any dependence on the order in which registry versions are
            // enumerated.
            seen.Sort();
            Assert.That(seen, Is.EqualTo(new[] { "3.1=/opt/asm-3.1", "3.2=/opt/asm-3.2" }));
        }
    }
}
