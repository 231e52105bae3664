// Stand-in for NAnt's NAnt.Core.Tasks.ExternalProgramBase (the NAnt host is not served by any
// registry). It does the real work: runs ProgramFileName with the program arguments and the
// Arguments in BaseDirectory, sends standard output to OutputWriter, else the Output file, else
// the log, sends standard error to the log, and fails the task on a non-zero exit code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using NAnt.Core.Types;

namespace NAnt.Core.Tasks {
    public abstract class ExternalProgramBase : Task {
        private readonly ArgumentCollection _arguments = new ArgumentCollection();
        private DirectoryInfo _baseDirectory;

        public abstract string ProgramArguments { get; }

        /// <summary>The program to start; by default the task's name, looked up on the PATH.</summary>
        public virtual string ProgramFileName {
            get { return Name; }
        }

        /// <summary>The working directory; by default the project's base directory.</summary>
        public virtual DirectoryInfo BaseDirectory {
            get { return _baseDirectory ?? new DirectoryInfo(Project.BaseDirectory); }
            set { _baseDirectory = value; }
        }

        /// <summary>File that receives standard output when no OutputWriter is set.</summary>
        public virtual FileInfo Output { get; set; }

        public virtual bool OutputAppend { get; set; }

        /// <summary>Receives standard output when set.</summary>
        public virtual TextWriter OutputWriter { get; set; }

        public ArgumentCollection Arguments {
            get { return _arguments; }
        }

        /// <summary>ProgramArguments followed by the Arguments.</summary>
        public string CommandLine {
            get {
                StringBuilder line = new StringBuilder(ProgramArguments ?? "");
                foreach (Argument argument in _arguments) {
                    if (line.Length > 0) {
                        line.Append(' ');
                    }
                    line.Append(argument.ToString());
                }
                return line.ToString();
            }
        }

        protected override void ExecuteTask() {
            string program = ProgramFileName;
            ProcessStartInfo start = new ProcessStartInfo(program, CommandLine);
            start.WorkingDirectory = BaseDirectory.FullName;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            Log(Level.Debug, "Starting '{0} ({1})' in '{2}'", program, start.Arguments, start.WorkingDirectory);

            TextWriter writer = OutputWriter;
            bool ownWriter = false;
            if (writer == null && Output != null) {
                writer = new StreamWriter(Output.FullName, OutputAppend);
                ownWriter = true;
            }
            object sync = new object();
            List<string> errors = new List<string>();
            Process process;
            try {
                process = Process.Start(start);
            } catch (Exception ex) {
                if (ownWriter) {
                    writer.Dispose();
                }
                throw new BuildException(string.Format("Program '{0}' could not be started: {1}", program, ex.Message), ex);
            }
            try {
                Thread errorReader = new Thread(() => {
                    string line;
                    while ((line = process.StandardError.ReadLine()) != null) {
                        lock (sync) {
                            errors.Add(line);
                            Log(Level.Warning, line);
                        }
                    }
                });
                errorReader.Start();
                string outLine;
                while ((outLine = process.StandardOutput.ReadLine()) != null) {
                    lock (sync) {
                        if (writer != null) {
                            writer.WriteLine(outLine);
                        } else {
                            Log(Level.Info, outLine);
                        }
                    }
                }
                errorReader.Join();
                process.WaitForExit();
                if (process.ExitCode != 0) {
                    string message = string.Format("External Program Failed: {0} (return code was {1})", program, process.ExitCode);
                    if (errors.Count > 0) {
                        message += Environment.NewLine + string.Join(Environment.NewLine, errors.ToArray());
                    }
                    throw new BuildException(message);
                }
            } finally {
                process.Dispose();
                if (ownWriter) {
                    writer.Dispose();
                } else if (writer != null) {
                    writer.Flush();
                }
            }
        }
    }
}
