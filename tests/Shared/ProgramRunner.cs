using System;
using System.Diagnostics;
using System.IO;

namespace DeveloperTools.Tests
{
    /// <summary>
    /// Runs a program of the suite under Mono in a working folder, as a user would from the README.
    /// </summary>
    public class ProgramResult
    {
        public int ExitCode;
        public string Output;
        public string Error;
    }

    public static class ProgramRunner
    {
        /// <summary>Finds an exe that the test project references; it is copied beside the tests.</summary>
        public static string Exe(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ProgramRunner).Assembly.Location), fileName);
        }

        public static ProgramResult Run(string exePath, string arguments, string workingDirectory, params string[] environment)
        {
            return Start("mono", "\"" + exePath + "\" " + arguments, workingDirectory, environment);
        }

        /// <summary>Runs a tool (gcc, objcopy, svn, ...) in the folder; the test fails when the tool fails.</summary>
        public static string Tool(string workingDirectory, string fileName, string arguments)
        {
            ProgramResult result = Start(fileName, arguments, workingDirectory);
            NUnit.Framework.Assert.AreEqual(0, result.ExitCode, fileName + " " + arguments + "\n" + result.Error);
            return result.Output;
        }

        private static ProgramResult Start(string fileName, string arguments, string workingDirectory, params string[] environment)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.WorkingDirectory = workingDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (string pair in environment)
            {
                int split = pair.IndexOf('=');
                info.EnvironmentVariables[pair.Substring(0, split)] = pair.Substring(split + 1);
            }
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    // a hung program fails its test instead of stopping the whole run
                    process.Kill();
                    NUnit.Framework.Assert.Fail(fileName + " " + arguments + " did not end within two minutes");
                }
                process.WaitForExit();
                return new ProgramResult { ExitCode = process.ExitCode, Output = output.Result, Error = error.Result };
            }
        }

        /// <summary>A new empty folder under the system temp folder.</summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "devtools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
