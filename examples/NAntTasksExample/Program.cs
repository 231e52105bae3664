// Example host for the NAnt task plug-ins 019, 032 and 034 and the 043 logger and event adapter. It
// does the host's part as NAnt would for a build file: a project with properties, the tasks
// created and configured in code, the Listener attached and the adapter's handlers subscribed to
// the project's events, then the targets named on the command line run (default: llvm asm stamp;
// also: revert). Run it in the folder setup.sh makes.
using System;
using System.IO;
using System.Xml;
using GeneratorVersionTask;
using NAnt.Core;
using NAnt.Core.Types;
using NAnt.Core.ZALSADEX;
using NAnt.IxdalinGTM.Tasks;
using NAnt.llvmClang.Tasks;

namespace NAntTasksExample {
    /// <summary>The embedding application's side of the adapter: prints what it is told.</summary>
    internal class ConsoleTracker : IWorkingProcessTracker {
        /// <summary>
        /// Log messages are indented by two spaces; target starts and finishes are marked with &gt;
        /// and &lt;.
        /// </summary>
        public void BuildLogMessage(string msg) { Console.WriteLine("  " + msg); }
        public void ActionStarted(string name) { Console.WriteLine("> " + name); }
        public void ActionFinished(string name) { Console.WriteLine("< " + name); }
        /// <summary>
        /// A null error means the build succeeded; any other value is printed as the failure
        /// reason.
        /// </summary>
        public void BuildFinished(string error) { Console.WriteLine(error == null ? "build succeeded" : "build failed: " + error); }
        /// <summary>
        /// There is no window in this console host, so the parent handle is IntPtr.Zero and the
        /// parent control is null.
        /// </summary>
        public IntPtr GetParentFormHandler() { return IntPtr.Zero; }
        public object GetParentControl() { return null; }
    }

    internal static class Program {
        private static int Main(string[] args) {
            // The build file holds only the project element; every target and task is added in
            // code below. Messages below Level.Info are filtered by the project threshold.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<project name=\"example\" basedir=\".\"/>");
            Project project = new Project(doc, Level.Info, 0);
            // These properties are stored before Run, which is the first point at which the
            // handlers subscribed below receive events.
            project.Properties["ZALSADEX.Patch.LogFile1"] = "logs/build.log";
            project.Properties["ZALSADEX.Patch.LogFile2"] = "logs/copy/build.log";

            // The Listener is subscribed to all seven project events: build, target and task start
            // and finish, plus logged messages.
            Listener listener = new Listener();
            project.BuildStarted += listener.BuildStarted;
            project.BuildFinished += listener.BuildFinished;
            project.TargetStarted += listener.TargetStarted;
            project.TargetFinished += listener.TargetFinished;
            project.TaskStarted += listener.TaskStarted;
            project.TaskFinished += listener.TaskFinished;
            project.MessageLogged += listener.MessageLogged;

            // The adapter forwards to ConsoleTracker with an Info threshold. It hears messages,
            // target start and finish, and build finish, so the tracker sees each target as one
            // action and never sees individual tasks.
            BuildTrackerAdapter adapter = new BuildTrackerAdapter(new ConsoleTracker(), Level.Info);
            project.MessageLogged += adapter.BuildLogMessage;
            project.TargetStarted += adapter.ActionStarted;
            project.TargetFinished += adapter.ActionFinished;
            project.BuildFinished += adapter.BuildFinished;

            // With no arguments the defaults llvm, asm and stamp are used. Each name becomes its
            // own target, added in the order given.
            foreach (string name in args.Length > 0 ? args : new[] { "llvm", "asm", "stamp" }) {
                Target target = new Target { Name = name, Project = project };
                switch (name) {
                    case "llvm": target.Tasks.Add(LlvmTasks(project)); break;
                    case "asm": target.Tasks.Add(AsmTasks(project)); break;
                    case "stamp": target.Tasks.Add(new GeneratorVersionTasks.GeneratorVersionTask { ResourceDir = "wc" }); break;
                    case "revert": target.Tasks.Add(new RevertVersionTask { ResourceDir = "wc" }); break;
                    // An unknown name returns 2 before Run, so no target runs, not even those
                    // already added.
                    default: Console.Error.WriteLine("unknown target " + name); return 2;
                }
                project.Targets.Add(target);
            }
            // Exit code 0 means Run succeeded, 1 means the build failed, and 2 means an unknown
            // target name.
            return project.Run() ? 0 : 1;
        }

        /// <summary>
        /// Builds a FileSet from the given include patterns; no base directory is set here, so
        /// patterns resolve from the FileSet's default.
        /// </summary>
        private static FileSet Files(params string[] includes) {
            FileSet set = new FileSet();
            foreach (string include in includes) {
                set.Includes.Add(include);
            }
            return set;
        }

        /// <summary>
        /// A null value, as in the objdump "h" option, gives a bare option with no argument.
        /// </summary>
        private static Option Opt(string name, string value) {
            return new Option { OptionName = name, Value = value };
        }

        /// <summary>The whole C chain, once for each LLVM version in the registry.</summary>
        private static Task LlvmTasks(Project project) {
            // ProductVersion and InstallDir name the properties that the factories below read back
            // from project.Properties, so these strings must match the keys used in install and
            // outDir.
            LLVMVersionTask versions = new LLVMVersionTask { TargetFamily = "ARM", ProductVersion = "llvm.version", InstallDir = "llvm.installdir" };
            // These are functions, not values, so the properties are read when a factory runs, not
            // when LlvmTasks builds the target. For a version value V, outDir gives "out/V".
            Func<DirectoryInfo> install = () => new DirectoryInfo(project.Properties["llvm.installdir"]);
            Func<string> outDir = () => "out/" + project.Properties["llvm.version"];
            // Each entry is a factory that builds a new task when invoked, picking up that
            // version's properties at that moment.
            versions.NestedTasks.Add(() => {
                cppTask cpp = new cppTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), ListDir = new DirectoryInfo(outDir() + "/lst"),
                    Sources = Files("src/*.c"), IncludeDirs = Files("src") };
                cpp.Defines.Add(Opt("EXAMPLE", "1"));
                // The list folder out/V/lst is created before the task is returned, so it exists
                // when the preprocessor task gets it.
                Directory.CreateDirectory(cpp.ListDir.FullName);
                return cpp;
            });
            versions.NestedTasks.Add(() => new clangppTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), Sources = Files("src/*.cpp") });
            // The archive is built from calc.o and scale.o in outDir, the folder the compile steps
            // above use as OutputDir, so this entry comes after them.
            versions.NestedTasks.Add(() => new arTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), ArchiveName = "libcalc.a",
                Objects = Files(outDir() + "/calc.o", outDir() + "/scale.o") });
            versions.NestedTasks.Add(() => {
                ldTask ld = new ldTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), OutputFile = new FileInfo("app"),
                    MapFile = new FileInfo("app.map"), Objects = Files(outDir() + "/main.o") };
                ld.Libraries.AsIs.Add("libcalc.a");
                // The library path is made absolute with GetFullPath, so libcalc.a is found
                // whatever folder the linker runs in.
                ld.Options.Add(Opt("-library-path", Path.GetFullPath(outDir())));
                // fuse-ld=lld is passed as a GCC-style option, which selects the lld linker.
                ld.GCCOptions.Add(Opt("fuse-ld", "lld"));
                return ld;
            });
            // Converts the linked app into a raw image, app.bin, using the "binary" output format.
            versions.NestedTasks.Add(() => new objcopyTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), ELFFile = new FileInfo("app"),
                OutFile = new FileInfo("app.bin"), OutFormat = "binary" });
            versions.NestedTasks.Add(() => {
                objdumpTask dump = new objdumpTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), ObjectFile = new FileInfo(outDir() + "/app"),
                    OutFile = new FileInfo(outDir() + "/app.dis") };
                // "h" is added with no value; objdump's -h lists section headers, and the output
                // goes to app.dis.
                dump.Options.Add(Opt("h", null));
                return dump;
            });
            versions.NestedTasks.Add(() => new stripTask { InstallDir = install(), Objects = Files(outDir() + "/app") });
            // The tidy configuration path is made absolute; tidy checks only src/calc.c and writes
            // its report to tidy.txt.
            versions.NestedTasks.Add(() => new tidyTask { InstallDir = install(), OutputDir = new DirectoryInfo(outDir()), OutFile = new FileInfo(outDir() + "/tidy.txt"),
                ConfigName = Path.GetFullPath("src/tidy.yml"), FixesName = "tidy-fixes.yaml", Sources = Files("src/calc.c") });
            return versions;
        }

        /// <summary>asm-mcs on asm/*.s, once for each asm-mcs version in the registry.</summary>
        private static Task AsmTasks(Project project) {
            // Same pattern as the LLVM chain, with the asm.version and asm.installdir property
            // names.
            IxdalinGTMVersionTask versions = new IxdalinGTMVersionTask { ProductVersion = "asm.version", InstallDir = "asm.installdir" };
            versions.NestedTasks.Add(() => {
                // outDir is computed inside the factory because asm.version is only known once a
                // version is being run. The folder is created before the task that uses it is
                // built.
                string outDir = "out/asm/" + project.Properties["asm.version"];
                Directory.CreateDirectory(outDir);
                // OutputDir and ListDir are the same folder. The "*.s" pattern is resolved against
                // the base directory set below.
                asmmcsTask asm = new asmmcsTask { InstallDir = new DirectoryInfo(project.Properties["asm.installdir"]), OutputDir = new DirectoryInfo(outDir),
                    ListDir = new DirectoryInfo(outDir), Sources = Files("*.s"), IncludeDirs = Files("asm/inc") };
                // the assembler is given the source's bare name and runs in the sources' base directory
                asm.Sources.BaseDirectory = new DirectoryInfo("asm");
                return asm;
            });
            return versions;
        }
    }
}
