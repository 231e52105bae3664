using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace HelloWorldProgram.Tests
{
    [TestFixture]
    public class HelloWorldProgramTests
    {
        [Test]
        public void the_built_program_prints_hello_world_under_mono()
        {
            string exe = Path.Combine(TestContext.CurrentContext.TestDirectory, "HelloWorldProgram.exe");
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            try
            {
                var info = new ProcessStartInfo("mono", "\"" + exe + "\"")
                {
                    WorkingDirectory = work,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    Assert.That(process.ExitCode, Is.EqualTo(0), error);
                    Assert.That(output, Is.EqualTo("Hello World using JScript.NET" + System.Environment.NewLine));
                }
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }
    }
}
