using System;
using System.IO;
using System.Xml;
using GeneratorVersionTask;
using NAnt.Core;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace GeneratorVersionTask.Tests {
    /// <summary>
    /// generatorVersion and revertVersion run through the NAnt stand-in's Project on a local svn
    /// working copy (repository at revision 2) holding two projects.
    /// </summary>
    [TestFixture]
    public class VersionTasksTests {
        /// <summary>
        /// Lines end in \r\n, so the exact comparisons below also require the tasks to keep those
        /// line endings.
        /// </summary>
        private const string Original =
            "using System.Reflection;\r\n[assembly: AssemblyVersion(\"1.2.0.0\")]\r\n[assembly: AssemblyFileVersion(\"1.2.0.0\")]\r\n// build 0\r\n";
        private string _dir;
        private string _wc;
        private Project _project;

        private void Write(string name, string text) {
            string path = Path.Combine(_wc, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [SetUp]
        public void SetUp() {
            // The "N" format gives 32 hex digits with no hyphens.
            _dir = Path.Combine(Path.GetTempPath(), "genversion-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            _wc = Path.Combine(_dir, "wc");
            ProgramRunner.Tool(_dir, "svnadmin", "create repo");
            // Checks out the still empty repository at revision 0.
            ProgramRunner.Tool(_dir, "svn", "checkout -q \"file://" + Path.Combine(_dir, "repo") + "\" wc");
            Write("App/App.csproj", "<Project />");
            Write("App/Properties/AssemblyInfo.cs", Original);
            ProgramRunner.Tool(_dir, "svn", "add -q wc/App");
            // Revision 1 holds App only.
            ProgramRunner.Tool(_dir, "svn", "commit -q -m one wc");
            Write("Lib/Lib.csproj", "<Project />");
            ProgramRunner.Tool(_dir, "svn", "add -q wc/Lib");
            // Revision 2 adds Lib.
            ProgramRunner.Tool(_dir, "svn", "commit -q -m two wc");
            // After the commits the working copy is at mixed revisions. The update brings all of
            // it to revision 2, the revision the stamp test expects.
            ProgramRunner.Tool(_dir, "svn", "update -q wc");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<project name='test'/>");
            _project = new Project(doc, Level.Info, 0);
            _project.BaseDirectory = _dir;
        }

        [TearDown]
        public void TearDown() {
            Directory.Delete(_dir, true);
        }

        private void Execute(Task task) {
            task.Project = _project;
            task.Execute();
        }

        [Test]
        public void GeneratorVersionStampsTheRevisionIntoBothVersions() {
            Execute(new GeneratorVersionTasks.GeneratorVersionTask { ResourceDir = _wc });
            // App was last changed at revision 1 but the working copy is at revision 2; Lib has no
            // AssemblyInfo.cs and is left alone; the build number stays.
            Assert.That(File.ReadAllText(Path.Combine(_wc, "App/Properties/AssemblyInfo.cs")), Is.EqualTo(
                "using System.Reflection;\r\n[assembly: AssemblyVersion(\"1.2.0.2\")]\r\n[assembly: AssemblyFileVersion(\"1.2.0.2\")]\r\n// build 0\r\n"));
            Assert.That(Directory.Exists(Path.Combine(_wc, "Lib/Properties")), Is.False);
        }

        [Test]
        public void GeneratorVersionStampsVersionsWithMultiDigitParts() {
            // A two-digit minor part checks that version parts of any length are matched and kept.
            Write("App/Properties/AssemblyInfo.cs", Original.Replace("1.2.0.0", "1.12.0.0"));
            Execute(new GeneratorVersionTasks.GeneratorVersionTask { ResourceDir = _wc });
            Assert.That(File.ReadAllText(Path.Combine(_wc, "App/Properties/AssemblyInfo.cs")), Does.Contain(
                "[assembly: AssemblyVersion(\"1.12.0.2\")]\r\n[assembly: AssemblyFileVersion(\"1.12.0.2\")]"));
        }

        [Test]
        public void RevertVersionRevertsEveryAssemblyInfo() {
            // Revert sets the fourth part back to 0 whatever number it held, here 9.
            Write("App/Properties/AssemblyInfo.cs", Original.Replace("1.2.0.0", "1.2.0.9"));
            Execute(new RevertVersionTask { ResourceDir = _wc });
            Assert.That(File.ReadAllText(Path.Combine(_wc, "App/Properties/AssemblyInfo.cs")), Is.EqualTo(Original));
        }
    }
}
