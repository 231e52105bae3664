/*
 * Holds one MATLAB installation's name, version, root folder and platform, along with an optional
 * custom toolbox folder, and builds a display label from them. Name is the key used in
 * InstallationInfo's dictionaries and registry paths.
 */
using System;
using System.IO;

namespace selremex
{
    public class MatlabInstall
    {
        private string _name;
        private string _version;
        private string _matLabRoot;
        private string _matLabPlatform;
        private bool _matLabShowPlatform;

        /// <summary>
        /// Set by InstallationInfo.SetIndividualCustomPathVersion when the install is linked to a
        /// custom toolbox folder.
        /// </summary>
        private string _associatedCustomInstallDir;

        #region Accessors
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string MatLabRoot
        {
            get { return _matLabRoot; }
            set { _matLabRoot = value; }
        }
        public string MatLabPlatform
        {
            get { return _matLabPlatform; }
            set { _matLabPlatform = value; }
        }
        public bool ShowPlatform
        {
            get { return _matLabShowPlatform; }
            set { _matLabShowPlatform = value; }
        }
        public string AssociatedCustomInstallDir
        {
            get { return _associatedCustomInstallDir; }
            set { _associatedCustomInstallDir = value; }
        }
        #endregion

        /// <summary>
        /// Example: Version "7.5" with MatLabRoot "C:\Apps\MATLAB\Main" gives "MATLAB 7.5 (Main)",
        /// and with ShowPlatform set and MatLabPlatform "x64" it gives "MATLAB 7.5 (Main) x64
        /// Edition".
        /// </summary>
        public string FriendlyName
        {
            get
            {
                string friendlyName;
                if (!String.IsNullOrEmpty(this.MatLabRoot))
                {
                    // DirectoryInfo.Name gives only the last folder of the root path, which tells
                    // apart installs that share a version.
                    DirectoryInfo di = new DirectoryInfo(this.MatLabRoot);
                    friendlyName = "MATLAB " + this.Version + " (" + di.Name + ")";
                }
                else
                {
                    friendlyName = "MATLAB " + this.Version;
                }
                if (this.ShowPlatform)
                {
                    friendlyName += String.Format(" {0} Edition", this.MatLabPlatform);
                }
                return friendlyName;
            }
        }
	}
}
