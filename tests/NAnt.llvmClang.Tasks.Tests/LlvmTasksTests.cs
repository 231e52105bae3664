using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using NAnt.Core;
using NAnt.Core.Types;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace NAnt.llvmClang.Tasks.Tests {
    /// <summary>
    /// Each task run through the NAnt stand-in's Project, against the Debian clang/llvm tools linked
    /// as &lt;installdir&gt;/bin/&lt;tool&gt;.exe.
    /// </summary>
    [TestFixture]
    public class LlvmTasksTests {
        private string _registry;
        private string _dir;
        private DirectoryInfo _install;
        private DirectoryInfo _out;
        private Project _project;
        private List<string> _messages;

        [OneTimeSetUp]
        public void SeedRegistry() {
            // This points registry writes at a throwaway folder, as the versions test needs. It
            // must be set before the first registry access.
            _registry = Path.Combine(Path.GetTempPath(), "llvmtasks-registry-" + Guid.NewGuid().ToString("N"));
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
            _dir = Path.Combine(Path.GetTempPath(), "llvmtasks-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "llvm", "bin"));
            // Each tool is linked as <tool>.exe under llvm/bin, the name and place the tasks run
            // it from when InstallDir is set.
            foreach (string tool in new[] { "clang", "clang++", "llvm-ar", "llvm-objcopy", "llvm-objdump", "llvm-strip", "clang-tidy" }) {
                ProgramRunner.Tool(_dir, "ln", "-s /usr/bin/" + tool + " \"" + Path.Combine(_dir, "llvm", "bin", tool + ".exe") + "\"");
            }
            _install = new DirectoryInfo(Path.Combine(_dir, "llvm"));
            _out = Directory.CreateDirectory(Path.Combine(_dir, "out"));
            // The space in the folder name checks path quoting on the command line and escaping in
            // the generated .d files.
            Directory.CreateDirectory(Path.Combine(_dir, "src dir"));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<project name='test'/>");
            _project = new Project(doc, Level.Info, 0);
            _project.BaseDirectory = _dir;
            _messages = new List<string>();
            _project.MessageLogged += (sender, e) => _messages.Add(e.Message);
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

        private static FileSet Files(params string[] includes) {
            FileSet set = new FileSet();
            foreach (string include in includes) {
                set.Includes.Add(include);
            }
            return set;
        }

        private cppTask Cpp(params string[] includes) {
            return new cppTask { InstallDir = _install, OutputDir = _out, Sources = Files(includes) };
        }

        /// <summary>Compiles C sources into out/ with clang directly, for the tasks that take objects.</summary>
        private string Object(string name, string text) {
            string source = Write(name + ".c", text);
            string obj = Path.Combine(_out.FullName, name + ".o");
            ProgramRunner.Tool(_dir, "clang", "-c -o \"" + obj + "\" \"" + source + "\"");
            return obj;
        }

        private string Program() {
            string obj = Object("main", "int main(void) { return 3; }\n");
            string app = Path.Combine(_out.FullName, "app");
            ProgramRunner.Tool(_dir, "clang", "-fuse-ld=lld -o \"" + app + "\" \"" + obj + "\"");
            return app;
        }

        private int Compiled() {
            // This is cumulative across every run in a test, because _messages is never cleared.
            return _messages.FindAll(m => m.StartsWith("Compiling")).Count;
        }

        [Test]
        public void CppCompilesWithListingThenRebuildsOnlyWhatTheDependencyFileNames() {
            Write("src dir/h.h", "#define N 1\n");
            Write("src dir/a.c", "int a(void) { return 0; }\n");
            Write("src dir/b.c", "#include \"h.h\"\nint b(void) { return N; }\n");
            DirectoryInfo lst = Directory.CreateDirectory(Path.Combine(_dir, "lst"));
            cppTask cpp = Cpp("src dir/*.c");
            // ListDir is set only on the first run. The listing of b holds the disassembly of the
            // b symbol.
            cpp.ListDir = lst;
            Execute(cpp);
            Assert.That(Compiled(), Is.EqualTo(2));
            Assert.That(File.ReadAllText(Path.Combine(lst.FullName, "b.lst")), Does.Contain("Disassembly").And.Contain("<b>:"));

            Execute(Cpp("src dir/*.c"));
            Assert.That(Compiled(), Is.EqualTo(2), "up-to-date objects are skipped");

            // the header sits in a folder with a space, escaped in the .d file
            File.SetLastWriteTime(Path.Combine(_dir, "src dir/h.h"), DateTime.Now.AddMinutes(1));
            Execute(Cpp("src dir/*.c"));
            // The first run compiles a.c then b.c, the second run nothing, the third run b.c
            // alone.
            Assert.That(_messages.FindAll(m => m.StartsWith("Compiling")), Is.EqualTo(new[] {
                "Compiling " + Path.Combine(_dir, "src dir/a.c"), "Compiling " + Path.Combine(_dir, "src dir/b.c"),
                "Compiling " + Path.Combine(_dir, "src dir/b.c") }));
        }

        [Test]
        public void FailingCompileFailsWithTheCompilerMessage() {
            Write("bad.c", "int f(void) { return missing; }\n");
            // The compiler's own diagnostic text has to reach the exception message.
            BuildException ex = Assert.Throws<BuildException>(() => Execute(Cpp("bad.c")));
            Assert.That(ex.Message, Does.Contain("use of undeclared identifier 'missing'"));
        }

        [Test]
        public void ClangppCompilesCpp() {
            Write("s.cpp", "template <typename T> T twice(T a) { return a + a; }\nint s(int a) { return twice(a); }\n");
            Execute(new clangppTask { InstallDir = _install, OutputDir = _out, Sources = Files("s.cpp") });
            Assert.That(File.Exists(Path.Combine(_out.FullName, "s.o")));
            // clang++ also writes a dependency file that names its source.
            Assert.That(File.ReadAllText(Path.Combine(_out.FullName, "s.d")), Does.Contain("s.cpp"));
        }

        [Test]
        public void CompilersWithoutInstallDirRunFromThePath() {
            Write("c.c", "int c(void) { return 0; }\n");
            Write("p.cpp", "int p(int a) { return a; }\n");
            // With no InstallDir the task falls back to the tools found on the path.
            Execute(new cppTask { OutputDir = _out, Sources = Files("c.c") });
            Execute(new clangppTask { OutputDir = _out, Sources = Files("p.cpp") });
            Assert.That(File.Exists(Path.Combine(_out.FullName, "c.o")) && File.Exists(Path.Combine(_out.FullName, "p.o")));
        }

        [Test]
        public void ArArchivesObjects() {
            Object("x", "int x(void) { return 1; }\n");
            Object("y", "int y(void) { return 2; }\n");
            Execute(new arTask { InstallDir = _install, OutputDir = _out, ArchiveName = "libxy.a", Objects = Files("out/*.o") });
            string archive = File.ReadAllText(Path.Combine(_out.FullName, "libxy.a"));
            // "!<arch>" is the standard ar archive header, followed by both member names.
            Assert.That(archive, Does.StartWith("!<arch>").And.Contain("x.o").And.Contain("y.o"));
        }

        [Test]
        public void LldLinksWithBareLibraryNamesInBothForms() {
            Object("main", "int x(void); int y(void);\nint main(void) { return x() + y(); }\n");
            string x = Object("x", "int x(void) { return 1; }\n");
            string y = Object("y", "int y(void) { return 4; }\n");
            ProgramRunner.Tool(_dir, "llvm-ar", "rc \"" + Path.Combine(_out.FullName, "libx.a") + "\" \"" + x + "\"");
            ProgramRunner.Tool(_dir, "llvm-ar", "rc \"" + Path.Combine(_out.FullName, "yobjs.a") + "\" \"" + y + "\"");
            // main.o is the only object given. x and y can come only from the two archives.
            ldTask ld = new ldTask { InstallDir = _install, OutputDir = _out, OutputFile = new FileInfo("app"), Objects = Files("out/main.o") };
            ld.Libraries.AsIs.Add("libx.a");   // -l"x"
            ld.Libraries.AsIs.Add("yobjs.a");  // --library=:"yobjs.a"
            ld.Options.Add(new Option { OptionName = "-library-path", Value = _out.FullName });
            // This passes -fuse-ld=lld to the clang driver so the link uses lld.
            ld.GCCOptions.Add(new Option { OptionName = "fuse-ld", Value = "lld" });
            Execute(ld);
            using (Process app = Process.Start(new ProcessStartInfo(Path.Combine(_out.FullName, "app")) { UseShellExecute = false })) {
                app.WaitForExit();
                // x returns 1 and y returns 4, so exit code 5 proves both libraries were linked.
                Assert.That(app.ExitCode, Is.EqualTo(5));
            }
        }

        [Test]
        public void ObjcopyWritesBinaryImage() {
            Program();
            Execute(new objcopyTask { InstallDir = _install, OutputDir = _out, ELFFile = new FileInfo("app"), OutFile = new FileInfo("app.bin"), OutFormat = "binary" });
            Assert.That(new FileInfo(Path.Combine(_out.FullName, "app.bin")).Length, Is.GreaterThan(0));
        }

        [Test]
        public void ObjdumpWritesTheDumpToOutFile() {
            string app = Program();
            objdumpTask dump = new objdumpTask { InstallDir = _install, OutputDir = _out, ObjectFile = new FileInfo(app), OutFile = new FileInfo(app + ".dis") };
            // "h" asks for section headers, which is what "Sections:" and ".text" check.
            dump.Options.Add(new Option { OptionName = "h" });
            Execute(dump);
            Assert.That(File.ReadAllText(app + ".dis"), Does.Contain("Sections:").And.Contain(".text"));
        }

        [Test]
        public void StripRemovesSymbols() {
            // The static helper adds a local symbol, so stripping must make the file smaller.
            string obj = Object("z", "static int helper(int a) { return a; }\nint z(void) { return helper(2); }\n");
            long before = new FileInfo(obj).Length;
            Execute(new stripTask { InstallDir = _install, Objects = Files("out/z.o") });
            Assert.That(new FileInfo(obj).Length, Is.LessThan(before));
        }

        [Test]
        public void TidyReportsFindingIntoOutputFile() {
            // Only the braces check is enabled, and the unbraced if in t.c triggers exactly that
            // finding.
            string config = Write("tidy.yml", "Checks: '-*,readability-braces-around-statements'\n");
            Write("t.c", "int t(int a) { if (a) return 1; return 0; }\n");
            FileInfo report = new FileInfo(Path.Combine(_out.FullName, "tidy.txt"));
            // The relative fixes name ends up in OutputDir, as the second assertion reads it
            // there.
            Execute(new tidyTask { InstallDir = _install, OutputDir = _out, OutFile = report, ConfigName = config, FixesName = "fixes.yaml", Sources = Files("t.c") });
            Assert.That(File.ReadAllText(report.FullName), Does.Contain("[readability-braces-around-statements]"));
            Assert.That(File.ReadAllText(Path.Combine(_out.FullName, "fixes.yaml")), Does.Contain("readability-braces-around-statements"));
        }

        [Test]
        public void TidyWithoutOutputAndFixesReportsToTheLog() {
            string config = Write("tidy.yml", "Checks: '-*,readability-braces-around-statements'\n");
            Write("t.c", "int t(int a) { if (a) return 1; return 0; }\n");
            // With neither OutFile nor FixesName set, the findings must still reach the log.
            Execute(new tidyTask { InstallDir = _install, OutputDir = _out, ConfigName = config, Sources = Files("t.c") });
            Assert.That(_messages.Exists(m => m.Contains("[readability-braces-around-statements]")));
        }

        /// <summary>Records the properties the version container set for it.</summary>
        private class Recorder : Task {
            public List<string> Seen;
            protected override void ExecuteTask() {
                Seen.Add(Properties["llvm.version"] + "=" + Properties["llvm.dir"]);
            }
        }

        [Test]
        public void VersionsRunNestedTasksOncePerRegistryVersion() {
            foreach (string version in new[] { "14.0", "15.1" }) {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\LLVM\ARM\" + version)) {
                    key.SetValue("INSTALL_DIR", "/opt/llvm-" + version);
                }
            }
            // A version key without INSTALL_DIR gets no nested run. Close releases the key handle.
            Registry.LocalMachine.CreateSubKey(@"Software\LLVM\ARM\16.0").Close();  // no INSTALL_DIR: skipped
            List<string> seen = new List<string>();
            LLVMVersionTask versions = new LLVMVersionTask { TargetFamily = "ARM", ProductVersion = "llvm.version", InstallDir = "llvm.dir" };
            versions.NestedTasks.Add(() => new Recorder { Seen = seen });
            Execute(versions);
            seen.Sort();
            // With the default VersionType, periods in the version become underscores, so "14.0"
            // becomes "14_0". The directory value keeps its periods.
            Assert.That(seen, Is.EqualTo(new[] { "14_0=/opt/llvm-14.0", "15_1=/opt/llvm-15.1" }));
        }
    }
}
