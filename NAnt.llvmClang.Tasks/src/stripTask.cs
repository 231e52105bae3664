using System.IO;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;

namespace NAnt.llvmClang.Tasks {
	/// <summary>
	/// Strips symbols from object files.
	/// </summary>
	[TaskName("llvm-strip")]
	public class stripTask : ExternalProgramBase
	{

		#region Private Instance Fields

		private string _compilerArgs;
		private DirectoryInfo _installDir;
        private FileSet _objects = new FileSet();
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
        /// The set of object files to strip.
        /// </summary>
        [BuildElement("objects")]
        public FileSet Objects
		{
			get { return _objects; }
			set { _objects = value; }
		}

        /// <summary>
        /// Additional command-line options for llvm-strip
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
				return InstallDir == null ? "llvm-strip" : Path.Combine(InstallDir.FullName, @"bin\llvm-strip.exe");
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
		/// Strips the object files.
		/// </summary>
		protected override void ExecuteTask()
		{
            // assign project base directory if no basedir is specified
            if (Objects.BaseDirectory == null) {
                Objects.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }

            // Every file is stripped on every run with no timestamp check, one process per file.
            foreach (string inputfile in Objects.FileNames)
            {
                Log(Level.Info, "Stripping symbols from {0}", Path.GetFileName(inputfile));
                // Arguments are rebuilt for each file so that one file's path does not carry over
                // into the next run.
                _compilerArgs = "";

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

                // Only an input path is given, so llvm-strip modifies each file in place.
                _compilerArgs = _compilerArgs + "\"" + inputfile + "\" ";

                if (Verbose) Log(Level.Info, "Contents of {0}.", _compilerArgs);

                // invoke the base EXE task which creates the process
                base.ExecuteTask();
            }
        }

        #endregion Override implementation of Task
    }
}
