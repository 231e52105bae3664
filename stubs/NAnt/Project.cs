// Stand-in for NAnt's NAnt.Core.Project (the NAnt host program is not served by any registry). It
// holds what the plug-ins read (properties, base directory, threshold), raises the build events and
// routes task messages to the listeners. It runs no build files: the host creates targets and tasks
// in code and calls Run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace NAnt.Core {
    [Serializable]
    public class Project {
        private readonly PropertyDictionary _properties = new PropertyDictionary();
        private readonly List<Target> _targets = new List<Target>();

        public Project(XmlDocument doc, Level threshold, int indentLevel)
            : this(doc, threshold, indentLevel, (XmlNode) null) {
        }

        /// <summary>
        /// This stub ignores configurationNode, while NAnt reads its own configuration from that
        /// node.
        /// </summary>
        public Project(XmlDocument doc, Level threshold, int indentLevel, XmlNode configurationNode)
            : this(doc, threshold, indentLevel, Environment.CurrentDirectory) {
        }

        public Project(string uriOrFilePath, Level threshold, int indentLevel)
            : this(uriOrFilePath, threshold, indentLevel, (XmlNode) null) {
        }

        public Project(string uriOrFilePath, Level threshold, int indentLevel, XmlNode configurationNode)
            : this(Load(uriOrFilePath), threshold, indentLevel,
                   Path.GetDirectoryName(Path.GetFullPath(uriOrFilePath))) {
        }

        private Project(XmlDocument doc, Level threshold, int indentLevel, string documentDirectory) {
            Document = doc;
            Threshold = threshold;
            IndentationLevel = indentLevel;
            XmlElement root = doc == null ? null : doc.DocumentElement;
            ProjectName = root == null ? null : root.GetAttribute("name");
            string basedir = root == null ? "" : root.GetAttribute("basedir");
            BaseDirectory = Path.GetFullPath(Path.Combine(documentDirectory, basedir));
        }

        private static XmlDocument Load(string path) {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        public event BuildEventHandler BuildStarted;
        public event BuildEventHandler BuildFinished;
        public event BuildEventHandler TargetStarted;
        public event BuildEventHandler TargetFinished;
        public event BuildEventHandler TaskStarted;
        public event BuildEventHandler TaskFinished;
        public event BuildEventHandler MessageLogged;

        public XmlDocument Document { get; private set; }
        public string ProjectName { get; private set; }
        public string BaseDirectory { get; set; }
        public Level Threshold { get; set; }
        public int IndentationLevel { get; private set; }
        public PropertyDictionary Properties { get { return _properties; } }

        /// <summary>The targets Run executes, in order.</summary>
        public IList<Target> Targets { get { return _targets; } }

        /// <summary>Runs every target in order; returns false when one fails (BuildFinished carries the error).</summary>
        public bool Run() {
            Exception error = null;
            OnBuildStarted(this, new BuildEventArgs(this));
            try {
                // Every target in the list runs, in order. NAnt instead runs only the requested
                // build targets, or else the default target.
                foreach (Target target in _targets) {
                    target.Execute();
                }
            } catch (Exception ex) {
                error = ex;
            }
            BuildEventArgs finished = new BuildEventArgs(this);
            finished.Exception = error;
            OnBuildFinished(this, finished);
            return error == null;
        }

        /// <summary>Executes the target of that name.</summary>
        public void Execute(string targetName) {
            Target target = _targets.Find(t => t.Name == targetName);
            if (target == null) {
                throw new BuildException(string.Format("Target '{0}' does not exist in this project.", targetName));
            }
            target.Execute();
        }

        public void Log(Task task, Level messageLevel, string message) {
            BuildEventArgs e = new BuildEventArgs(task);
            e.MessageLevel = messageLevel;
            e.Message = message;
            OnMessageLogged(task, e);
        }

        public void OnBuildStarted(object sender, BuildEventArgs e) { Raise(BuildStarted, sender, e); }
        public void OnBuildFinished(object sender, BuildEventArgs e) { Raise(BuildFinished, sender, e); }
        public void OnTargetStarted(object sender, BuildEventArgs e) { Raise(TargetStarted, sender, e); }
        public void OnTargetFinished(object sender, BuildEventArgs e) { Raise(TargetFinished, sender, e); }
        public void OnTaskStarted(object sender, BuildEventArgs e) { Raise(TaskStarted, sender, e); }
        public void OnTaskFinished(object sender, BuildEventArgs e) { Raise(TaskFinished, sender, e); }
        public void OnMessageLogged(object sender, BuildEventArgs e) { Raise(MessageLogged, sender, e); }

        private static void Raise(BuildEventHandler handler, object sender, BuildEventArgs e) {
            if (handler != null) {
                handler(sender, e);
            }
        }
    }
}
