using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NAnt.Core;
using NAnt.Core.Tasks;
using NUnit.Framework;

namespace NAnt.Core.ZALSADEX.Tests {
    /// <summary>The Listener and the BuildTrackerAdapter subscribed to a stand-in Project's events, as the embedding host does.</summary>
    [TestFixture]
    public class ZalsadexTests {
        /// <summary>
        /// One Debug and one Info message per run. Fail throws a three-level exception chain whose
        /// messages the error tests expect, one per line.
        /// </summary>
        private class Say : Task {
            public string Text;
            public bool Fail;
            protected override void ExecuteTask() {
                Log(Level.Debug, "debug " + Text);
                Log(Level.Info, Text);
                if (Fail) {
                    throw new BuildException("outer", new InvalidOperationException("inner", new Exception("deepest")));
                }
            }
        }

        /// <summary>
        /// Each callback is stored as "verb argument" so that order and content can be compared as
        /// a single list.
        /// </summary>
        private class Tracker : IWorkingProcessTracker {
            public readonly List<string> Calls = new List<string>();
            public void BuildLogMessage(string msg) { Calls.Add("log " + msg); }
            public void ActionStarted(string name) { Calls.Add("start " + name); }
            public void ActionFinished(string name) { Calls.Add("finish " + name); }
            public void BuildFinished(string error) { Calls.Add("done " + error); }
            public IntPtr GetParentFormHandler() { return IntPtr.Zero; }
            public object GetParentControl() { return null; }
        }

        private static Project NewProject() {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<project name='test'/>");
            // The Info threshold is why the Debug message from Say never appears in the log files.
            return new Project(doc, Level.Info, 0);
        }

        private static Target AddTarget(Project project, string name, params Task[] tasks) {
            Target target = new Target { Name = name, Project = project };
            foreach (Task task in tasks) {
                target.Tasks.Add(task);
            }
            project.Targets.Add(target);
            return target;
        }

        [Test]
        public void ListenerWritesTheWholeLogToEachConfiguredFile() {
            string dir = Path.Combine(Path.GetTempPath(), "listener-" + Guid.NewGuid().ToString("N"));
            try {
                Project project = NewProject();
                // LogFile2 is left unset on purpose. The files sit in folders that do not exist
                // yet, so the listener has to create them.
                project.Properties["ZALSADEX.Patch.LogFile1"] = Path.Combine(dir, "a", "one.log");
                project.Properties["ZALSADEX.Patch.LogFile3"] = Path.Combine(dir, "b", "three.log");
                Listener listener = new Listener();
                project.BuildFinished += listener.BuildFinished;
                project.TargetStarted += listener.TargetStarted;
                project.MessageLogged += listener.MessageLogged;
                AddTarget(project, "main", new Say { Text = "hello" });
                Assert.That(project.Run(), Is.True);

                string one = File.ReadAllText(Path.Combine(dir, "a", "one.log"));
                Assert.That(one, Does.Contain("main:").And.Contain("[Say] hello").And.Contain("BUILD SUCCEEDED"));
                Assert.That(one, Does.Not.Contain("debug hello"));
                // the skip of the missing LogFile2 is logged before LogFile3 is written
                Assert.That(File.ReadAllText(Path.Combine(dir, "b", "three.log")), Is.EqualTo(one +
                    "Log file property is not set [ZALSADEX.Patch.LogFile2]. Skip log output." + Environment.NewLine));
            } finally {
                // The check is needed because a failure before the first write leaves no folder to
                // delete.
                if (Directory.Exists(dir)) {
                    Directory.Delete(dir, true);
                }
            }
        }

        [Test]
        public void AdapterReportsTargetsAndNAntTasksAndDropsDebugMessages() {
            Project project = NewProject();
            Tracker tracker = new Tracker();
            BuildTrackerAdapter adapter = new BuildTrackerAdapter(tracker, Level.Info);
            project.MessageLogged += adapter.BuildLogMessage;
            project.TargetStarted += adapter.ActionStarted;
            project.TargetFinished += adapter.ActionFinished;
            project.TaskStarted += adapter.ActionStarted;
            project.TaskFinished += adapter.ActionFinished;
            project.BuildFinished += adapter.BuildFinished;
            // Say tasks produce no start or finish entries. The NAnt task is reported under the
            // target it runs, hence two "start sub" lines. Sub then runs again as a target of its
            // own.
            AddTarget(project, "main", new Say { Text = "hi" }, new NAntTask { DefaultTarget = "sub" });
            AddTarget(project, "sub", new Say { Text = "in sub" });
            Assert.That(project.Run(), Is.True);
            Assert.That(tracker.Calls, Is.EqualTo(new[] {
                "start main", "log hi", "start sub", "start sub", "log in sub", "finish sub", "finish sub", "finish main",
                "start sub", "log in sub", "finish sub", "done " }));
        }

        [Test]
        public void AdapterReportsBuildErrorsByKindAndThreshold() {
            Project project = NewProject();
            Tracker info = new Tracker();
            Tracker verbose = new Tracker();
            project.BuildFinished += new BuildTrackerAdapter(info, Level.Info).BuildFinished;
            // The same failure is formatted by threshold. Info lists the message chain with inner
            // messages indented four spaces, while Verbose gives the full exception text with its
            // type.
            project.BuildFinished += new BuildTrackerAdapter(verbose, Level.Verbose).BuildFinished;
            AddTarget(project, "main", new Say { Text = "x", Fail = true });
            Assert.That(project.Run(), Is.False);
            string nl = Environment.NewLine;
            Assert.That(info.Calls, Is.EqualTo(new[] { "done outer" + nl + "    inner" + nl + "    deepest" }));
            Assert.That(verbose.Calls[0], Does.StartWith("done NAnt.Core.BuildException: outer").And.Contain("deepest"));

            // Any exception that is not a BuildException is reported as an internal error with its
            // type and a closing bug-report line, even at Info.
            BuildEventArgs crash = new BuildEventArgs(project) { Exception = new NullReferenceException("oops") };
            // This uses a new adapter on the same tracker, so its call lands at index 1 after the
            // earlier failure.
            new BuildTrackerAdapter(info, Level.Info).BuildFinished(project, crash);
            Assert.That(info.Calls[1], Does.StartWith("done INTERNAL ERROR" + nl + "System.NullReferenceException: oops")
                .And.EndWith("Please send bug report to the development team."));
        }
    }
}
