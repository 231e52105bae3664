using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace selremex
{
    static class Program
    {
        /// <summary>
        /// MATLAB registers each install under this key as a subkey named by its version, with the
        /// install folder in MATLABROOT.
        /// </summary>
        public const string MatlabRegistryRoot = @"SOFTWARE\MathWorks\MATLAB";

        /// <summary>
        /// The main entry point: reads the MATLAB and MiroRix installs and the current choices
        /// from the registry, then runs the version selector window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            InstallationInfo.BRANELORRegistryRoot = @"SOFTWARE\BRANELOR\MiroRix";
            InstallationInfo.BRANELORLegacyRegistryRoot = @"SOFTWARE\BRANELOR\MiroRix\Legacy";
            ReadInstallations();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }

        /// <summary>
        /// Fills InstallationInfo. Each MiroRix version is a subkey of the registry root (other
        /// than Active and Legacy) with INSTALL_DIR and SUPPORTED_MATLAB_VERSIONS; its startup
        /// script is mirorixrc.m in the install folder. Each MATLAB install gets a key under
        /// Active, so the window's choices can be written there, and a mapping entry read from
        /// its MIRORIX_VERSION ("Disabled" when none is set).
        /// </summary>
        public static void ReadInstallations()
        {
            InstallationInfo.MatlabVersions.Clear();
            InstallationInfo.MiroRixVersions.Clear();
            InstallationInfo.MatlabMiroRixMapping.Clear();

            using (RegistryKey matlabRoot = Registry.LocalMachine.OpenSubKey(MatlabRegistryRoot))
            {
                if (matlabRoot != null)
                {
                    foreach (string version in matlabRoot.GetSubKeyNames())
                    {
                        using (RegistryKey matlabKey = matlabRoot.OpenSubKey(version))
                        {
                            string root = matlabKey.GetValue("MATLABROOT") as string;
                            if (String.IsNullOrEmpty(root))
                            {
                                continue;
                            }
                            MatlabInstall matlabInstall = new MatlabInstall();
                            matlabInstall.Name = version;
                            matlabInstall.Version = version;
                            matlabInstall.MatLabRoot = root;
                            matlabInstall.MatLabPlatform = Environment.Is64BitOperatingSystem ? "win64" : "win32";
                            InstallationInfo.MatlabVersions[version] = matlabInstall;
                        }
                    }
                }
            }

            using (RegistryKey mirorixRoot = Registry.LocalMachine.CreateSubKey(InstallationInfo.BRANELORRegistryRoot))
            {
                foreach (string name in mirorixRoot.GetSubKeyNames())
                {
                    if (String.Equals(name, "Active", StringComparison.OrdinalIgnoreCase)
                        || String.Equals(name, "Legacy", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    using (RegistryKey versionKey = mirorixRoot.OpenSubKey(name))
                    {
                        MiroRixInstall mirorixInstall = ReadMiroRixInstall(versionKey, name);
                        if (mirorixInstall != null)
                        {
                            string[] supported = versionKey.GetValue("SUPPORTED_MATLAB_VERSIONS") as string[];
                            if (supported != null)
                            {
                                mirorixInstall.SupportedMatlabVersions.AddRange(supported);
                            }
                            InstallationInfo.MiroRixVersions[name] = mirorixInstall;
                        }
                    }
                }

                using (RegistryKey active = mirorixRoot.CreateSubKey("Active"))
                {
                    foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                    {
                        using (RegistryKey choice = active.CreateSubKey(matlabInstall.Name))
                        {
                            string version = choice.GetValue("MIRORIX_VERSION") as string;
                            InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name] =
                                String.IsNullOrEmpty(version) ? "Disabled" : version;
                            if (version == "Custom")
                            {
                                matlabInstall.AssociatedCustomInstallDir = choice.GetValue("INSTALL_DIR") as string;
                            }
                        }
                    }
                }
            }

            using (RegistryKey legacy = Registry.LocalMachine.OpenSubKey(InstallationInfo.BRANELORLegacyRegistryRoot))
            {
                InstallationInfo.LegacyMiroRixVersion = ReadMiroRixInstall(legacy, "Legacy") ?? new MiroRixInstall();
            }
        }

        private static MiroRixInstall ReadMiroRixInstall(RegistryKey key, string name)
        {
            string installDir = key == null ? null : key.GetValue("INSTALL_DIR") as string;
            if (String.IsNullOrEmpty(installDir))
            {
                return null;
            }
            MiroRixInstall mirorixInstall = new MiroRixInstall();
            mirorixInstall.Name = name;
            mirorixInstall.InstallDir = installDir;
            mirorixInstall.MiroRixRCLocation = Path.Combine(installDir, "mirorixrc.m");
            return mirorixInstall;
        }

        /// <summary>
        /// Copies the exe configuration files that ship beside this program (Name.exe.config) into
        /// the bin folder of the legacy MiroRix install and of every custom toolbox folder in use,
        /// where the matching Name.exe is found, so those older tools run with the settings of this
        /// release. An existing configuration is replaced only when overwrite is set.
        /// </summary>
        public static void DeployLegacyExeConfigs(bool overwrite)
        {
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            string ownConfig = Path.GetFileName(Application.ExecutablePath) + ".config";

            System.Collections.Generic.List<string> folders = new System.Collections.Generic.List<string>();
            if (!String.IsNullOrEmpty(InstallationInfo.LegacyMiroRixVersion.InstallDir))
            {
                folders.Add(InstallationInfo.LegacyMiroRixVersion.InstallDir);
            }
            foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
            {
                if (InstallationInfo.MatlabMiroRixMapping.ContainsKey(matlabInstall.Name)
                    && InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name] == "Custom"
                    && !String.IsNullOrEmpty(matlabInstall.AssociatedCustomInstallDir)
                    && !folders.Contains(matlabInstall.AssociatedCustomInstallDir))
                {
                    folders.Add(matlabInstall.AssociatedCustomInstallDir);
                }
            }

            foreach (string config in Directory.GetFiles(programFolder, "*.exe.config"))
            {
                string name = Path.GetFileName(config);
                if (String.Equals(name, ownConfig, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (string folder in folders)
                {
                    string bin = Path.Combine(folder, "bin");
                    string target = Path.Combine(bin, name);
                    if (File.Exists(Path.Combine(bin, Path.GetFileNameWithoutExtension(name)))
                        && (overwrite || !File.Exists(target)))
                    {
                        try
                        {
                            File.Copy(config, target, true);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Unable to write: " + Environment.NewLine + target + Environment.NewLine + e.Message, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }
    }
}
