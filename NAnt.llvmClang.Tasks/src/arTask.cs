using System;
using System.IO;
using System.Collections.Specialized;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAnt.Core.Types;
using NAnt.Core.Util;

namespace NAnt.llvmClang.Tasks {
    [TaskName("llvm-ar")]
    public class arTask : ExternalProgramBase {
        #region Private Instance Fields

        /// <summary>
        /// Soft cap on the summed length of quoted object paths per run. A batch stops only after
        /// crossing it, so one run may exceed it by the length of its last path plus three.
        /// </summary>
        private const int CommandLengthMax = 30000;

        private string _librarianArgs;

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

        [TaskAttribute("listdir")]
        public DirectoryInfo ListDir {
            get { return _listDir; }
            set { _listDir = value; }
        }
        private DirectoryInfo _listDir;

        [TaskAttribute("archive")]
        public string ArchiveName {
            get { return _archivename; }
            set { _archivename = value; }
        }
        private string _archivename;

        [BuildElement("objects")]
        public FileSet Objects
        {
            get { return _objects; }
            set { _objects = value; }
        }
        private FileSet _objects = new FileSet();

        /// <summary>
        /// Queue of objects still to be archived. Entries are removed from the front as each batch
        /// is filled, so it is empty once ExecuteTask finishes.
        /// </summary>
        private StringCollection _dirtyObjects = new StringCollection();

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
            // Without "installdir" the archiver is looked up on the PATH.
            get { return InstallDir == null ? "llvm-ar" : Path.Combine(InstallDir.FullName,
                                           @"bin\llvm-ar.exe"); }
        }

        /// <summary>
        /// Gets the working directory for the application.
        /// </summary>
        /// <value>
        /// The working directory for the application.
        /// </value>
        public override DirectoryInfo BaseDirectory {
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
            get { return _librarianArgs; }
        }
        #endregion Override implementation of ExternalProgramBase

        [BuildElementCollection("options", "option")]
        public OptionCollection Options {
            get { return _options; }
        }
        private OptionCollection _options = new OptionCollection();

        #endregion Public Instance Properties

        #region Override implementation of Task

        /// <summary>
        /// The main entry point for the task.
        /// </summary>
        protected override void ExecuteTask() {
            if (Objects.BaseDirectory == null) {
                Objects.BaseDirectory = new DirectoryInfo(Project.BaseDirectory);
            }
            // Only the file name part of ArchiveName is kept, so any directory in it is dropped
            // and the archive always lands in OutputDir.
            String archiveFile = Path.Combine(Path.GetFullPath(OutputDir.FullName), Path.GetFileName(ArchiveName));
            if (!new FileInfo(archiveFile).Exists) {
                // Output file doesn't exist. Add all input files to the archive
                Log(Level.Verbose, "'{0}' does not exist - creating.", Path.GetFileName(archiveFile));
                // A missing archive means every object in the set is queued, whatever its
                // timestamp.
                foreach (String objFile in Objects.FileNames) {
                    _dirtyObjects.Add(objFile);
                }
            }
            else {
                // Check file date. Archive all files that are newer than 
                // output file.
                DateTime outputFileDate = File.GetLastWriteTime(archiveFile);
                foreach (String objFile in Objects.FileNames) {
                    if (!new FileInfo(objFile).Exists) {
                        Log(Level.Verbose, "'Object file {0}' cannot be found.  Ignoring",
                            Path.GetFileName(objFile));
                    }
                    // This check still runs after the "cannot be found" message.
                    // File.GetLastWriteTime returns a date in 1601 for a missing file, which is
                    // never newer than the archive, so missing objects end up skipped.
                    DateTime objectFileDate = File.GetLastWriteTime(objFile);
                    // Only strictly newer objects are queued. An object with the same timestamp as
                    // the archive is treated as already archived.
                    if (objectFileDate.CompareTo(outputFileDate) > 0) {
                        _dirtyObjects.Add(objFile);
                    }
                }
	        }
            if (_dirtyObjects.Count > 0) {
                Log(Level.Info, "Archiving {0} new/changed items to {1}",
                    _dirtyObjects.Count, ArchiveName);

                StringCollection objs = new StringCollection();
                // Set on the first multi-pass batch so the "multiple passes" notice is logged
                // once. Every later batch, including the last one, still logs its count.
                bool firstLog = false;
                while (_dirtyObjects.Count > 0) {
                    int commandLineLength = 0;
                    objs.Clear();
                    // At least one object is taken per batch even if its path alone exceeds the
                    // cap, so the outer loop always makes progress.
                    while (commandLineLength < CommandLengthMax) {
                        if (_dirtyObjects.Count == 0) {
                            break;
                        }
                        String objFile = _dirtyObjects[0];
                        _dirtyObjects.RemoveAt(0);
                        // Adds three for the two quotes and the trailing space that each path gets
                        // in the argument string.
                        commandLineLength += objFile.Length + 3;
                        objs.Add(objFile);
                    }

                    if ((_dirtyObjects.Count > 0) || firstLog) {
                        if (!firstLog) {
                            Log(Level.Info, "There are too many objects to archive at once.  Archiving the objects in multiple passes");
                            firstLog = true;
                        }
                        Log(Level.Info, "Archiving {0} objects this pass", objs.Count);
                    }

                    // Arguments are rebuilt from scratch for each batch because base.ExecuteTask
                    // reads them through ProgramArguments.
                    _librarianArgs = "";
                    foreach (Option option in Options) {
                        if (!option.IfDefined || option.UnlessDefined) {
                            continue;
                        }
                        if (option.Value == null) {
                            // assume it's a flag
                            _librarianArgs += option.OptionName;
                        }
                        else {
                            // We don't know llvm-ar options that use values.  Provide a 
                            // warning to tell the user that this option is being ignored.
                            Log(Level.Info, "Ignoring option {0} with value {1}.  No known ar options have values",
                                option.OptionName,
                                option.Value);
                        }
                    }
                    // "ruc" is the operation passed to ar: replace members, add only newer ones,
                    // and create the archive without a warning if it is missing. Every pass uses
                    // it, so later batches add to the archive that earlier batches wrote.
                    _librarianArgs += "ruc \"" + archiveFile + "\" ";
                    foreach (String objItem in objs) {
                        _librarianArgs += "\"" + objItem + "\" ";
                    }

                    if (Verbose) {
                        Log(Level.Info, @"Contents of {0}.", _librarianArgs);
                    }

                    base.ExecuteTask();
                }
            }
        }

        /// <summary>
        /// Maps a source path to OutputDir plus its base name with a new extension. Two sources
        /// with the same base name in different folders map to the same output file.
        /// </summary>
        public static string GetOutputFileName(string srcFile,
                                               string outputPath,
                                               string outputExtension)
        {
            if (srcFile == null) throw new ArgumentNullException("srcFile");
            if (outputPath == null) throw new ArgumentNullException("outputPath");
            if (outputExtension == null) throw new ArgumentNullException("outputExtension");

            return FileUtils.CombinePaths(outputPath,
                                         Path.GetFileNameWithoutExtension(srcFile) + outputExtension);
        }

        #endregion Override implementation of Task
    }
}
