// Stand-in for NAnt's NAnt.Core.Element, Task, TaskContainer and Target (the NAnt host is not
// served by any registry).
using System;
using System.Collections.Generic;
using System.Globalization;
using NAnt.Core.Attributes;

namespace NAnt.Core {
    /// <summary>A build-file element bound to its project.</summary>
    public abstract class Element {
        public Project Project { get; set; }

        public PropertyDictionary Properties { get { return Project.Properties; } }
    }

    /// <summary>A task: Execute raises the task events around ExecuteTask.</summary>
    public abstract class Task : Element {
        private Level _threshold = Level.Debug;

        /// <summary>The name given by [TaskName].</summary>
        public string Name {
            get {
                object[] names = GetType().GetCustomAttributes(typeof(TaskNameAttribute), true);
                return names.Length > 0 ? ((TaskNameAttribute) names[0]).Name : GetType().Name;
            }
        }

        [TaskAttribute("verbose")]
        public bool Verbose { get; set; }

        /// <summary>Messages below this level are not passed on by this task.</summary>
        public Level Threshold {
            get { return _threshold; }
            set { _threshold = value; }
        }

        public void Execute() {
            Project.OnTaskStarted(this, new BuildEventArgs(this));
            BuildEventArgs finished = new BuildEventArgs(this);
            try {
                ExecuteTask();
            } catch (Exception ex) {
                finished.Exception = ex;
                throw;
            } finally {
                Project.OnTaskFinished(this, finished);
            }
        }

        protected abstract void ExecuteTask();

        public bool IsLogEnabledFor(Level messageLevel) {
            return messageLevel >= _threshold;
        }

        public virtual void Log(Level messageLevel, string message) {
            if (IsLogEnabledFor(messageLevel)) {
                Project.Log(this, messageLevel, message);
            }
        }

        public virtual void Log(Level messageLevel, string message, params object[] args) {
            Log(messageLevel, string.Format(CultureInfo.InvariantCulture, message, args));
        }
    }

    /// <summary>
    /// A task that runs nested tasks. A build file's nested elements become new task instances on
    /// each run; here the host gives one factory per nested task, called on each run so the task
    /// reads the properties as they are then.
    /// </summary>
    public class TaskContainer : Task {
        private readonly List<Func<Task>> _nestedTasks = new List<Func<Task>>();

        public IList<Func<Task>> NestedTasks { get { return _nestedTasks; } }

        protected override void ExecuteTask() {
            foreach (Func<Task> create in _nestedTasks) {
                Task task = create();
                task.Project = Project;
                task.Execute();
            }
        }
    }

    /// <summary>A named target: executes its tasks in order between the target events.</summary>
    public class Target : Element {
        private readonly List<Task> _tasks = new List<Task>();

        public string Name { get; set; }

        public IList<Task> Tasks { get { return _tasks; } }

        public void Execute() {
            Project.OnTargetStarted(this, new BuildEventArgs(this));
            BuildEventArgs finished = new BuildEventArgs(this);
            try {
                foreach (Task task in _tasks) {
                    if (task.Project == null) {
                        task.Project = Project;
                    }
                    task.Execute();
                }
            } catch (Exception ex) {
                finished.Exception = ex;
                throw;
            } finally {
                Project.OnTargetFinished(this, finished);
            }
        }
    }
}
