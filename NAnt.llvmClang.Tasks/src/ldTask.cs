using System;
using System.IO;
using System.Collections.Specialized;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;

namespace NAnt.llvmClang.Tasks {
	/// <summary>
	/// Links object files and libraries.
	/// </summary>
	[TaskName("llvm-lld")]
	public class ldTask : ExternalProgramBase
	{

		#region Private Instance Fields

		private string _compilerArgs;
        private FileInfo _outputFile;
        private FileInfo _linkerscriptFile;
        private FileInfo _mapFile;
        private DirectoryInfo _installDir;
        private DirectoryInfo _outputDir;
        private DirectoryInfo _listDir;
        private FileSet _objects = new FileSet();
        private FileSet _includeDirs = new FileSet();
        private FileSet _libraries = new FileSet();
        private OptionCollection _options = new OptionCollection();
        private OptionCollection _gccoptions = new OptionCollection();
		private StringCollection _dirtySources = new StringCollection();

		#endregion Private Instance Fields

		#region Public Instance Properties

		/// <summary>
		/// INSTALLDIR - user defined property bound to the NAnt property LLVM.INSTALLDIR in the nant.build
		/// </summary>
		[TaskAttribute("installdir")]
		public DirectoryInfo InstallDir
		{
			get { return _installDir; }
			set { _installDir = value; }
		}

		/// <summary>
		/// The directory where to store all the generated binaries and object files.
		/// </summary>
		[TaskAttribute("outputdir", Required=true)]
		public DirectoryInfo OutputDir
		{
			get { return _outputDir; }
			set { _outputDir = value; }
		}

        /// <summary>
        /// The directory where to store all the listing file.
        /// </summary>
        [TaskAttribute("listdir")]
        public DirectoryInfo ListDir
        {
            get { return _listDir; }
            set { _listDir = value; }
        }

        /// <summary>
        /// The generated output file.
        /// </summary>
        [TaskAttribute("output", Required=true)]
        public FileInfo OutputFile
        {
            get { return _outputFile; }
            set { _outputFile = value; }
        }

        /// <summary>
        /// The linker script file.
        /// </summary>
        [TaskAttribute("linkerscript")]
        public FileInfo LinkerScriptFile
        {
            get { return _linkerscriptFile; }
            set { _linkerscriptFile = value; }
        }

        /// <summary>
        /// The generated map file.
        /// </summary>
        [TaskAttribute("mapfile")]
        public FileInfo MapFile
        {
            get { return _mapFile; }
            set { _mapFile = value; }
        }

        /// <summary>
        /// The set of object files to link.
        /// </summary>
        [BuildElement("objects")]
        public FileSet Objects
		{
			get { return _objects; }
			set { _objects = value; }
		}

		/// <summary>
		/// Additional fileset to use as additional include directories.
		/// </summary>
		[BuildElement("includedirs")]
		public FileSet IncludeDirs
		{
			get { return _includeDirs; }
			set { _includeDirs = value; }
		}

		/// <summary>
		/// The set of libraries to link.
		/// </summary>
		[BuildElement("libraries")]
		public FileSet Libraries
		{
			get { return _libraries; }
			set { _libraries = value; }
		}

		/// <summary>
		/// Additional command-line options for the linker.
		/// </summary>
		[BuildElementCollection("options", "option")]
        public OptionCollection Options
		{
			get { return _options; }
		}

        /// <summary>
        /// Additional command-line options for clang.exe.
        /// </summary>
        [BuildElementCollection("llvm-clang-options", "option")]
        public OptionCollection GCCOptions
        {
            get { return _gccoptions; }
        }

        #endregion Public Instance Properties

        #region Override implementation of ExternalProgramBase

        /// <summary>
        /// The name of the executable file;.
        /// </summary>
        public override string ProgramFileName
        {
            get
            {
				// Without "installdir" clang is looked up on the PATH.
				return InstallDir == null ? "clang" : Path.Combine(InstallDir.FullName, @"bin\clang.exe");
            }
        }
		
		/// <summary>
		/// The main directory to run the executable in.
		/// </summary>
        public override DirectoryInfo BaseDirectory
		{
			get { return InstallDir == null ? base.BaseDirectory : new DirectoryInfo(Path.Combine(InstallDir.FullName, @"bin")); }
		}

		/// <summary>
		/// The command-line arguments for the executable.
		/// </summary>
        public override string ProgramArguments
		{
			get { return _compilerArgs; }
		}

        #endregion Override implementation of ExternalProgramBase

        #region Override implementation of Task

        /// <summary>
        /// Links the object files.
        /// </summary>
        protected override void ExecuteTask()
		{
            // assign project base directory if no basedir is specified
            if (Objects.BaseDirectory == null) {
                Objects.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }
            // Only the file name of OutputFile is kept and is placed in OutputDir, so any
            // directory given in "output" is ignored; IsUpToDate and the -o argument both use this
            // path.
            string elfFile = Path.Combine(Path.GetFullPath(OutputDir.FullName), Path.GetFileName(OutputFile.FullName));
			if (!IsUpToDate(elfFile))
			{
                Log(Level.Info, "Linking {0}", Path.GetFileName(elfFile));

				// generate output filename
                _compilerArgs = "-o \"" + elfFile + "\" ";

                if (MapFile != null)
                {
                    // As with the output file, the map file always lands in OutputDir under its
                    // bare file name.
                    string mapFileName = Path.Combine(Path.GetFullPath(OutputDir.FullName), Path.GetFileName(MapFile.FullName));
                    _compilerArgs = _compilerArgs + "-Wl,-Map=\"" + mapFileName + "\" ";
                }

                if (LinkerScriptFile != null)
                {
                    _compilerArgs = _compilerArgs + "-Wl,-T \"" + LinkerScriptFile.FullName + "\" ";
                }


                foreach (Option option in Options)
                {
                    // An option is skipped when its if-condition is false or its unless-condition
                    // is true; this same filter is used by every task here.
                    if ((!option.IfDefined) || option.UnlessDefined) continue;
                    if (option.Value == null)
                    {
                        // Linker options are forwarded through the clang driver with -Wl, so an
                        // option named "gc-sections" becomes "-Wl,-gc-sections".
                        _compilerArgs = _compilerArgs + "-Wl,-" + option.OptionName + " ";

                    }
                    else
                    {
                        _compilerArgs = _compilerArgs + "-Wl,-" + option.OptionName + "=" + option.Value + " ";

                    }
                }

                foreach (Option option in GCCOptions)
                {
                    if ((!option.IfDefined) || option.UnlessDefined) continue;
                    if (option.Value == null)
                    {
                        // Options in llvm-clang-options go to the driver itself without the -Wl,
                        // prefix.
                        _compilerArgs = _compilerArgs + "-" + option.OptionName + " ";

                    }
                    else
                    {
                        _compilerArgs = _compilerArgs + "-" + option.OptionName + "=" + option.Value + " ";

                    }
                }

                // Libraries and objects sit inside one start-group/end-group pair, so the linker
                // rescans them for circular references and the order within the fileset does not
                // matter.
                _compilerArgs += "-Wl,--start-group ";
                foreach (string libfile in Libraries.FileNames)
                {
                    // A bare name with no directory is resolved by the linker's search path; a
                    // name with a directory is passed on as a file path.
                    if (string.Equals(System.IO.Path.GetDirectoryName(libfile), "")) {
                        // The test is only that the name starts with "lib" and its last character
                        // is 'a'; it does not check for ".a" as a whole.
                        if ((string.Compare(libfile, 0, "lib", 0, 3) == 0) && (libfile[libfile.Length-1]=='a'))
                        {
                            // Removes the "lib" prefix and the last two characters, so "libm.a" (6
                            // chars) becomes Substring(3, 1) = "m" and is passed as -l"m".
                            string libnamestripped = libfile.Substring(3, (libfile.Length-5));
                            _compilerArgs = _compilerArgs + "-Wl,-l\"" + libnamestripped + "\" ";
                        } else
                        {
                            // A bare name without that pattern is looked up by its exact file name
                            // through the ":" form of --library.
                            _compilerArgs = _compilerArgs + "-Wl,--library=:\"" + libfile + "\" ";
                        }
                    }
                    else
                    {
                        _compilerArgs = _compilerArgs + "\"" + libfile + "\" ";
                    }
                }

                foreach (string objectfile in Objects.FileNames) {
                    _compilerArgs = _compilerArgs + "\"" + objectfile + "\" ";
                }

                _compilerArgs += "-Wl,--end-group ";

                if (Verbose) Log(Level.Info, "Contents of {0}.", _compilerArgs);

                // write arguments to temp file
                string tempArgs = null;
                try
                {
                    // escape all backslashes contained on the command-line
                    _compilerArgs = _compilerArgs.Replace (@"\", @"\\");

                    // The arguments go into a response file so that long object lists do not
                    // exceed the command-line length limit.
                    tempArgs = Path.GetTempFileName();
                    File.WriteAllText(tempArgs, _compilerArgs);
                    // ProgramArguments reads _compilerArgs when the process starts, so it must
                    // hold only the @file reference before base.ExecuteTask runs.
                    _compilerArgs = "\"@" + tempArgs + "\"";

                    // invoke the base EXE task which creates the process
                    base.ExecuteTask();
                }
                finally
                {
                    // The finally block deletes the response file even when the link fails;
                    // tempArgs stays null if GetTempFileName threw.
                    if (tempArgs != null)
                    {
                        // delete temporary file
                        File.Delete(tempArgs);
                    }
                }

            }
        }

        // Checks the last write time of the output file against the
        // object files and libraries; any newer input requires relinking.
        //
        private bool IsUpToDate(string elfFilePath)
        {
            // Check if file exists
            if (File.Exists(elfFilePath))
            {
                // Check file date stamp
                DateTime elfWriteTime = File.GetLastWriteTime(elfFilePath);
                // Precheck the object array first
                foreach (string file in Objects.FileNames)
                    {
                        DateTime sourceWriteTime = File.GetLastWriteTime(file);
                        // Any input strictly newer than the output forces a relink; an equal
                        // timestamp counts as up to date.
                        if (sourceWriteTime.CompareTo(elfWriteTime) > 0)
                        {
                            Log(Level.Verbose, "'{0}' is newer than '{1}' relinking.", Path.GetFileName(file), Path.GetFileName(elfFilePath));
                            return false;
                        }
                    }

                // precheck the library array too
                foreach (string file in Libraries.FileNames)
                {
                    // Bare library names are skipped because their location is known only to the
                    // linker, so changes to them never trigger a relink.
                    if (!(string.Equals(System.IO.Path.GetDirectoryName(file), ""))) {
                        DateTime sourceWriteTime = File.GetLastWriteTime(file);
                        if (sourceWriteTime.CompareTo(elfWriteTime) > 0)
                        {
                            Log(Level.Verbose, "'{0}' is newer than '{1}' relinking.", Path.GetFileName(file), Path.GetFileName(elfFilePath));
                            return false;
                        }
                    }
                }
                return true;
            }
            else
            {
                Log(Level.Verbose, "'{0}' does not exist - linking.", Path.GetFileName(elfFilePath));
                return false;
            }
        }

        #endregion Override implementation of Task

        public static string GetOutputFileName(string srcFile, string outputPath, 
			string outputExtension)
		{
			if (srcFile == null)
				throw new ArgumentNullException("srcFile");

			if (outputPath == null)
				throw new ArgumentNullException("outputPath");

			if (outputExtension == null)
				throw new ArgumentNullException("outputExtension");

			// Example: GetOutputFileName("src\\main.c", "out", ".o") returns "out\\main.o"; any
			// extension on the source file is replaced.
			return FileUtils.CombinePaths(outputPath, (Path.GetFileNameWithoutExtension(srcFile) + outputExtension));
		}

	}
}
