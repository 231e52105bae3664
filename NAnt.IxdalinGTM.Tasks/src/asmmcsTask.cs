namespace NAnt.IxdalinGTM.Tasks {
    using System;
    using System.IO;
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;

    using NAnt.Core;
    using NAnt.Core.Attributes;
    using NAnt.Core.Types;
    using NAnt.Core.Util;
    using NAnt.Core.Tasks;

    /// <summary>
    /// Assembles each out-of-date source with asm-mcs.exe, writing an output file and a matching .h
    /// per source.
    /// </summary>
    [TaskName("asm-mcs")]
    public class asmmcsTask : ExternalProgramBase {
        private FileSet _sources = new FileSet();
        private FileSet _includeDirs = new FileSet();
        private OptionCollection _options = new OptionCollection();

        private string _compilerArgs;
        private DirectoryInfo _installDir;
        private DirectoryInfo _outputDir;
        private DirectoryInfo _listDir;
        private Regex _includeRegex;

        private StringCollection _dirtySources = new StringCollection();
        private bool _fatalerror = false;

        public asmmcsTask() {
            // stuff we'll need
            _includeRegex = new Regex(@"^[\s]*.include[\s]*[""](?'incname'[^""]+)[""][\S\s]*$");
        }

        [TaskAttribute("installdir")]
        public DirectoryInfo InstallDir {
            get { return _installDir; }
            set { _installDir = value; }
        }

        [TaskAttribute("outputdir")]
        public DirectoryInfo OutputDir {
            get { return _outputDir; }
            set { _outputDir = value; }
        }

        [TaskAttribute("listdir")]
        public DirectoryInfo ListDir {
            get { return _listDir; }
            set { _listDir = value; }
        }

        [BuildElement("includedirs")]
        public FileSet IncludeDirs {
            get { return _includeDirs; }
            set { _includeDirs = value; }
        }

        [BuildElement("sources")]
        public FileSet Sources {
            get { return _sources; }
            set { _sources = value; }
        }

        /// <summary>
        /// The options for the asm-mcs.
        /// </summary>
        [BuildElementCollection("options", "option")]
        public OptionCollection Options {
            get { return _options; }
        }

        public override string ProgramFileName { get { return Path.Combine(InstallDir.FullName, "asm-mcs.exe"); } }

        public override DirectoryInfo BaseDirectory { get { return Sources.BaseDirectory; } }

        public override string ProgramArguments { get { return _compilerArgs; } }

        #region Public Overridden Instance Methods
        public override void Log(NAnt.Core.Level messageLevel, string format) {
            // Any output line containing "ERROR" is raised to error level and marks the build
            // failed after the current source is assembled.
            if (format.Contains("ERROR")) {
                _fatalerror = true;
                messageLevel = Level.Error;
            }

            if (!IsLogEnabledFor(messageLevel)) {
                return;
            }

            // Lets verbose task output show at the default Info threshold when the task itself is
            // verbose.
            if (Verbose && messageLevel == Level.Verbose && Project.Threshold == Level.Info) {
                Project.Log(this, Level.Info, format);
            }
            else {
                Project.Log(this, messageLevel, format);
            }
        }
        #endregion Public Overridden Instance Methods

        #region Override implementation of Task
        /// <summary>
        /// an asm-mcs assemble task
        /// </summary>
        protected override void ExecuteTask() {
            // if no basedirectory was specified, use the project's base directory
            if (Sources.BaseDirectory == null) {
                Sources.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }

            if (OutputDir == null) {
                OutputDir = new DirectoryInfo(Project.BaseDirectory);
            }

            // The output extension defaults to "c" unless an "ofmt" option overrides it; the same
            // extension is used for the up-to-date check.
            string out_ext_format = "c";
            Option outFormatOverride = Options["ofmt"];
            if (outFormatOverride != null) {
                out_ext_format = outFormatOverride.Value;
            }
            // used object files to check for being up to date
            if (!AreObjsUpToDate(out_ext_format)) {
                foreach (string srcfile in _dirtySources) {
                    Log(Level.Info, "Assembling {0}", srcfile);
                    // Arguments are rebuilt per source because ProgramArguments is read when the
                    // base task runs.
                    _compilerArgs = "";

                    // The install Include directory comes first, matching the order FindInclude
                    // searches.
                    _compilerArgs += "-I \"" + Path.Combine(InstallDir.FullName, "Include") + "\" ";
                    foreach (string tmpIncludeDir in IncludeDirs.DirectoryNames) {
                        _compilerArgs += "-I\"" + tmpIncludeDir + "\" ";
                    }

                    if (ListDir != null && !string.IsNullOrEmpty(ListDir.FullName)) {
                        _compilerArgs += "-log \"" + GetOutputFileName(srcfile, ListDir.FullName, ".lst") + "\" ";
                    }

                    foreach (Option op in Options) {
                        // Options whose if/unless conditions exclude them are left off the command
                        // line.
                        if (!(op.IfDefined && !op.UnlessDefined)) { continue; }
                        if (op.Value == null) {
                            _compilerArgs += "-" + op.OptionName + " ";
                        }
                        else {
                            _compilerArgs += "-" + op.OptionName + " \"" + op.Value + "\" ";
                        }
                    }
                    // add the output arg
                    _compilerArgs += "-o \"" + GetOutputFileName(srcfile, OutputDir.FullName, "." + out_ext_format) + "\" ";
                    _compilerArgs += "-odef \"" + GetOutputFileName(srcfile, OutputDir.FullName, ".h") + "\" ";
                    // Only the file name is passed; the assembler runs in the sources base
                    // directory, so sources outside it will not be found.
                    _compilerArgs += "\"" + Path.GetFileName(srcfile) + "\"";

                    if (Verbose) {
                        Log(Level.Info, "Contents of {0}.", _compilerArgs);
                    }

                    // run the assembler
                    base.ExecuteTask();
                    if (_fatalerror) {
                        // Stops at the first failing source; sources after it are not assembled.
                        throw new BuildException(String.Empty);
                    }
                }
            }
        }
        #endregion Override implementation of Task

        /// <summary>
        /// Checks the file based timestamps between the source file, it's includes, and the expected output to see if it is up to date.
        /// </summary>
        /// <returns>if the output file (object dir) is up to date with the source file and its includes</returns>
        private bool AreObjsUpToDate(string out_format) {
            // A source goes dirty if its output or header is missing or older than it or any
            // include it reaches; e.g. out.c at 10:00 and an include changed at 10:05 marks it
            // dirty.
            foreach (string srcfile in Sources.FileNames) {
                if (!File.Exists(srcfile)) {
                    Log(Level.Verbose, "'{0}' does not exist, reassembling.", srcfile);
                    _dirtySources.Add(srcfile);
                    continue;
                }

                string out_obj = GetOutputFileName(srcfile, OutputDir.FullName, "." + out_format);
                if (!new FileInfo(out_obj).Exists) {
                    Log(Level.Verbose, "'{0}' has no output source file - reassembling.", Path.GetFileName(srcfile));
                    _dirtySources.Add(srcfile);
                    continue;
                }
                if (!IsObjUpToDate(srcfile, out_obj, File.GetLastWriteTime(out_obj))) {
                    _dirtySources.Add(srcfile);
                    continue;
                }

                string out_hdr = GetOutputFileName(srcfile, OutputDir.FullName, ".h");
                if (!new FileInfo(out_hdr).Exists) {
                    Log(Level.Verbose, "'{0}' has no output header file - reassembling.", Path.GetFileName(srcfile));
                    _dirtySources.Add(srcfile);
                    continue;
                }
                if (!IsObjUpToDate(srcfile, out_hdr, File.GetLastWriteTime(out_hdr))) {
                    _dirtySources.Add(srcfile);
                    continue;
                }
            }

            // _dirtySources is never cleared, so a second execution of the same instance would
            // also contain earlier entries.
            return (_dirtySources.Count == 0);
        }

        /// <summary>
        /// finds the included file, either in a configured includedir or in the install
        /// </summary>
        /// <param name="includeFileName">the file to find the full path name for</param>
        /// <returns>Full string path to the included file or null</returns>
        private string FindInclude(string includeFileName) {
            string path_from_install = Path.Combine(InstallDir.FullName, "Include");

            Log(Level.Debug, "Looking for '{0}' in '{1}'...", includeFileName, path_from_install);
            string out_path = Path.Combine(path_from_install, includeFileName);
            // The first match wins, so a file in the install Include hides a same-named one in a
            // configured directory.
            if (new FileInfo(out_path).Exists) {
                Log(Level.Debug, "Found '{0}' in '{1}'...", includeFileName, path_from_install);
                return out_path;
            }

            // try each of the configured directories for the file
            foreach (string tmpIncludeDir in IncludeDirs.DirectoryNames) {
                Log(Level.Debug, "Looking for '{0}' in '{1}'...", includeFileName, tmpIncludeDir);
                out_path = Path.Combine(tmpIncludeDir, includeFileName);
                if (new FileInfo(out_path).Exists) {
                    Log(Level.Debug, "Found '{0}' in '{1}'...", out_path, tmpIncludeDir);
                    return out_path;
                }
            }

            // file can't be found
            return null;
        }

        /// <summary>
        /// checks whether the output file is up to date with a source file and its includes
        /// </summary>
        /// <param name="srcFileName">the source or included file</param>
        /// <param name="objFileName">the output file</param>
        /// <param name="objLastWriteTime">the last write time of the output file</param>
        /// <returns>if the output file is up to date</returns>
        private bool IsObjUpToDate(string srcFileName, string objFileName, DateTime objLastWriteTime) {
            DateTime source_writetimestamp = File.GetLastWriteTime(srcFileName);
            // if the file is newer return false
            if (!(source_writetimestamp.CompareTo(objLastWriteTime) <= 0)) {
                Log(Level.Verbose, "'{0}' is newer than '{1}' reassembling.", Path.GetFileName(srcFileName), Path.GetFileName(objFileName));
                return false;
            }

            // and opent the file reading for includes
            string tmpLine;
            using (StreamReader srcFile = new StreamReader(srcFileName, true)) {
                Log(Level.Debug, "Searching '{0}' for included files...", Path.GetFileName(srcFileName));

                while ((tmpLine = srcFile.ReadLine()) != null) {
                    // see if we have a match
                    Match m = _includeRegex.Match(tmpLine);

                    // Group 0 is always present; a successful match adds the named group, giving
                    // 2.
                    if (m.Groups.Count != 2)
                        continue;

                    // get the src of the import
                    string include_name = m.Groups["incname"].Value;

                    Log(Level.Debug, "Checking '{0}' included in '{1}'...", include_name, Path.GetFileName(srcFileName));

                    // look for the include file
                    string includepath = FindInclude(include_name);
                    // An include that cannot be found forces reassembly rather than being ignored.
                    if (includepath == null) {
                        Log(Level.Verbose, "Included file '{0}' does not exist.", include_name);
                        return false;
                    }

                    // changes in the include
                    if (!IsObjUpToDate(includepath, objFileName, objLastWriteTime)) {
                        Log(Level.Verbose, "Included file '{0}' is not up to date.", include_name);
                        return false;
                    }

                    // files are fine move on
                    Log(Level.Debug, "Included file '{0}' is up to date.", include_name);
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the output file name for a source file and output directory
        /// it trims the directory from the path leaving the name with a new extension and the output path
        /// </summary>
        /// <param name="srcFile">the source file name</param>
        /// <param name="outputPath">the output path retrieved from the configuration</param>
        /// <param name="outputExtension">the extention for the final output of the file</param>
        /// <returns>the fully qualified output file name</returns>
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

            // Only the name without directory and extension is kept, so sources with the same name
            // in different folders map to the same output; e.g. src/a/main.s with ".h" gives
            // outputPath\main.h.
            return FileUtils.CombinePaths(outputPath, Path.GetFileNameWithoutExtension(srcFile) + outputExtension);
        }
    }
}
