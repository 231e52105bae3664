using System.IO;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace HelloWorldProgram.Tests
{
    [TestFixture]
    public class HelloWorldProgramTests
    {
        [Test]
        public void the_built_program_prints_hello_world_under_mono()
        {
            // Used as the program's working folder. It is deleted in finally, even when an
            // assertion fails.
            string work = ProgramRunner.NewFolder();
            try
            {
                ProgramResult result = ProgramRunner.Run(ProgramRunner.Exe("HelloWorldProgram.exe"), "", work);

                // Standard error is used as the failure message, so a non-zero exit shows why.
                Assert.That(result.ExitCode, Is.EqualTo(0), result.Error);
                Assert.That(result.Output, Is.EqualTo("Hello World using JScript.NET" + System.Environment.NewLine));
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }
    }
}
