/*
 * Lists the installed versions recorded in the registry and runs the nested tasks once for each
 * distinct version. The Wow6432Node root is read first, then the native root. For each version it
 * sets two project properties: one holds the version string and one holds that version's
 * INSTALL_DIR value. The _versions map is cleared at the start of each run, so a version listed
 * under both roots runs the body only once.
 */
namespace NAnt.IxdalinGTM.Tasks {
    using System;
    using NAnt.Core;
    using NAnt.Core.Attributes;
    using NAnt.Core.Types;
    using NAnt.Core.Util;
    using Microsoft.Win32;
    using System.Collections.Generic;

    [TaskName("asm-mcs-versions")]
    public class IxdalinGTMVersionTask : TaskContainer {

        public enum VersionStyle {
            Underscores,
            Periods
        }

        private string _productversion=null;
        private VersionStyle _versionstyle=VersionStyle.Underscores;
        private string _installdir=null;

        private Dictionary<string, string> _versions = new Dictionary<string,string>();
        
        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("productversion", Required = true)]
        public string ProductVersion {
            get { return _productversion; }
            set { _productversion = value; }
        }

        [TaskAttribute("style")]
        public VersionStyle VersionType {
            get { return _versionstyle; }
            set { _versionstyle = value; }
        }

        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("installdir", Required = true)]
        public string InstallDir {
            get { return _installdir; }
            set { _installdir = value; }
        }

        protected override void ExecuteTask() {
            RegistryKey topRKey = Registry.LocalMachine;
            _versions.Clear();

            RegistryKey rkGTM = topRKey.OpenSubKey("Software\\Wow6432Node\\Ixdalin\\asm-mcs");
            if (rkGTM != null) {
                using (rkGTM) {
                    ExecuteVersions(rkGTM);
                }
            }

            rkGTM = topRKey.OpenSubKey("Software\\Ixdalin\\asm-mcs");
            if (rkGTM != null) {
                using (rkGTM) {
                    ExecuteVersions(rkGTM);
                }
            }
        }

        private void ExecuteVersions(RegistryKey rkGTM) {
            string[] subkeyNames = rkGTM.GetSubKeyNames();
            for (int i = 0; i < subkeyNames.Length; i++) {
                string version = subkeyNames[i];
                RegistryKey rkVersion = rkGTM.OpenSubKey(version);
                bool dotaskbody = false;
                try {
                    // The key used for duplicate checks is the converted name, so with Underscores
                    // the subkey "1.2" becomes "1_2".
                    if (VersionType == VersionStyle.Underscores)
                        version = version.Replace(".", "_");

                    // A missing INSTALL_DIR value throws here, and the empty catch then skips this
                    // version silently.
                    string installfolder = rkVersion.GetValue("INSTALL_DIR").ToString();
                    if (!_versions.ContainsKey(version)) {
                        // The attribute values are property names, not values; e.g.
                        // installdir="gtm.dir" stores the folder in ${gtm.dir}.
                        Properties[InstallDir] = installfolder;
                        Properties[ProductVersion] = version;
                        _versions.Add(version, installfolder);
                        dotaskbody = true;
                    }
                }
                catch {
                }

                rkVersion.Close();

                // The body runs outside the try, so failures in nested tasks still propagate and
                // stop the loop.
                if (dotaskbody)
                    base.ExecuteTask();
            }
        }
    }
}
