using System.IO;
using System.IO.Compression;
using System.Linq;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace LorlaVex.MotoZip.Tests
{
    [TestFixture]
    public class MotoZipTest
    {
        /// <summary>
        /// Resolved once for the fixture; every test runs the same executable.
        /// </summary>
        private static readonly string Exe = ProgramRunner.Exe("LorlaVex.MotoZip.exe");

        /// <summary>A new working folder holding data/ with two files, a subfolder and an empty folder.</summary>
        private static string NewFolderWithData()
        {
            // Each test gets its own folder, so archives and extraction output never carry over
            // between tests.
            string folder = ProgramRunner.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "data", "sub"));
            // The empty folder checks that directories with no files are still stored and
            // restored.
            Directory.CreateDirectory(Path.Combine(folder, "data", "empty"));
            File.WriteAllText(Path.Combine(folder, "data", "a.txt"), "alpha\n");
            File.WriteAllText(Path.Combine(folder, "data", "b.log"), "beta\n");
            File.WriteAllText(Path.Combine(folder, "data", "sub", "c.txt"), "gamma\n");
            return folder;
        }

        /// <summary>
        /// Sorted so that the comparisons do not depend on the order in which the archive stores
        /// its entries.
        /// </summary>
        private static string[] Entries(string zipPath)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        private static string PackData(string folder)
        {
            // The password and version given here are the ones the extraction and version tests
            // read back.
            ProgramResult result = ProgramRunner.Run(Exe, "-i pack.zip -s data -r -p secret -v 1.2.3", folder);
            // Output and error go into the failure message so a failed pack shows what the tool
            // reported.
            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            return Path.Combine(folder, "pack.zip");
        }

        [Test]
        public void FolderIsPackedRecursivelyUnderItsOwnName()
        {
            string zip = PackData(NewFolderWithData());

            // Entries keep the source folder name as their root, and folder entries end in "/".
            CollectionAssert.AreEqual(new[] { "data/", "data/a.txt", "data/b.log", "data/empty/", "data/sub/", "data/sub/c.txt" }, Entries(zip));
        }

        [Test]
        public void VersionIsReadBack()
        {
            string folder = NewFolderWithData();
            PackData(folder);

            // A bare -v with -u reads the stored version instead of setting one.
            ProgramResult result = ProgramRunner.Run(Exe, "-u -i pack.zip -v", folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            StringAssert.Contains("Version: 1.2.3", result.Output);
        }

        [Test]
        public void ExtractWithThePasswordGivesTheSameTree()
        {
            string folder = NewFolderWithData();
            PackData(folder);

            ProgramResult result = ProgramRunner.Run(Exe, "-u -i pack.zip -d out -p secret", folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            foreach (string name in new[] { "a.txt", "b.log", Path.Combine("sub", "c.txt") })
                FileAssert.AreEqual(Path.Combine(folder, "data", name), Path.Combine(folder, "out", "data", name));
            Assert.IsTrue(Directory.Exists(Path.Combine(folder, "out", "data", "empty")));
        }

        [Test]
        public void WrongPasswordIsReportedAndFails()
        {
            string folder = NewFolderWithData();
            PackData(folder);

            ProgramResult result = ProgramRunner.Run(Exe, "-u -i pack.zip -d out -p wrong", folder);
            // A wrong password must end with exit code 1, print no success message and leave no
            // extracted file behind.
            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("password is missing or wrong", result.Error);
            StringAssert.DoesNotContain("completed successfully", result.Output);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "out", "data", "a.txt")));
        }

        [Test]
        public void SingleFileIsPackedByItsName()
        {
            string folder = NewFolderWithData();

            ProgramResult result = ProgramRunner.Run(Exe, "-i one.zip -s data/b.log", folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            // A single file is stored by its own name, without the "data/" prefix.
            CollectionAssert.AreEqual(new[] { "b.log" }, Entries(Path.Combine(folder, "one.zip")));
        }

        [Test]
        public void WildcardPacksOnlyMatchingFiles()
        {
            string folder = NewFolderWithData();

            ProgramResult result = ProgramRunner.Run(Exe, "-i wild.zip -s data/*.txt", folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            // Only a.txt matches, because b.log has another extension and sub/c.txt is not
            // searched without -r.
            CollectionAssert.AreEqual(new[] { "a.txt" }, Entries(Path.Combine(folder, "wild.zip")));
        }

        [Test]
        public void DoubleDashSwitchIsSkippedAndTheRestStillRuns()
        {
            string folder = NewFolderWithData();

            // An unknown double-dash switch must not stop the remaining arguments from being used.
            ProgramResult result = ProgramRunner.Run(Exe, "--verbose -i one.zip -s data/b.log", folder);
            Assert.AreEqual(0, result.ExitCode, result.Error);
            CollectionAssert.AreEqual(new[] { "b.log" }, Entries(Path.Combine(folder, "one.zip")));
        }

        [Test]
        public void BareWildcardIsFoundInAFolderWithSpaces()
        {
            string root = NewFolderWithData();
            string folder = Path.Combine(root, "my data");
            // The working folder itself now contains a space, so the bare wildcard is resolved
            // against a path with a space in it.
            Directory.Move(Path.Combine(root, "data"), folder);

            ProgramResult result = ProgramRunner.Run(Exe, "-i wild.zip -s *.txt", folder);
            Assert.AreEqual(0, result.ExitCode, result.Output + result.Error);
            CollectionAssert.AreEqual(new[] { "a.txt" }, Entries(Path.Combine(folder, "wild.zip")));
        }

        [Test]
        public void MissingImageIsRefusedBeforeExtraction()
        {
            string folder = ProgramRunner.NewFolder();

            ProgramResult result = ProgramRunner.Run(Exe, "-u -i missing.zip -d out", folder);
            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("missing.zip does not exist", result.Error);
            // The missing image is detected before the output folder is created.
            Assert.IsFalse(Directory.Exists(Path.Combine(folder, "out")));
        }
    }
}
