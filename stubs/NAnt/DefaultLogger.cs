// Stand-in for NAnt's NAnt.Core.DefaultLogger (the NAnt host is not served by any registry). The
// host subscribes its methods to the project's events; it writes messages at or above Threshold
// through Log, which subclasses may take over.
using System;
using System.IO;

namespace NAnt.Core {
    [Serializable]
    public class DefaultLogger {
        private Level _threshold = Level.Info;

        public Level Threshold {
            get { return _threshold; }
            set { _threshold = value; }
        }

        /// <summary>Where Log writes; the console when not set.</summary>
        public TextWriter OutputWriter { get; set; }

        public virtual void BuildStarted(object sender, BuildEventArgs e) {
        }

        public virtual void BuildFinished(object sender, BuildEventArgs e) {
            if (e.Exception == null) {
                Log("BUILD SUCCEEDED");
            } else {
                Log("BUILD FAILED" + Environment.NewLine + e.Exception.Message);
            }
        }

        public virtual void TargetStarted(object sender, BuildEventArgs e) {
            if (Threshold <= Level.Info) {
                Log(e.Target.Name + ":");
            }
        }

        public virtual void TargetFinished(object sender, BuildEventArgs e) {
        }

        public virtual void TaskStarted(object sender, BuildEventArgs e) {
        }

        public virtual void TaskFinished(object sender, BuildEventArgs e) {
        }

        public virtual void MessageLogged(object sender, BuildEventArgs e) {
            if (e.MessageLevel < Threshold) {
                return;
            }
            Log(e.Task == null ? e.Message : string.Format("[{0}] {1}", e.Task.Name, e.Message));
        }

        protected virtual void Log(string message) {
            (OutputWriter ?? Console.Out).WriteLine(message);
        }
    }
}
