using System;
using System.IO;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;

namespace NAnt.llvmClang.Tasks {
    /// <summary>
    /// Dumps the contents of an object file.
    /// </summary>
    [TaskName("llvm-objdump")]
    public class objdumpTask : ExternalProgramBase
    {

		#region Private Instance Fields

		private string _compilerArgs;
        private FileInfo _objFile;
        private FileInfo _outFile;
		private DirectoryInfo _installDir;
		private DirectoryInfo _outputDir;
        private FileInfo _outputFile;
        private OptionCollection _options = new OptionCollection();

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
        /// The input obj file.
        /// </summary>
        [TaskAttribute("obj")]
		public FileInfo ObjectFile
        {
			get { return _objFile; }
			set { _objFile = value; }
		}

        /// <summary>
        /// The generated output file.
        /// </summary>
        [TaskAttribute("outfile")]
        public FileInfo OutFile {
            get { return _outFile; }
            set { _outFile = value; }
        }

        /// <summary>
        /// Additional command-line options for llvm-objdump
        /// </summary>
        [BuildElementCollection("options", "option")]
        public OptionCollection Options
		{
			get { return _options; }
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
				// Without "installdir" the tool is looked up on the PATH.
				return InstallDir == null ? "llvm-objdump" : Path.Combine(InstallDir.FullName, @"bin\llvm-objdump.exe");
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

        /// <summary>
        /// The base task redirects the program's standard output into this file, which is how the
        /// dump is written.
        /// </summary>
        public override FileInfo Output
        {
            get { return _outputFile; }
            set { _outputFile = value; }
        }

        #endregion Override implementation of ExternalProgramBase

        #region Override implementation of Task

        /// <summary>
        /// Disassembles ObjectFile into OutFile with the options, skipping the timestamp check.
        /// </summary>
        public void ExecuteDisassembleTask()
        {
            _compilerArgs = "-d " + BuildArguments(ObjectFile.FullName);
            Output = OutFile;
            base.ExecuteTask();
        }

        /// <summary>
        /// Dumps the object file.
        /// </summary>
        protected override void ExecuteTask()
		{
            // Both files are used at their full given paths; the timestamp check looks at the
            // OutFile that the dump is written to.
            string inputfile = ObjectFile.FullName;
            string outputfile = OutFile.FullName;
            bool createok = false;
            // check the existence of the outputfile.
            if (new FileInfo(outputfile).Exists == false)
            {
                Log(Level.Verbose, "'{0}' does not exist - creating.", Path.GetFileName(outputfile));
                createok = true;
            }
            else
            {
                // check the timestamps of the files.
                DateTime objWriteTime = File.GetLastWriteTime(inputfile);
                DateTime outputWriteTime = File.GetLastWriteTime(outputfile);
                if (objWriteTime.CompareTo(outputWriteTime) > 0)
                {
                    createok = true;               
                }

            }
            if (createok)
            {
                Log(Level.Info, "Generating {0} from {1}", Path.GetFileName(outputfile), Path.GetFileName(inputfile));
                _compilerArgs = BuildArguments(inputfile);
                if (Verbose) Log(Level.Info, "Contents of {0}.", _compilerArgs);

                Output = OutFile;
                // invoke the base EXE task which creates the process
                base.ExecuteTask();
            }
        }

        /// <summary>
        /// The options followed by the quoted input file.
        /// </summary>
        private string BuildArguments(string inputfile)
        {
            string args = "";
            foreach (Option option in Options)
            {
                if ((!option.IfDefined) || option.UnlessDefined) continue;
                if (option.Value == null)
                {
                    args = args + "-" + option.OptionName + " ";

                }
                else
                {
                    args = args + "-" + option.OptionName + "=" + option.Value + " ";

                }
            }

            return args + "\"" + inputfile + "\" ";
        }

        #endregion Override implementation of Task
    }
}
