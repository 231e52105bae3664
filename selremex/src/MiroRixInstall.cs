using System.Collections.Generic;

namespace selremex
{
    /// <summary>
    /// One installed toolbox version; MiroRixRCLocation is the startup script copied into a MATLAB
    /// install when it is associated.
    /// </summary>
    public class MiroRixInstall
    {
        private string _name;
        private string _installDir;
        private string _miroRixRcLocation;
        public List<string> SupportedMatlabVersions = new List<string>();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string InstallDir
        {
            get { return _installDir; }
            set { _installDir = value; }
        }
        public string MiroRixRCLocation
        {
            get { return _miroRixRcLocation; }
            set { _miroRixRcLocation = value; }
        }
    }
}
