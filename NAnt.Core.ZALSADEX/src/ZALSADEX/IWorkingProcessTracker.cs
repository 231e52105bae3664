/*
 * Declares callbacks for reporting build log messages, named action starts and finishes, build
 * completion, and access to a parent window.
 */
using System;

namespace NAnt.Core.ZALSADEX
{
    public interface IWorkingProcessTracker
    {
        void BuildLogMessage(string msg);
        void ActionStarted(string name);
        void ActionFinished(string name);
        void BuildFinished(string error);

        IntPtr GetParentFormHandler();
        object GetParentControl();
    }
}
