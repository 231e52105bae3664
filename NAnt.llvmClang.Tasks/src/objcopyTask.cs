using System;
using System.IO;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;

namespace NAnt.llvmClang.Tasks {
    /// <summary>
    /// Converts an ELF file into another output format.
    /// </summary>
    [TaskName("llvm-objcopy")]
    public class objcopyTask : ExternalProgramBase
    {

		#region Private Instance Fields

		private string _compilerArgs;
        private string _format;
        private FileInfo _elfFile;
        private FileInfo _outFile;
		private DirectoryInfo _installDir;
		private DirectoryInfo _outputDir;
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
        /// The input ELF file.
        /// </summary>
        [TaskAttribute("elf")]
		public FileInfo ELFFile
        {
			get { return _elfFile; }
			set { _elfFile = value; }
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
        /// The generated output format.
        /// </summary>
        [TaskAttribute("format")]
        public string OutFormat {
            get { return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// Additional command-line options for llvm-objcopy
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
				return InstallDir == null ? "llvm-objcopy" : Path.Combine(InstallDir.FullName, @"bin\llvm-objcopy.exe");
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
		/// Converts the ELF file.
		/// </summary>
		protected override void ExecuteTask()
		{
            // The input ELF file is also looked up in OutputDir by file name only, matching where
            // the link task writes its output.
            string inputfile = Path.Combine(Path.GetFullPath(OutputDir.FullName), Path.GetFileName(ELFFile.FullName));
            string outputfile = Path.Combine(Path.GetFullPath(OutputDir.FullName), Path.GetFileName(OutFile.FullName));
            bool copyok = false;
            // check the existence of the outputfile.
            if (new FileInfo(outputfile).Exists == false)
            {
                Log(Level.Verbose, "'{0}' does not exist - creating.", Path.GetFileName(outputfile));
                copyok = true;
            }
            else
            {
                // check the timestamps of the files.
                DateTime elfWriteTime = File.GetLastWriteTime(inputfile);
                DateTime outputWriteTime = File.GetLastWriteTime(outputfile);

                // Equal timestamps do not trigger a rebuild.
                if (elfWriteTime.CompareTo(outputWriteTime) > 0)
                {
                    copyok = true;
                }
            }

            if (copyok)
            {
                Log(Level.Info, "Generating {0} from {1}", Path.GetFileName(outputfile), Path.GetFileName(inputfile));
                _compilerArgs = "";

                if (OutFormat == null)
                {
                    // An omitted format defaults to srec, and the default is written back to
                    // OutFormat so later runs of this task instance reuse it.
                    OutFormat = "srec";
                }

                // The format is appended straight after -O with no space, e.g. "-Osrec".
                _compilerArgs = "-O" + OutFormat + " ";

                foreach (Option option in Options)
                {
                    if ((!option.IfDefined) || option.UnlessDefined) continue;
                    if (option.Value == null)
                    {
                        _compilerArgs = _compilerArgs + "-" + option.OptionName + " ";

                    }
                    else
                    {
                        _compilerArgs = _compilerArgs + "-" + option.OptionName + "=" + option.Value + " ";

                    }
                }

                // The input path comes before the output path, as llvm-objcopy expects.
                _compilerArgs = _compilerArgs + "\"" + inputfile + "\" ";

                _compilerArgs = _compilerArgs + "\"" + outputfile + "\" ";

                if (Verbose) Log(Level.Info, "Contents of {0}.", _compilerArgs);

                // invoke the base EXE task which creates the process
                base.ExecuteTask();
            }
		}

        #endregion Override implementation of Task
    }
}
