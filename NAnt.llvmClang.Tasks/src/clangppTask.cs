/*
 * Compiles each out-of-date source in the "sources" file set with clang++, one compiler run per
 * file, writing the object, dependency and optional listing files into the configured directories.
 * ExecuteTask first sets default base directories, then calls AreObjsUpToDate, which fills
 * _dirtySources by way of IsObjUpToDate and AreAnyObjDepsOutOfDate. For each dirty source it
 * rebuilds _compilerArgs from scratch and calls base.ExecuteTask, which launches the program from
 * ProgramFileName and BaseDirectory with ProgramArguments. The .d file written by one compile is
 * what the next run's up-to-date check parses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Specialized;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAnt.Core.Types;

namespace NAnt.llvmClang.Tasks {
    [TaskName("llvm-clangpp")]
    public class clangppTask : ExternalProgramBase {

        #region Private Instance Fields

        /// <summary>
        /// ProgramArguments returns this field, so it must be fully assembled before each
        /// base.ExecuteTask call; it holds only the arguments for the current source.
        /// </summary>
        private string _compilerArgs;
        [TaskAttribute("installdir")]
        public DirectoryInfo InstallDir {
            get { return _installDir; }
            set { _installDir = value; }
        }
        private DirectoryInfo _installDir;


        [TaskAttribute("outputdir", Required=true)]
        public DirectoryInfo OutputDir {
            get { return _outputDir; }
            set { _outputDir = value; }
        }
        private DirectoryInfo _outputDir;

        /// <summary>
        /// Optional; when set, each compile also asks the assembler for a listing file in this
        /// directory.
        /// </summary>
        [TaskAttribute("listdir")]
        public DirectoryInfo ListDir {
            get { return _listDir; }
            set { _listDir = value; }
        }
        private DirectoryInfo _listDir;

        [BuildElement("sources")]
        public FileSet Sources
        {
            get { return _sources; }
            set { _sources = value; }
        }
        private FileSet _sources = new FileSet();

        /// <summary>
        /// Only the DirectoryNames of this set are used; each one becomes a quoted -I switch.
        /// </summary>
        [BuildElement("includedirs")]
        public FileSet IncludeDirs
        {
            get { return _includeDirs; }
            set { _includeDirs = value; }
        }
        private FileSet _includeDirs = new FileSet();

        #endregion Private Instance Fields

        #region Public Instance Properties

        #region Override implementation of ExternalProgramBase
        /// <summary>
        /// Gets the filename of the external program to start.
        /// </summary>
        /// <value>
        /// The filename of the external program.
        /// </value>
        public override string ProgramFileName {
            // Without "installdir" the compiler is looked up on the PATH.
            get { return InstallDir == null ? "clang++" : Path.Combine(InstallDir.FullName,
                                           @"bin\clang++.exe"); }
        }

        /// <summary>
        /// Gets the working directory for the application.
        /// </summary>
        /// <value>
        /// The working directory for the application.
        /// </value>
        public override DirectoryInfo BaseDirectory {
            // With installdir set, the compiler runs from its bin folder; otherwise the inherited
            // working directory applies.
            get { return InstallDir == null ? base.BaseDirectory : new DirectoryInfo(Path.Combine(InstallDir.FullName, @"bin")); }
        }

        /// <summary>
        /// Gets the arguments to pass to the external program.
        /// </summary>
        /// <value>
        /// The arguments to pass to the external program.
        /// </value>
        /// <remarks>
        /// The arguments cannot contain the <see langword="null" /> character
        /// (<see cref="System.Char.MinValue" />), nor can the arguments exceed
        /// the maximum allowed by the operating system.  use the command line
        /// option description to determine the exact behaviour.
        /// </remarks>
        public override string ProgramArguments {
            get { return _compilerArgs; }
        }
        #endregion Override implementation of ExternalProgramBase

        [BuildElementCollection("options", "option")]
        public OptionCollection Options {
            get { return _options; }
        }
        private OptionCollection _options = new OptionCollection();

        /// <summary>
        /// Each define becomes a -D switch: a define with no value gives -DNAME, a define with a
        /// value gives -DNAME=VALUE.
        /// </summary>
        [BuildElementCollection("defines", "define")]
        public OptionCollection Defines {
            get { return _defines; }
        }
        private OptionCollection _defines = new OptionCollection();

        #endregion Public Instance Properties

        /// <summary>
        /// Filled by AreObjsUpToDate in the order of Sources.FileNames and read by ExecuteTask's
        /// compile loop.
        /// </summary>
        private StringCollection _dirtySources = new StringCollection();

        #region Override implementation of Task

        /// <summary>
        /// The main entry point for the task.
        /// </summary>
        protected override void ExecuteTask() 
        {
            // Relative include patterns resolve against the project directory; this has to be set
            // before FileNames or DirectoryNames are read.
            if (Sources.BaseDirectory == null)
            {
                Sources.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }

            if (IncludeDirs.BaseDirectory == null)
            {
                IncludeDirs.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }

            // The check also fills _dirtySources, so only the sources it found stale are compiled
            // below.
            if (!AreObjsUpToDate())
            {
                foreach (String srcItem in _dirtySources) {
                    Log(Level.Info, "Compiling {0}", srcItem);

                    // -c compiles without linking, so each run produces one object file.
                    _compilerArgs = "-c ";
                    // The comparison ignores case, so both ".s" and ".S" are compiled as assembler
                    // that first goes through the C preprocessor.
                    if (String.Compare(Path.GetExtension(srcItem), ".s", true) == 0) {
                       _compilerArgs += "-x assembler-with-cpp ";
                    }

                    foreach (Option option in Options) {
                        // An option is skipped when its if condition is false or its unless
                        // condition is true; defines follow the same rule below.
                        if (!option.IfDefined || option.UnlessDefined) {
                            continue;
                        }
                        // For example, an option named "O2" with no value adds "-O2 ", and an
                        // option named "std" with value "c++11" adds "-std=c++11 ".
                        if (option.Value == null) {
                            // assume it's a flag
                            _compilerArgs += "-" + option.OptionName + " ";
                        }
                        else {
                            _compilerArgs += "-" + option.OptionName + "=" + option.Value + " ";
                        }
                    }

                    // add compiler defines from the define collection.  They need to be preceeded by '-D'.
                    foreach (Option define in Defines) {
                        if (!define.IfDefined || define.UnlessDefined) {
                            continue;
                        }
                        if (define.Value == null) {
                            _compilerArgs += "-D" + define.OptionName + " ";
                        }
                        else {
                            _compilerArgs += "-D" + define.OptionName + "=" + define.Value + " ";
                        }
                    }

                    foreach (String includeDir in IncludeDirs.DirectoryNames) {
                        _compilerArgs += "-I\"" + includeDir + "\" ";
                    }
                    // Only the source's file name without its extension is kept, so
                    // "src/a/foo.cpp" compiles to "<outputdir>/foo.o".
                    _compilerArgs += "-o \"" + GetOutputFileName(srcItem, OutputDir.FullName, ".o") + "\" ";
                    if ((ListDir != null) && (!String.IsNullOrEmpty(ListDir.FullName))) {
                        // -Wa hands the listing switch to the assembler, which writes
                        // "<listdir>/foo.lst" for "foo.cpp".
                        _compilerArgs += "-Wa,-adhlms=\"" + GetOutputFileName(srcItem, ListDir.FullName, ".lst") + "\" ";
                    }
                    // -MD with -MF writes the dependency file beside the object, and IsObjUpToDate
                    // reads it on the next run; without it every C/C++ source would be recompiled
                    // each time.
                    _compilerArgs += "-MD -MP -MF \"" + GetOutputFileName(srcItem, OutputDir.FullName, ".d") + "\" ";
                    _compilerArgs += "\"" + srcItem + "\"";

                    if (Verbose) {
                        Log(Level.Info, @"Contents of {0}.", _compilerArgs);
                    }
                    // Runs one clang++ process for this source before the loop moves on to the
                    // next.
                    base.ExecuteTask();
                }
            }
        }

        /// <summary>
        /// Returns true only when no source was added to _dirtySources; a source file that is
        /// missing is also counted as dirty.
        /// </summary>
        private bool AreObjsUpToDate() {
            foreach (String srcFileName in Sources.FileNames) {
                if (!File.Exists(srcFileName)) {
                    Log(Level.Verbose, "'{0}' does not exist, recompiling.", srcFileName);
                    _dirtySources.Add(srcFileName);
                    continue;
                }
                if (IsObjUpToDate(srcFileName) == false) {
                    _dirtySources.Add(srcFileName);
                    continue;
                }
            }
            return (_dirtySources.Count == 0);
        }

        /// <summary>
        /// Returns false, meaning recompile, whenever the object or its dependency data can't prove
        /// the source is current.
        /// </summary>
        private bool IsObjUpToDate(string srcFileName)
        {
            try {
                string objFile = GetOutputFileName(srcFileName, OutputDir.FullName, ".o");
                string depFile = GetOutputFileName(srcFileName, OutputDir.FullName, ".d");
                // This comparison is case-sensitive, so only a lowercase ".s" takes the date-only
                // path. A missing object file gets the earliest file time from
                // File.GetLastWriteTime, so the source looks newer and is recompiled.
                if (Path.GetExtension(srcFileName) == ".s") {
                    // We don't dependency files for assembler, so just compare the object and source file dates
                    DateTime objFileDate = File.GetLastWriteTime(objFile);
                    if (File.GetLastWriteTime(srcFileName).CompareTo(objFileDate) > 0) {
                        Log(Level.Verbose, "'{0}' is newer than '{1}' recompiling.", Path.GetFileName(srcFileName),
                                                                                              Path.GetFileName(objFile));
                        return false;
                    }
                    return true;
                }

                // See if the object file exists
                if (!new FileInfo(objFile).Exists) {
                    Log(Level.Verbose, "'{0}' has no object file - recompiling.", Path.GetFileName(srcFileName));
                    return false;
                }

                // See if the dependancy file exists
                if (new FileInfo(depFile).Exists == false) {
                    Log(Level.Verbose, "'{0}' has no dependancy file - recompiling.", Path.GetFileName(srcFileName));
                    return false;
                }

                // Read in the full dependancies file
                FileStream depFileStream = new FileStream(depFile, 
                                                          FileMode.Open, 
                                                          FileAccess.Read);
                // The whole dependency file is read into memory, and both streams are closed
                // before it is parsed.
                StreamReader depFileReader = new StreamReader(depFileStream);
                string depFileContents = depFileReader.ReadToEnd();
                depFileReader.Close();
                depFileStream.Close();

                // Process all the dependancies
                return !AreAnyObjDepsOutOfDate(depFileContents, objFile);
            }
            catch (Exception) {
                // Any failure while reading or parsing counts as out of date, so the source is
                // simply recompiled.
                return false;
            }
        }

        /// <summary>
        /// Returns true when the object's target line is absent or any existing listed dependency
        /// is newer than the object; dependencies that no longer exist are skipped.
        /// </summary>
        private bool AreAnyObjDepsOutOfDate(string depsList, string objFileName) {
            System.DateTime objDate = File.GetLastWriteTime(objFileName);

            //
            // Gcc break long lines with a '\' character.  We'll just remove them
            depsList = depsList.Replace("\\\r\n ", " ");
            // Joining continuation lines puts each target's full dependency list on one line,
            // because only the single matching line is parsed below.
            depsList = depsList.Replace("\\\n ", " ");

            //
            // The dependancy file is in two sections.  The first section is the 
            // source to build for the target.  Ignore that and just look at the
            // dependancies
            string[] depLines = depsList.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
            // Holds the unescaped dependency paths that are compared with the object's date.
            StringCollection dependancies = new StringCollection();
            bool lineFound = false;
            string depLine = string.Empty;
            foreach (string line in depLines) {
                //
                // Find the line that has the dependancies
                string modifiedLine = line.TrimStart(new char[] { '\t', '"', ' ' });
                // Searching for ": " with a trailing space keeps a drive-letter colon such as
                // "C:\" from being taken as the target separator.
                int depIndex = modifiedLine.IndexOf(": ");
                if (depIndex == -1) {
                    continue;
                }
                string targetName = modifiedLine.Substring(0, depIndex);
                // Escaped spaces in the target are turned back into plain spaces before comparing.
                targetName = targetName.Replace(@"\ ", " ");
                // The object path must match exactly as written, including case and separators.
                // Phony header targets never match, because no listed target equals the object
                // path.
                if (object.Equals(targetName, objFileName)) {
                    Log(Level.Verbose, "FoundTarget {0} in dep list.", targetName);
                    lineFound = true;
                    // Skips the ':' and trims the leading space, tab or quote, so depLine never
                    // starts with a space.
                    depLine = modifiedLine.Substring(depIndex + 1).TrimStart(new char[] { '\t', '"', ' ' });
                    break;
                }
            }
            if (!lineFound) {
                Log(Level.Verbose, "Can't find '{0}' in the dependency list recompiling.", Path.GetFileName(objFileName));
                return true;
            }

            string dep = string.Empty;
            // Splits on spaces that are not escaped. For example, "a.cpp b\ c.h" yields "a.cpp"
            // and "b c.h". Since depLine[0] is never a space, the ii-1 index is never reached when
            // ii is 0.
            for (int ii = 0; ii < depLine.Length; ii++) {
                if ((depLine[ii] == ' ') && (depLine[ii-1] != '\\')) {
                    if (dep.Length > 0) {
                        dep = dep.Replace(@"\ ", " ");
                        dependancies.Add(dep);
                        Log(Level.Verbose, "Added dependency \"{0}\" to \"{1}\".", dep, objFileName);
                        dep = string.Empty;
                    }
                }
                else {
                    dep += depLine[ii];
                }
            }
            // Adds the last dependency, which has no space after it.
            if (dep.Length > 0) {
                dep = dep.Replace(@"\ ", " ");
                dependancies.Add(dep);
                Log(Level.Verbose, "Added dependency \"{0}\" to \"{1}\".", dep, objFileName);
            }


            //
            // Search all the dependancies.  If any is newer than the object file, compile.
            Log(Level.Verbose, "Done searching for dependencies for {0}.", objFileName);
            foreach (String depItem in dependancies) {
                // A dependency that no longer exists is ignored rather than forcing a rebuild.
                if (System.IO.File.Exists(depItem)) {
                    DateTime depDate = System.IO.File.GetLastWriteTime(depItem);
                    if (depDate.CompareTo(objDate) > 0) {
                        Log(Level.Verbose, "'{0}' is newer than '{1}' recompiling.", Path.GetFileName(depItem),
                                                                                  Path.GetFileName(objFileName));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For example, ("src/foo.cpp", "out", ".d") gives the path that combines "out" with
        /// "foo.d"; a null argument throws ArgumentNullException.
        /// </summary>
        public static string GetOutputFileName(string srcFile,
                                               string outputPath,
                                               string outputExtension) {
            if (srcFile == null) throw new ArgumentNullException("srcFile");
            if (outputPath == null) throw new ArgumentNullException("outputPath");
            if (outputExtension == null) throw new ArgumentNullException("outputExtension");

            return NAnt.Core.Util.FileUtils.CombinePaths(outputPath,
                                         Path.GetFileNameWithoutExtension(srcFile) + outputExtension);
        }
        #endregion Override implementation of Task
    }
}
