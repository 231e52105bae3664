/*
 * Compiles C, C++ and assembler sources one at a time with clang, and skips any source whose
 * object is still up to date. ExecuteTask first calls AreObjsUpToDate, which fills the
 * dirty-source list by checking each source through IsObjUpToDate. For .s files that check
 * compares timestamps. For other files it reads the .d dependency file from an earlier compile and
 * passes it to AreAnyObjDepsOutOfDate. For each dirty source, ExecuteTask builds a command line
 * into the field that ProgramArguments returns, runs clang through the base ExecuteTask, and can
 * then run objdumpTask to write a listing.
 */
namespace NAnt.llvmClang.Tasks
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    
    using NAnt.Core;
    using NAnt.Core.Attributes;
    using NAnt.Core.Tasks;
    using NAnt.Core.Types;
    using NAnt.Core.Util;

    /// <summary>
    /// Registers the class as the &lt;llvm-cpp&gt; build element, whose attributes and child
    /// elements bind to the properties below.
    /// </summary>
    [TaskName("llvm-cpp")]
    public class cppTask : ExternalProgramBase {
        #region Private Instance Fields

        private DirectoryInfo _installDir;
        private DirectoryInfo _outputDir;
        private DirectoryInfo _listDir;
        private FileSet _sources = new FileSet();
        private FileSet _includeDirs = new FileSet();
        /// <summary>
        /// Rebuilt from scratch for every dirty source just before the base ExecuteTask reads it
        /// through ProgramArguments.
        /// </summary>
        private string _compilerArgs;
        private OptionCollection _options = new OptionCollection();
        private OptionCollection _defines = new OptionCollection();
        /// <summary>
        /// Filled by AreObjsUpToDate and walked by ExecuteTask; the shown code only adds to it.
        /// </summary>
        private StringCollection _dirtySources = new StringCollection();

        #endregion Private Instance Fields

        #region Public Instance Properties

        /// <summary>
        /// llvm install directory
        /// </summary>
        [TaskAttribute("installdir")]
        public DirectoryInfo InstallDir {
            get { return _installDir; }
            set { _installDir = value; }
        }

        /// <summary>
        /// Directory to output build artifacts 
        /// </summary>
        [TaskAttribute("outputdir", Required=true)]
        public DirectoryInfo OutputDir {
            get { return _outputDir; }
            set { _outputDir = value; }
        }

        /// <summary>
        /// Directory to output disassembly listings. No listings are made if not set.
        /// </summary>
        [TaskAttribute("listdir")]
        public DirectoryInfo ListDir {
            get { return _listDir; }
            set { _listDir = value; }
        }

        /// <summary>
        /// Files to compile.
        /// </summary>
        [BuildElement("sources")]
        public FileSet Sources {
            get { return _sources; }
            set {_sources = value; }
        }

        /// <summary>
        /// Include directories
        /// </summary>
        [BuildElement("includedirs")]
        public FileSet IncludeDirs {
            get { return _includeDirs; }
            set { _includeDirs = value; }
        }

        /// <summary>
        /// Specifies options for compiler.
        /// </summary>
        [BuildElementCollection("options", "option")]
        public OptionCollection Options {
            get { return _options; }
        }

        /// <summary>
        /// Specifies preprocessor defines for compiler.
        /// </summary>
        [BuildElementCollection("defines", "define")]
        public OptionCollection Defines {
            get { return _defines; }
        }

        /// <summary>
        /// Gets the filename used to start the external process.
        /// </summary>
        public override string ProgramFileName {
            // Without "installdir" the compiler is looked up on the PATH.
            get { return InstallDir == null ? "clang" : Path.Combine(InstallDir.FullName, "bin\\clang.exe"); }
        }

        /// <summary>
        /// Gets the working directory for the application.
        /// </summary>
        /// <value>
        /// The working directory for the application.
        /// </value>
        public override DirectoryInfo BaseDirectory {
            // When an install directory is given, clang runs with its bin folder as the working
            // directory.
            get { return InstallDir == null ? base.BaseDirectory : new DirectoryInfo(Path.Combine(InstallDir.FullName,"bin")); }
        }

        /// <summary>
        /// Gets the command-line arguments for the external program.
        /// </summary>
        /// <value>
        /// The command-line arguments for the external program.
        /// </value>
        public override string ProgramArguments {
            // Holds the command line for the source currently being compiled, and is null until
            // ExecuteTask builds the first one.
            get { return _compilerArgs; }
        }

        #endregion Public Instance Properties

        #region Override implementation of Task

        /// <summary>
        /// Compiles the sources.
        /// </summary>
        protected override void ExecuteTask() {
            // Without an explicit base directory, the source patterns resolve against the
            // project's base directory.
            if (Sources.BaseDirectory == null) {
                Sources.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }
            // Include directory patterns fall back to the project's base directory in the same
            // way.
            if (IncludeDirs.BaseDirectory == null) {
                IncludeDirs.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }

            // A false result means _dirtySources now lists every source to compile; if nothing is
            // dirty, clang is never started.
            if (!AreObjsUpToDate()) {
                foreach (string sourceFile in _dirtySources) {
                    Log(Level.Info, "Compiling {0}", sourceFile);
                    // C/C++ Arguments
                    _compilerArgs = "-c ";
                    // The extension match ignores case, so both "boot.s" and "boot.S" start with
                    // "-c -x assembler-with-cpp ". The check in IsObjUpToDate does not ignore
                    // case.
                    if (string.Compare(Path.GetExtension(sourceFile), ".s", true)==0) {
                        _compilerArgs += "-x assembler-with-cpp ";
                    }

                    // write compiler options
                    foreach (Option option in Options) {
                        // Options whose if condition is false or whose unless condition is true
                        // are left out.
                        if (!(option.IfDefined) || option.UnlessDefined) {
                            continue;
                        }
                        if (option.Value == null) {
                            // For example, option name "O2" with no value adds "-O2 ", and name
                            // "std" with value "c++11" adds "-std=c++11 ".
                            _compilerArgs = _compilerArgs + "-" + option.OptionName + " ";
                        } else {
                            _compilerArgs += "-" + option.OptionName + "=" + option.Value + " ";
                        }
                    }

                    // write preprocessor definitions
                    foreach (Option define in Defines) {
                        if (!(define.IfDefined) || define.UnlessDefined) {
                            continue;
                        }
                        // preprocessor definition
                        if (define.Value == null) {
                            // For example, define "DEBUG" adds "-DDEBUG ", and "VER" with value
                            // "2" adds "-DVER=2 ".
                            _compilerArgs = _compilerArgs + "-D" + define.OptionName + " ";
                        } else {
                            _compilerArgs += "-D" + define.OptionName + "=" + define.Value + " ";
                        }
                    }

                    // write include path options
                    foreach(string includeDir in IncludeDirs.DirectoryNames) {
                        // Each directory matched by the includedirs fileset is quoted, so a path
                        // containing spaces stays one argument.
                        _compilerArgs = _compilerArgs + "-I\"" + includeDir + "\" ";
                    }

                    // output file
                    _compilerArgs = _compilerArgs + "-o \"" + GetOutputFileName(sourceFile, OutputDir.FullName,".o") + "\"" + " ";

                    // Depend file
                    _compilerArgs = _compilerArgs + "-MD -MP -MF " + "\"" + GetOutputFileName(sourceFile, OutputDir.FullName,".d") + "\"" + " ";

                    // Source file
                    _compilerArgs = _compilerArgs + "\"" + sourceFile + "\"";

                    // Logs the full argument string built for this source.
                    if (Verbose) {
                        // display compiler arguments
                        Log(Level.Info, "Contents of {0}.", _compilerArgs);
                    }
                    // Starts clang; this must follow the argument building because the base task
                    // reads ProgramArguments when it launches the process.
                    base.ExecuteTask();

                    // create disassemble output
                    if (ListDir != null && !string.IsNullOrEmpty(ListDir.FullName)){
                        // perform disassemble task for the compiled source file.
                        objdumpTask objdump = new objdumpTask();
                        objdump.Project = Project;
                        // Level.None silences the objdump task's own logging.
                        objdump.Threshold = Level.None;  // don't output anything
                        objdump.InstallDir = InstallDir;
                        objdump.OutputDir = ListDir;
                        // Disassembles the object just written to OutputDir and writes <name>.lst
                        // into ListDir.
                        objdump.ObjectFile = new FileInfo(GetOutputFileName(sourceFile, OutputDir.FullName,".o"));
                        objdump.OutFile = new FileInfo(GetOutputFileName(sourceFile, ListDir.FullName,".lst"));
                        objdump.ExecuteDisassembleTask();
                    }
                }
            }
        }

        /// <summary>
        /// Marks a source dirty when it is missing or its object is stale. A missing source is
        /// still added, so clang is started and reports it. Returns true only when no source was
        /// marked.
        /// </summary>
        private bool AreObjsUpToDate() {
            foreach (string sourceFile in Sources.FileNames) {
                // first check if source file exists
                if (!File.Exists(sourceFile)) {
                    Log(Level.Verbose, "'{0}' does not exist, recompiling.", sourceFile);
                    _dirtySources.Add(sourceFile);
                    continue;
                }
                // then perform a more thorough dependency check.
                if (!IsObjUpToDate(sourceFile)) {
                    _dirtySources.Add(sourceFile);
                    continue;
                }
            }
            return (_dirtySources.Count == 0);
        }

        /// <summary>
        /// Any exception, such as an unreadable dependency file, is caught and treated as out of
        /// date, which forces a recompile.
        /// </summary>
        private bool IsObjUpToDate(string srcFileName) {
            try {
                string objfile = GetOutputFileName(srcFileName, OutputDir.FullName, ".o");
                string depfile = GetOutputFileName(srcFileName, OutputDir.FullName, ".d");
                // This comparison is case-sensitive, so only lowercase ".s" takes the
                // timestamp-only path. File.GetLastWriteTime gives a very early placeholder time
                // for a missing object, so the source counts as newer and is rebuilt.
                if (Path.GetExtension(srcFileName) == ".s") {
                    // .s file just check if object own by file is newer.
                    DateTime objLastWrite = File.GetLastWriteTime(objfile);
                    // source file is newer than compiled object file.
                    if (File.GetLastWriteTime(srcFileName).CompareTo(objLastWrite) > 0) {
                        Log(Level.Verbose, "'{0}' is newer than '{1}' recompiling.", Path.GetFileName(srcFileName), Path.GetFileName(objfile));
                        return false;
                    }
                    else {
                        return true;
                    }
                }
                // C and C++ files checks deps
                FileInfo objFileInfo = new FileInfo(objfile);
                // C and C++ objects also need the .d file written by -MD, because staleness is
                // judged from the headers it lists.
                if (!objFileInfo.Exists) {
                    Log(Level.Verbose, "'{0}' has no object file - recompiling.", Path.GetFileName(srcFileName));
                    return false;
                }
                FileInfo depFileInfo = new FileInfo(depfile);
                if (!depFileInfo.Exists) {
                    Log(Level.Verbose, "'{0}' has no dependancy file - recompiling.", Path.GetFileName(srcFileName));
                    return false;
                }
                // There is a deps file. Lets have a look fot it.
                FileStream depsStream = new FileStream(depfile, FileMode.Open, FileAccess.Read);
                StreamReader depsStreamReader = new StreamReader(depsStream);
                string depsList = depsStreamReader.ReadToEnd();
                depsStreamReader.Close();
                depsStream.Close();

                // The object is up to date exactly when no listed dependency is newer than it.
                return !AreAnyObjDepsOutOfDate(depsList, objfile);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Parses the make-style rule in the .d file and returns true when the rule for objFileName
        /// is missing or any existing prerequisite is newer than the object.
        /// </summary>
        private bool AreAnyObjDepsOutOfDate(string depsList, string objFileName) {
            DateTime objLastWrite = File.GetLastWriteTime(objFileName);
            // Joins backslash-continued lines, in both CRLF and LF forms, into one line. For
            // example, "x.o: a.c \\\n  b.h" becomes "x.o: a.c   b.h"; the extra spaces are dropped
            // later because empty names are skipped.
            depsList = depsList.Replace("\\\r\n "," ");
            depsList = depsList.Replace("\\\n ", " ");
            // The phony rules added by -MP, such as a line "b.h:", contain no ": " and are skipped
            // below.
            string[] deps = depsList.Split(new string[]{"\r\n","\n"},StringSplitOptions.RemoveEmptyEntries);
            StringCollection trail = new StringCollection();
            bool foundObjInDeps = false;
            string sobj = string.Empty;
            foreach (string fName in deps) {
                // Strips leading tabs, quotes and spaces before looking for the "target: "
                // separator.
                string sd = fName.TrimStart('\t','"',' ');
                int colPos = sd.IndexOf(": ");
                if (colPos == -1) {
                    continue;
                }
                string obj = sd.Substring(0, colPos);
                // Make escapes spaces in names as "\\ ", so they are unescaped before comparing
                // with the object path.
                obj = obj.Replace("\\ ", " ");
                // This is an exact string match, so the target must equal the path built by
                // GetOutputFileName character for character.
                if (object.Equals(obj,objFileName)) {
                    Log(Level.Verbose, "FoundTarget {0} in dep list.",obj);
                    foundObjInDeps = true;
                    // The text after the colon is the prerequisite list. Only the first matching
                    // rule is used.
                    sobj = sd.Substring(colPos + 1).TrimStart('\t', '"', ' ');
                    break;
                }
            }
            // If no rule names this object, the dependencies are unknown, so it is treated as out
            // of date.
            if (!foundObjInDeps) {
                Log(Level.Verbose, "Can't find '{0}' in the dependency list recompiling.", Path.GetFileName(objFileName));
                return true;
            }
            // keep going until non escaped spaces are found.
            string fn = string.Empty;
            for (int i=0; i<sobj.Length; i++) {
                // Only a space not preceded by a backslash separates names. For example, "a.c my\\
                // file.h" yields "a.c" and "my file.h". sobj starts with a non-space after
                // TrimStart, so sobj[i - 1] is only read when i is at least 1.
                if (sobj[i] == ' ' && sobj[i - 1] != '\\') {
                    if (fn.Length > 0) {
                        // remove escape spaces
                        fn = fn.Replace("\\ ", " ");
                        trail.Add(fn);
                        Log(Level.Verbose, "Added dependency \"{0}\" to \"{1}\".", fn,objFileName);
                        fn = string.Empty;
                    }
                    continue;
                }
                fn = fn + sobj[i]; // not space keep going
            }
            // The last name has no trailing separator, so it is added here.
            if (fn.Length > 0) {
                // remove escape spaces
                fn = fn.Replace("\\ ", " ");
                trail.Add(fn);
                Log(Level.Verbose, "Added dependency \"{0}\" to \"{1}\".", fn, objFileName);
            }
            Log(Level.Verbose, "Done searching for dependencies for {0}.", objFileName);
            // now trail contains all dependant files
            foreach (string trailFile in trail) {
                // Listed files that no longer exist are skipped and do not force a rebuild on
                // their own.
                if (File.Exists(trailFile)) {
                    DateTime depLastWrite = File.GetLastWriteTime(trailFile);
                    // Only a dependency strictly newer than the object triggers a rebuild; equal
                    // timestamps count as up to date.
                    if (depLastWrite.CompareTo(objLastWrite) > 0) {
                        Log(Level.Verbose, "'{0}' is newer than '{1}' recompiling.", Path.GetFileName(trailFile), Path.GetFileName(objFileName));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only the source's base name and puts it in outputPath with the new extension. For
        /// example, ("src/main.cpp", "out", ".o") gives "main.o" inside "out". It throws
        /// ArgumentNullException if any argument is null.
        /// </summary>
        public static string GetOutputFileName(string srcFile, string outputPath, string outputExtension) {
            if (srcFile == null) {
                throw new ArgumentNullException("srcFile");
            }
            if (outputPath == null) {
                throw new ArgumentNullException("outputPath");
            }
            if (outputExtension == null) {
                throw new ArgumentNullException("outputExtension");
            }
            return FileUtils.CombinePaths(outputPath, Path.GetFileNameWithoutExtension(srcFile) + outputExtension);
        }
        #endregion Override implementation of Task
    }
}
