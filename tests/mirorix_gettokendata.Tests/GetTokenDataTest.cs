using System.IO;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace mirorix_gettokendata.Tests
{
    [TestFixture]
    public class GetTokenDataTest
    {
        [Test]
        public void WithoutATokenPrintsNothingAndExitsOne()
        {
            string work = ProgramRunner.NewFolder();
            try
            {
                ProgramResult result = ProgramRunner.Run(ProgramRunner.Exe("mirorix_gettokendata.exe"), "", work);
                // A fresh folder holds no token, so the run exits with 1 and prints nothing.
                Assert.That(result.ExitCode, Is.EqualTo(1));
                Assert.That(result.Output, Is.Empty);
                Assert.That(result.Error, Is.Empty);
            }
            finally
            {
                // Runs even when an assertion fails, so the work folder never outlives the test.
                Directory.Delete(work, true);
            }
        }
    }
}
