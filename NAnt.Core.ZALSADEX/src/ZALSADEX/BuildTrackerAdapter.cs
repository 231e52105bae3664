using System;

using NAnt.Core.Tasks;
using NAnt.Core.Util;

namespace NAnt.Core.ZALSADEX
{
    /// <summary>Building proces tracker adapter.</summary>
    public class BuildTrackerAdapter
    {
        #region Public methods

        /// <summary>Initializes a new instance of the <see cref="BuildTrackerAdapter"/> class.</summary>
        public BuildTrackerAdapter(IWorkingProcessTracker tracker, Level threshold)
        {
            _tracker = tracker;
            _threshold = threshold;
        }

        /// <summary>Handles a MessageLogged event.</summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> A NAnt.Core.BuildEventArgs that contains the event data. </param>
        public void BuildLogMessage(object sender, BuildEventArgs e)
        {
            // Messages below the threshold are dropped, so with Info the tracker gets only Info and above.
            if (e.MessageLevel >= _threshold)
                _tracker.BuildLogMessage(e.Message);
        }

        /// <summary>Handles a ActionStarted event.</summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> A NAnt.Core.BuildEventArgs that contains the event data. </param>
        public void ActionStarted(object sender, BuildEventArgs e)
        {
            string actionname = null;

            // A nested NAnt task is reported under its default target name; a Target is reported
            // under its own name; any other sender is ignored.
            if (sender is NAntTask)
            {
                actionname = ((NAntTask)sender).DefaultTarget;
            }
            if (sender is Target)
            {
                actionname = ((Target) sender).Name;
            }

            if (actionname == null)
                return;

            _tracker.ActionStarted(actionname);
        }

        /// <summary>Handles a ActionFinished event.</summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> A NAnt.Core.BuildEventArgs that contains the event data. </param>
        public void ActionFinished(object sender, BuildEventArgs e)
        {
            // Resolves the name the same way as ActionStarted, so start and finish calls on the
            // tracker match up.
            string actionname = null;

            if (sender is NAntTask)
            {
                actionname = ((NAntTask)sender).DefaultTarget;
            }
            if (sender is Target)
            {
                actionname = ((Target) sender).Name;
            }

            if (actionname == null)
                return;

            _tracker.ActionFinished(actionname);
        }

        /// <summary>Handles a BuildFinished event.</summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="e"> A NAnt.Core.BuildEventArgs that contains the event data. </param>
        public void BuildFinished(object sender, BuildEventArgs e)
        {
            Exception ex = e.Exception;

            if (ex == null)
            {
                // A null error tells the tracker the build succeeded.
                _tracker.BuildFinished(null);
                return;
            }

            string error = null;
            if (ex is BuildException)
            {
                // At Verbose or lower thresholds the full exception text, including the stack
                // trace, is sent; otherwise only the messages are.
                if (_threshold <= Level.Verbose)
                {
                    error = ex.ToString();
                }
                else
                {
                    if (ex.Message != null)
                        error = ex.Message;

                    Exception inner = ex.InnerException;
                    string indent = "    ";
                    // Adds each inner message on its own indented line and stops at the first
                    // inner exception that has no message, so deeper causes under it are left out.
                    while (inner != null && !StringUtils.IsNullOrEmpty(inner.Message))
                    {
                        error += string.Format("{0}{1}", Environment.NewLine, indent + inner.Message);
                        inner = inner.InnerException;
                    }
                }
            }
            else
            {
                // Any exception that is not a BuildException is reported with its full text as an
                // internal error.
                error = "INTERNAL ERROR";
                error += Environment.NewLine;
                error += ex.ToString();
                error += Environment.NewLine;
                error += "Please send bug report to the development team.";
            }

            _tracker.BuildFinished(error);
        }

        #endregion

        #region Private member variables

        /// <summary>The building process message tracker.</summary>
        private IWorkingProcessTracker _tracker = null;

        /// <summary>Record the error threshold level.</summary>
        private Level _threshold = Level.Info;

        #endregion
    }
}
