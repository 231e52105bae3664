/*
 * Stamps each project's svn revision into its AssemblyInfo.cs. For every *.csproj under basedir,
 * ExecuteTask runs svn info on the project's folder through the inherited svn task. The output is
 * caught in svnOutput through the fixed OutputWriter. GetSvnRevision pulls the revision number
 * from that text, and UpdateVersion rewrites the last part of AssemblyVersion and
 * AssemblyFileVersion in Properties/AssemblyInfo.cs. svnOutput is shared by all runs and is
 * emptied before each one. Any exception ends the loop as a BuildException.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Contrib.Tasks.Svn;
using NAnt.Core.Types;

namespace GeneratorVersionTasks
{
    [TaskName("generatorVersion")]
    public class GeneratorVersionTask : AbstractSvnTask
    {       
        private string sourcePath;
        private StringBuilder svnOutput;
        
        /// <summary>
        /// The revision number ends its line, with or without a carriage return.
        /// </summary>
        private const string svnPattern = @"(.*Revision[\s:]*)(?<Rev>\d+)(\r?)$";
        /// <summary>
        /// Multiline lets $ match at each line end, so the first line ending in "Revision", spaces
        /// or colons, then digits gives the result; "Revision: 1234\r" yields Rev = 1234.
        /// </summary>
        private Regex svnRegex = new Regex(svnPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        
        private TextWriter textWriter;
        private string programArguments;

        public GeneratorVersionTask()
        {
            svnOutput = new StringBuilder();
            textWriter = new StringWriter(svnOutput);
        }

        [TaskAttribute("basedir", Required = true)]
        public string ResourceDir {
            get { return sourcePath; }
            set { sourcePath = value; }
        }

        /// <summary>
        /// Svn output is captured into svnOutput; the setter ignores assignments so NAnt
        /// cannot redirect it elsewhere.
        /// </summary>
        public override TextWriter OutputWriter {
            get { return textWriter; }
            set { /* do not override this behaviour */ }
        }

        public override string CommandName {
            get { return "info"; }
        }

        public override string ProgramArguments {
            get { return programArguments; }
        }

        protected override void ExecuteTask() {
            base.CommandOptions.Clear();
            try {
                string[] projFiles = Directory.GetFiles(sourcePath, "*.csproj", SearchOption.AllDirectories);
                foreach(string projectFile in projFiles) {
                    string dirPath  = Path.GetDirectoryName(projectFile);
                    Console.WriteLine(dirPath);
                    string argumentText = string.Format("info \"{0}\"", dirPath);
                    base.Arguments.Clear();
                    base.Arguments.Add(new Argument(argumentText));

                    // Empties the shared buffer so the revision is read from this run's output
                    // only, not from an earlier project's.
                    svnOutput.Length = 0;
                    base.ExecuteTask();
                    string revString = GetSvnRevision(svnOutput.ToString());
                    // A project whose output has no revision line is skipped and its
                    // AssemblyInfo.cs is left as it was.
                    if(!string.IsNullOrEmpty(revString)) {
                        UpdateVersion(dirPath, revString);
                    }
                }
            } catch(Exception e) {
                throw new BuildException(e.Message, e);
            }
        }

        private void UpdateVersion(string projDir, string newValue) {
            string assemblyPath = projDir + @"/Properties/AssemblyInfo.cs";
            if(!File.Exists(assemblyPath)) {
                return;
            }
            string text = File.ReadAllText(assemblyPath);
            string newText = ChangeVersion(text, "AssemblyVersion", newValue);
            newText = ChangeVersion(newText, "AssemblyFileVersion", newValue);
            File.WriteAllText(assemblyPath, newText);
        }

        private string ChangeVersion(string input, string name, string newValue) {
            string regexVerString = string.Format(@"(.*{0}\(\""(\d+\.)(\d+\.)(\d+\.)(?<Rev>[\d]+)\"")", name);
            Regex regVersion = new Regex(regexVerString,  RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            Match matchVersion = regVersion.Match(input);
            if(matchVersion.Success) {
                Capture revCapture = matchVersion.Groups["Rev"];
                string oldValue = revCapture.Value;
                System.Console.WriteLine(oldValue);
                StringBuilder stringBuilder = new StringBuilder(input);
                // The replacement is bound to the captured span, so the same digits elsewhere in
                // the file stay untouched.
                stringBuilder.Replace(oldValue, newValue, revCapture.Index, revCapture.Length);
                return stringBuilder.ToString(); 
            } else {
                System.Console.WriteLine("Not Match");
                return input;
            }
        }

        private string GetSvnRevision(string svnInfo) {
           Match match = svnRegex.Match(svnInfo);
           if (match.Success) {
               return match.Result("${Rev}");
           } else {
               System.Console.WriteLine("Not Match");
               return null;
           }
        }
    }
}
