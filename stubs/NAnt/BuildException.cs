// Stand-in for NAnt's NAnt.Core.BuildException (the NAnt host is not served by any registry).
using System;

namespace NAnt.Core {
    /// <summary>Raised by a task to fail the build.</summary>
    [Serializable]
    public class BuildException : ApplicationException {
        public BuildException() {
        }

        public BuildException(string message) : base(message) {
        }

        public BuildException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
