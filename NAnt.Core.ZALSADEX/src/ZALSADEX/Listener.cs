/*
 * Collects every message the logger routes through Log into an in-memory buffer, and when the
 * build finishes writes that buffer to each log file named by the project properties
 * ZALSADEX.Patch.LogFile1 to LogFile3. Skip notices and write failures are logged back into the
 * same buffer, so they appear in the files written after them.
 */
using System;
using System.IO;

namespace NAnt.Core.ZALSADEX
{
	[Serializable] 
    public class Listener : DefaultLogger
    {
        System.Text.StringBuilder _buffer = new System.Text.StringBuilder();

        /// <summary>
        /// Initializes a new instance of the <see cref="Listener"/> class.
        /// </summary>
        public Listener()
        {
        }

        public override void BuildStarted(object sender, BuildEventArgs e)
        {
            base.BuildStarted(sender, e);
        }

        public override void BuildFinished(object sender, BuildEventArgs e)
        {
            // Runs first, so anything the base logger sends through Log is already in the buffer
            // before the files are written.
            base.BuildFinished(sender, e);

            Project project = e.Project;
            PropertyDictionary p = project.Properties;

            // Checks exactly three properties, ZALSADEX.Patch.LogFile1 to ZALSADEX.Patch.LogFile3; any
            // that is missing is skipped and the others are still written.
            for (int i = 1; i < 4; ++i)
            {
                if (!p.Contains("ZALSADEX.Patch.LogFile" + i.ToString()))
                {
                    Log(string.Format("Log file property is not set [{0}]. Skip log output.",
                        "ZALSADEX.Patch.LogFile" + i.ToString()));
                    continue;
                }

                string logFile = p["ZALSADEX.Patch.LogFile" + i.ToString()];

                try
                {
                    FileInfo fileInfo = new FileInfo(logFile);
                    // Creates any missing parent folders before the file is opened.
                    Directory.CreateDirectory(fileInfo.DirectoryName);

                    // FileMode.Create truncates an existing file, and FileShare.Read lets other
                    // readers open it during the write.
                    using (TextWriter writer = new StreamWriter(
                        new FileStream(logFile, FileMode.Create, FileAccess.Write, FileShare.Read)))
                    {
                        writer.Write(_buffer.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("Failed to write log file [{0}]", ex.Message));
                }
            }
        }

        protected override void Log(string message)
        {
            // Each message becomes one line.
            _buffer.Append(message).Append(Environment.NewLine);
        }
    }
}
