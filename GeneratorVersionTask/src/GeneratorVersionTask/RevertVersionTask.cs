/*
 * NAnt task that finds every AssemblyInfo.cs under the basedir, subfolders included, and hands
 * "revert <path>" to the inherited svn task execution for each file in turn. An error from the
 * search or from any svn run stops the loop and is rethrown as a BuildException.
 */
using System;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Contrib.Tasks.Svn;
using NAnt.Core.Types;
using System.IO;
namespace GeneratorVersionTask
{
    [TaskName("revertVersion")]
    public class RevertVersionTask : AbstractSvnTask
    {
        private string sourcePath;
        [TaskAttribute("basedir", Required = true)]
        public string ResourceDir {
            get { return sourcePath; }
            set { sourcePath = value; }
        }
        protected override void ExecuteTask() {
            base.CommandOptions.Clear();
            try {
                string[] assemblyInfoFiles = Directory.GetFiles(sourcePath, "AssemblyInfo.cs", SearchOption.AllDirectories);
                foreach(string assemblyInfoFile in assemblyInfoFiles) {
                    string argumentText = string.Format("revert \"{0}\"", assemblyInfoFile);
                    // Arguments are cleared on every pass so each run carries the revert of one
                    // file only.
                    base.Arguments.Clear();
                    base.Arguments.Add(new Argument(argumentText));
                    base.ExecuteTask();
                }
            } catch(Exception e) {
                throw new BuildException(e.Message, e);
            }
        }
    }
}
