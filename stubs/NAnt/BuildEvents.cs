// Stand-in for NAnt's build events (NAnt.Core.BuildEventArgs, BuildEventHandler); the NAnt host is not
// served by any registry.
using System;

namespace NAnt.Core {
    public delegate void BuildEventHandler(object sender, BuildEventArgs e);

    /// <summary>What a build event is about: the project, target or task, and for messages the text and level.</summary>
    public class BuildEventArgs : EventArgs {
        public BuildEventArgs(Project project) {
            Project = project;
        }

        public BuildEventArgs(Target target) : this(target.Project) {
            Target = target;
        }

        public BuildEventArgs(Task task) : this(task.Project) {
            Task = task;
        }

        public Project Project { get; private set; }
        public Target Target { get; private set; }
        public Task Task { get; private set; }
        public string Message { get; set; }
        public Level MessageLevel { get; set; }
        public Exception Exception { get; set; }
    }
}
