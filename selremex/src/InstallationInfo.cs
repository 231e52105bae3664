/*
 * Keeps shared static state about MATLAB installs and toolbox versions, and links a toolbox
 * version to a MATLAB install by putting a mirorixrc.m script in its toolbox\local folder and
 * appending a call block to matlabrc.m, or by undoing both. SetMiroRixAssociation and
 * AddLegacyMiroRixAssociation write the script first and then call AddMirorixRcLine, while
 * ClearMiroRixAssociation deletes the script and calls RemoveMirorixRcLine. Both rewrite helpers
 * stream matlabrc.m into a sibling "_t" temp file, then delete the original and copy the temp file
 * back. SetIndividualActiveVersion and SetIndividualCustomPathVersion record the choice both in
 * the in-memory mapping and under HKLM at BRANELORRegistryRoot\Active\<install name>, so
 * BRANELORRegistryRoot must be set before they run. Caught errors are shown in message boxes and
 * are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace selremex
{
    static class InstallationInfo
    {
        /// <summary>
        /// Keyed by MATLAB install name (SetIndividualCustomPathVersion indexes it with
        /// matlabInstall.Name) and kept in numeric version order by MATLABVersionComparer, so
        /// "7.10" sorts after "7.9".
        /// </summary>
        public static SortedDictionary<string, MatlabInstall> MatlabVersions = new SortedDictionary<string, MatlabInstall>(new MATLABVersionComparer());
        public static Dictionary<string, MiroRixInstall> MiroRixVersions = new Dictionary<string, MiroRixInstall>();
        public static MiroRixInstall LegacyMiroRixVersion = new MiroRixInstall();
        /// <summary>
        /// Maps a MATLAB install name to the chosen toolbox version name, or to "Custom" for a
        /// custom folder; the setters below only update names already present and never add new
        /// ones.
        /// </summary>
        public static Dictionary<string, string> MatlabMiroRixMapping = new Dictionary<string, string>();

        /// <summary>
        /// Registry path relative to HKEY_LOCAL_MACHINE; the setters append "Active" and then the
        /// install name to it.
        /// </summary>
        private static string _branelorRegistryRoot;
        private static string _branelorLegacyRegistryRoot;

        public static string BRANELORRegistryRoot
        {
            get { return _branelorRegistryRoot; }
            set { _branelorRegistryRoot = value; }
        }
        public static string BRANELORLegacyRegistryRoot
        {
            get { return _branelorLegacyRegistryRoot; }
            set { _branelorLegacyRegistryRoot = value; }
        }

        /// <summary>
        /// Undoes an association in two independent steps: the script is deleted and the matlabrc.m
        /// block is stripped, and a failed delete still lets the strip step run.
        /// </summary>
        public static void ClearMiroRixAssociation(string matlabRootPath)
        {
            string mirorixrc = matlabRootPath + "\\toolbox\\local\\mirorixrc.m";
            string matlabrc = matlabRootPath + "\\toolbox\\local\\matlabrc.m";

            if (File.Exists(mirorixrc))
            {
                try
                {
                    File.Delete(mirorixrc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to remove: " + Environment.NewLine + mirorixrc + Environment.NewLine + ex.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            if (File.Exists(matlabrc))
            {
                try
                {
                    RemoveMirorixRcLine(matlabrc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to modify: " + Environment.NewLine + mirorixrc + Environment.NewLine + ex.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// A name missing from the mapping leaves the mapping unchanged, but the registry value is
        /// still written.
        /// </summary>
        public static void SetIndividualActiveVersion(MatlabInstall matlabInstall, string mirorixVersion)
        {
            if (MatlabMiroRixMapping.ContainsKey(matlabInstall.Name))
            {
                MatlabMiroRixMapping[matlabInstall.Name] = mirorixVersion;
            }
            string ActiveRegistryRoot = Path.Combine(BRANELORRegistryRoot, "Active");
            // OpenSubKey returns null when the Active\<name> key does not exist, and in that case
            // nothing is written because the key is never created here.
            using (RegistryKey activeKey = Registry.LocalMachine.OpenSubKey(ActiveRegistryRoot+Path.DirectorySeparatorChar+matlabInstall.Name, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (activeKey != null)
                {
                    activeKey.SetValue("MIRORIX_VERSION", mirorixVersion);
                }
            }
        }
        /// <summary>
        /// Records a custom toolbox folder both on the MatlabInstall entry and in the registry as
        /// INSTALL_DIR beside MIRORIX_VERSION "Custom".
        /// </summary>
        public static void SetIndividualCustomPathVersion(MatlabInstall matlabInstall, string path)
        {
            // Assumes any name in the mapping is also a key of MatlabVersions; otherwise the
            // indexer on the next-but-one line throws KeyNotFoundException.
            if (MatlabMiroRixMapping.ContainsKey(matlabInstall.Name))
            {
                MatlabMiroRixMapping[matlabInstall.Name] = "Custom";
                MatlabVersions[matlabInstall.Name].AssociatedCustomInstallDir = path;
            }
            string ActiveRegistryRoot = Path.Combine(BRANELORRegistryRoot, "Active");
            using (RegistryKey activeKey = Registry.LocalMachine.OpenSubKey(ActiveRegistryRoot+Path.DirectorySeparatorChar+matlabInstall.Name, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (activeKey != null)
                {
                    activeKey.SetValue("MIRORIX_VERSION", "Custom");
                    activeKey.SetValue("INSTALL_DIR", path);
                }
            }
        }

        /// <summary>
        /// Appends a guarded call to mirorixrc at the end of matlabrc.m unless a line already
        /// starts with "mirorixrc", so repeated runs do not add it twice.
        /// </summary>
        private static void AddMirorixRcLine(string matlabRcPath)
        {
            try
            {
                FileInfo fi = new FileInfo(matlabRcPath);
                // Builds the temp name in the same folder, for example
                // C:\M\toolbox\local\matlabrc.m becomes matlabrc_t.m; File.Create overwrites any
                // leftover temp file.
                string tempFileName = fi.DirectoryName + "\\" + fi.Name.Replace(fi.Extension,"") + "_t" + fi.Extension;

                using (FileStream fsr = File.OpenRead(matlabRcPath))
                {
                    using (FileStream fsw = File.Create(tempFileName))
                    {
                        using (StreamReader sr = new StreamReader(fsr))
                        {
                            using (StreamWriter sw = new StreamWriter(fsw))
                            {
                                String line = null;
                                bool injected = false;
                                // Each original line is copied through unchanged while it is
                                // checked for an existing call.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    string line_t = line.Trim();
                                    // Lines are trimmed first, so an indented "mirorixrc;" also
                                    // counts as already injected.
                                    if (line_t.StartsWith("mirorixrc"))
                                    {
                                        injected = true;
                                    }
                                    sw.WriteLine(line);
                                }
                                // The block is appended only after every original line has been
                                // copied, so it always lands at the end of the file.
                                if (!injected)
                                {
                                    // The begin and end marker lines are what RemoveMirorixRcLine
                                    // uses to find and drop this block.
                                    sw.WriteLine("%% Added by selremex " + DateTime.Now);

                                    // When MATLAB cannot find mirorixrc on its path, the toolbox
                                    // cache is rehashed so a script freshly copied into
                                    // toolbox\local is found before it is called.
                                    sw.WriteLine("if not(exist('mirorixrc', 'file'))");
                                    sw.WriteLine("    rehash toolboxcache;");
                                    sw.WriteLine("end");

                                    sw.WriteLine("mirorixrc;");

                                    sw.WriteLine("%% End Added by selremex");
                                }
                            }
                        }
                    }
                }
                // The swap runs only after the using blocks have closed both streams, because an
                // open handle would block the delete.
                File.Delete(matlabRcPath);
                File.Copy(tempFileName, matlabRcPath);
                File.Delete(tempFileName);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error accessing file: " + Environment.NewLine + matlabRcPath + Environment.NewLine + e.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Drops every line from "%% Added by selremex" through "%% End Added by selremex", plus
        /// any stray line starting with "mirorixrc" outside such a block.
        /// </summary>
        private static void RemoveMirorixRcLine(string matlabRcPath)
        {
            try
            {
                FileInfo fi = new FileInfo(matlabRcPath);
                string tempFileName = fi.DirectoryName + "\\" + fi.Name.Replace(fi.Extension, "") + "_t" + fi.Extension;

                using (FileStream fsr = File.OpenRead(matlabRcPath))
                {
                    using (FileStream fsw = File.Create(tempFileName))
                    {
                        using (StreamReader sr = new StreamReader(fsr))
                        {
                            using (StreamWriter sw = new StreamWriter(fsw))
                            {
                                String line = null;
                                bool skipable = false;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    string line_t = line.Trim();
                                    // The start marker is checked before the write test, so the
                                    // marker line itself is dropped.
                                    if (line_t.StartsWith("%% Added by selremex"))
                                    {
                                        skipable = true;
                                    }
                                    // A line starting with "mirorixrc" is dropped whether or not
                                    // it sits inside a marked block.
                                    if ((line_t.StartsWith("mirorixrc") == false) && (skipable == false))
                                    {
                                        sw.WriteLine(line);
                                    }
                                    // The end marker is checked after the write test, so it is
                                    // dropped too and copying resumes with the next line. For
                                    // example, "a", "%% Added by selremex ...", "if ...",
                                    // "mirorixrc;", "%% End Added by selremex", "b" becomes "a",
                                    // "b". A start marker with no end marker drops the rest of the
                                    // file.
                                    if (skipable && line_t.StartsWith("%% End Added by selremex"))
                                    {
                                        skipable = false;
                                    }
                                }
                            }
                        }
                    }
                }
                File.Delete(matlabRcPath);
                File.Copy(tempFileName, matlabRcPath);
                File.Delete(tempFileName);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error accessing file: " + Environment.NewLine + matlabRcPath + Environment.NewLine + e.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Uses the script embedded in this assembly instead of one taken from an installed toolbox
        /// version, and returns early when matlabrc.m is missing.
        /// </summary>
        public static void AddLegacyMiroRixAssociation(string matlabRootPath)
        {
            try
            {
                string mirorixrc = matlabRootPath + "\\toolbox\\local\\mirorixrc.m";
                string matlabrc = matlabRootPath + "\\toolbox\\local\\matlabrc.m";

                if (!File.Exists(matlabrc))
                {
                    MessageBox.Show("File not found: " + Environment.NewLine + matlabrc + Environment.NewLine + "Please repair your MATLAB installation.", "Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                using (Stream instream = Assembly.GetExecutingAssembly().GetManifestResourceStream("selremex.Resources.mirorixrc.m"))
                {
                    using (Stream outstream = new FileStream(mirorixrc, FileMode.Create))
                    {
                        if ((instream != null) && (outstream != null))
                        {
                            // ReadWriteStream closes both streams itself; the using blocks then
                            // dispose streams that are already closed, which has no further
                            // effect.
                            ReadWriteStream(instream, outstream);
                        }
                    }
                }

                // Runs only after the script file has been written, so the injected call has a
                // target.
                AddMirorixRcLine(matlabrc);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error accessing files at: " + Environment.NewLine + matlabRootPath + Environment.NewLine + e.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Replaces the install's script with the chosen version's copy; stops before touching
        /// matlabrc.m if the old script cannot be removed or the source script is missing or
        /// cannot be copied.
        /// </summary>
        public static void SetMiroRixAssociation(MiroRixInstall miroRixInstall, MatlabInstall matlabInstall)
        {
            string mirorixrc = matlabInstall.MatLabRoot + "\\toolbox\\local\\mirorixrc.m";
            string matlabrc = matlabInstall.MatLabRoot + "\\toolbox\\local\\matlabrc.m";

            if (!File.Exists(matlabrc))
            {
                MessageBox.Show("File not found: " + Environment.NewLine + matlabrc + Environment.NewLine + "Please repair your MATLAB installation.", "Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The old script must be gone first because the File.Copy below does not overwrite,
            // and it would throw if the target still existed.
            if (File.Exists(mirorixrc))
            {
                try
                {
                    File.Delete(mirorixrc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to remove: " + Environment.NewLine + mirorixrc + Environment.NewLine + ex.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            if (!File.Exists(miroRixInstall.MiroRixRCLocation))
            {
                MessageBox.Show("Unable to find: " + Environment.NewLine + miroRixInstall.MiroRixRCLocation, "Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Only UnauthorizedAccessException is caught here; any other copy failure
                // propagates to the caller, and matlabrc.m is left untouched.
                File.Copy(miroRixInstall.MiroRixRCLocation, mirorixrc);
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Unable to access file: " + Environment.NewLine + mirorixrc, "Unauthorized Access Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Reached only when the script copy succeeded.
            AddMirorixRcLine(matlabrc);
        }

        /// <summary>
        /// Single point of access for Stream Read Write operations.
        /// It also closes the streams associated with the process when complete.
        /// </summary>
        public static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            // Copies in 256-byte chunks until Read returns 0, then flushes and closes both
            // streams, so callers must not use either stream afterwards.
            int Length = 256;
            int BytesRead = 0;
            Byte[] buffer = new Byte[Length];

            BytesRead = readStream.Read(buffer, 0, Length);

            while (BytesRead > 0)
            {
                writeStream.Write(buffer, 0, BytesRead);
                BytesRead = readStream.Read(buffer, 0, Length);
            }

            readStream.Flush();
            writeStream.Flush();
            readStream.Close();
            writeStream.Close();
        }
	}
}
