namespace NAnt.llvmClang.Tasks
{
    using System.IO;
    
    using NAnt.Core;
    using NAnt.Core.Attributes;
    using NAnt.Core.Tasks;
    using NAnt.Core.Types;
    using NAnt.Core.Util;

    [TaskName("llvm-tidy")]
    public class tidyTask : ExternalProgramBase
    {
        #region Private Instance Fields

        private DirectoryInfo _installDir;
        private DirectoryInfo _outputDir;
        private string _configname = null;
        private string _fixesname = null;
        private FileSet _sources = new FileSet();
        private FileSet _includeDirs = new FileSet();
        private FileSet _systemIncludeDirs = new FileSet();
        private string _tidyArgs;
        private FileInfo _outFile;
        private FileInfo _outputFile;
        private OptionCollection _options = new OptionCollection();
        private OptionCollection _tidyoptions = new OptionCollection();
        private OptionCollection _defines = new OptionCollection();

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
        /// Compilation result output file
        /// </summary>
        [TaskAttribute("output")]
        public FileInfo OutFile {
            get { return _outFile; }
            set { _outFile = value; }
        }

        [TaskAttribute("config")]
        public string ConfigName {
            get { return _configname; }
            set { _configname = value; }
        }

        [TaskAttribute("fixes")]
        public string FixesName {
            get { return _fixesname; }
            set { _fixesname = value; }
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
        /// Additional system include directories.
        /// </summary>
        [BuildElement("systemincludedirs")]
        public FileSet SystemIncludeDirs {
            get { return _systemIncludeDirs; }
            set { _systemIncludeDirs = value; }
        }

        [BuildElementCollection("tidyoptions", "tidyoption")]
        public OptionCollection TidyOptions {
            get { return _tidyoptions; }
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
            // Without "installdir" clang-tidy is looked up on the PATH.
            get { return InstallDir == null ? "clang-tidy" : Path.Combine(InstallDir.FullName, "bin\\clang-tidy.exe"); }
        }

        /// <summary>
        /// Gets the working directory for the application.
        /// </summary>
        /// <value>
        /// The working directory for the application.
        /// </value>
        public override DirectoryInfo BaseDirectory {
            get { return InstallDir == null ? base.BaseDirectory : new DirectoryInfo(Path.Combine(InstallDir.FullName, "bin")); }
        }

        /// <summary>
        /// Gets the command-line arguments for the external program.
        /// </summary>
        /// <value>
        /// The command-line arguments for the external program.
        /// </value>
        public override string ProgramArguments {
            get { return _tidyArgs; }
        }

        /// <summary>
        /// Gets or sets the name of the file to which the output log is redirected.
        /// </summary>
        public override FileInfo Output {
            get { return _outputFile; }
            set {
                _outputFile = value;
            }
        }

        /// <summary>
        /// The setter ignores any assigned value, so output is always appended.
        /// </summary>
        public override bool OutputAppend {
            get {
                return true;
            }
            set {
                // Do nothing
            }
        }

        #endregion Public Instance Properties
        #region Override implementation of Task

        /// <summary>
        /// Analyzes the sources.
        /// </summary>
        protected override void ExecuteTask() {
            if (Sources.BaseDirectory == null) {
                Sources.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }
            if (IncludeDirs.BaseDirectory == null) {
                IncludeDirs.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }
            // remove fixes file if exist; without "fixes" no fixes file is kept
            string fixesFileName = FixesName == null ? null : Path.Combine(Path.GetFullPath(OutputDir.FullName), Path.GetFileName(FixesName));
            if (File.Exists(fixesFileName)){
                File.Delete(fixesFileName);
            }
            // delete the old output file; without "output" the report goes to the log
            if (OutFile != null && OutFile.Exists) {
                OutFile.Delete();
            }
            // error output goes to the OutFile
            Output = OutFile;

            foreach (string sourceFile in Sources.FileNames) {
                Log(Level.Info, "Analyzing {0}", sourceFile);

                // check if source file exists
                if (!new FileInfo(sourceFile).Exists) {
                    Log(Level.Verbose,"'Source file {0}' cannot be found.  Ignoring", 
                        Path.GetFileName(sourceFile));
                    continue;
                }

                // create temporary file containing compiler arguments
                string responseFileName = null;
                string tidyFixesFileName = null;
                try {
                    responseFileName = Path.GetTempFileName();
                    // clang-tidy exports its fixes for one source into a fresh temporary file.
                    // That file is then appended to the shared fixes file, so the shared file
                    // collects the output of every analyzed source in order.
                    tidyFixesFileName = Path.GetTempFileName();
                    using (StreamWriter tempFile = new StreamWriter(responseFileName)) {
                        // Each option sits on its own line of the response file. The section
                        // before "--" goes to clang-tidy itself. The source path follows that
                        // section, and everything after "--" goes to the compiler.
                        // without "config" clang-tidy looks for its usual .clang-tidy files
                        if (ConfigName != null) {
                            tempFile.WriteLine("--config-file={0}",
                                ConfigName);
                        }
                        tempFile.WriteLine("--export-fixes={0}",
                            tidyFixesFileName);
                        foreach (Option option in TidyOptions) {
                            // An option is written only when its if-condition holds and its
                            // unless-condition does not. The compiler options and defines further
                            // down use the same test.
                            if (!(option.IfDefined) || option.UnlessDefined) {
                                continue;
                            }
                            // An option with no value is written as a bare "-name". An option with
                            // a value becomes "-name=value".
                            if (option.Value == null) {
                                tempFile.WriteLine("-" + option.OptionName);
                            } else {
                                tempFile.WriteLine("-" + option.OptionName + "=" + option.Value);
                            }
                        }
                        tempFile.WriteLine("{0}", Path.GetFullPath(sourceFile));
                        tempFile.WriteLine("--");
                        foreach (Option option in Options) {
                            if (!(option.IfDefined) || option.UnlessDefined) {
                                continue;
                            }
                            if (option.Value == null) {
                                tempFile.WriteLine("-" + option.OptionName);
                            } else {
                                tempFile.WriteLine("-" + option.OptionName + "=" + option.Value);
                            }
                        }
                        foreach (string includeDir in SystemIncludeDirs.DirectoryNames) {
                            // The flag and the quoted directory are written on separate lines, so
                            // each is read as its own argument.
                            tempFile.WriteLine("-isystem");
                            tempFile.WriteLine("\"" + includeDir + "\"");
                        }
                        foreach (string includeDir in IncludeDirs.DirectoryNames) {
                            tempFile.WriteLine("-I");
                            tempFile.WriteLine("\"" + includeDir + "\"");
                        }
                        foreach (Option define in Defines) {
                            if (!(define.IfDefined) || define.UnlessDefined) {
                                continue;
                            }
                            // preprocessor definition
                            tempFile.WriteLine("-D");
                            // definition value
                            if (define.Value == null) {
                                tempFile.WriteLine(define.OptionName);
                            } else {
                                tempFile.WriteLine(define.OptionName + "=" + define.Value);
                            }
                        }
                    }
                    // set command-line arguments for clang-tidy
                    _tidyArgs = string.Format("@{0}", responseFileName);

                    if (Verbose) {
                        // display response file name
                        Log(Level.Info, "Contents of {0}.", _tidyArgs);
                    }

                    base.ExecuteTask();

                    // Concat fixes file (without "fixes" they are dropped)
                    using (Stream readStream = File.OpenRead(tidyFixesFileName)) {
                        byte[] buffer = new byte[8192];
                        using (Stream writeStream = fixesFileName == null ? Stream.Null : new FileStream(fixesFileName, FileMode.Append, FileAccess.Write, FileShare.None)) {
                            // read first chunk
                            int bytesRead = readStream.Read(buffer, 0, buffer.Length);
                            // continue until done
                            while (bytesRead > 0) {
                                writeStream.Write(buffer, 0, bytesRead);
                                bytesRead = readStream.Read(buffer, 0, buffer.Length);
                            }
                        }
                    }
                } finally {
                    File.Delete(responseFileName);
                    responseFileName = null;
                    File.Delete(tidyFixesFileName);
                    tidyFixesFileName = null;
                }
            }
        }
        #endregion Override implementation of Task
    }
}
