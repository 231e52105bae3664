// Stand-in for NAntContrib's NAnt.Contrib.Tasks.Svn.AbstractSvnTask (NAntContrib is not served by
// any registry): runs the Subversion client "svn" from the PATH with the command, its options and
// the Arguments.
using System.Collections.Generic;
using NAnt.Core.Tasks;

namespace NAnt.Contrib.Tasks.Svn {
    public abstract class AbstractSvnTask : ExternalProgramBase {
        private readonly Dictionary<string, string> _commandOptions = new Dictionary<string, string>();

        /// <summary>The svn subcommand; none by default, then the Arguments carry it.</summary>
        public virtual string CommandName {
            get { return null; }
        }

        /// <summary>Options written after the command, each as given ("--revision 5").</summary>
        public Dictionary<string, string> CommandOptions {
            get { return _commandOptions; }
        }

        public override string ProgramFileName {
            get { return "svn"; }
        }

        public override string ProgramArguments {
            get {
                List<string> parts = new List<string>();
                if (!string.IsNullOrEmpty(CommandName)) {
                    parts.Add(CommandName);
                }
                parts.AddRange(_commandOptions.Values);
                return string.Join(" ", parts.ToArray());
            }
        }
    }
}
