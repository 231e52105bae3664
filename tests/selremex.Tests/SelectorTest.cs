using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace selremex.Tests
{
    /// <summary>
    /// Drives the selector as Program joins it: the installs are read from a seeded registry (Mono's
    /// file registry in a temporary folder) and a MATLAB folder tree, then InstallationInfo and the
    /// Main window's handlers write the choices. The window needs an X display (Xvfb).
    /// </summary>
    [TestFixture, NonParallelizable, Timeout(60000)]
    public class SelectorTest
    {
        /// <summary>
        /// The seeded installs live under this root. InstallationInfo is pointed at it in
        /// SeedInstalls.
        /// </summary>
        private const string Root = @"SOFTWARE\BRANELOR\MiroRix";
        private string folder;

        [OneTimeSetUp]
        public void UseTemporaryRegistry()
        {
            // Set once, before any test touches Registry. The fresh folder keeps runs apart.
            // Shared static state and this process-wide variable are why the fixture is
            // NonParallelizable.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "selremex-registry-" + Guid.NewGuid().ToString("N")));
        }

        [SetUp]
        public void SeedInstalls()
        {
            folder = Path.Combine(Path.GetTempPath(), "selremex-" + Guid.NewGuid().ToString("N"));
            // The registry folder is shared by every test in the fixture, so the previous test's
            // keys are wiped. false means no throw when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            // "9.10" sorts before "9.6" as a string. The expected order 9.6, 9.10 proves that
            // versions are compared numerically.
            foreach (string version in new[] { "9.6", "9.10" })
            {
                string local = Path.Combine(folder, "matlab" + version, "toolbox", "local");
                Directory.CreateDirectory(local);
                File.WriteAllText(Path.Combine(local, "matlabrc.m"), "disp('startup');\n");
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MathWorks\MATLAB\" + version))
                {
                    key.SetValue("MATLABROOT", Path.Combine(folder, "matlab" + version));
                }
            }
            // v1 supports both installs and v2 only 9.10, so v2 cannot be used for all of them.
            SeedMiroRix("v1", "9.6", "9.10");
            SeedMiroRix("v2", "9.10");
            // Only 9.10 gets an Active key. 9.6 must read as Disabled, and reading creates its
            // key.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + @"\Active\9.10"))
            {
                key.SetValue("MIRORIX_VERSION", "v2");
            }

            // Must be set before ReadInstallations, which rebuilds the static install lists from
            // these roots for each test.
            InstallationInfo.BRANELORRegistryRoot = Root;
            InstallationInfo.BRANELORLegacyRegistryRoot = Root + @"\Legacy";
            Program.ReadInstallations();
        }

        private void SeedMiroRix(string name, params string[] matlabVersions)
        {
            string install = Path.Combine(folder, name);
            Directory.CreateDirectory(install);
            File.WriteAllText(Path.Combine(install, "mirorixrc.m"), "% " + name + "\n");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + @"\" + name))
            {
                key.SetValue("INSTALL_DIR", install);
                // A string[] is stored as a multi-string value.
                key.SetValue("SUPPORTED_MATLAB_VERSIONS", matlabVersions);
            }
        }

        private static string Active(string matlab, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Root + @"\Active\" + matlab))
            {
                // Returns null when the value is missing. A missing key throws here.
                return key.GetValue(value) as string;
            }
        }

        private string Local(string matlab, string file)
        {
            return Path.Combine(folder, "matlab" + matlab, "toolbox", "local", file);
        }

        [Test]
        public void ReadsInstallsInVersionOrderAndTheCurrentChoices()
        {
            CollectionAssert.AreEqual(new[] { "9.6", "9.10" }, InstallationInfo.MatlabVersions.Keys);
            CollectionAssert.AreEquivalent(new[] { "v1", "v2" }, InstallationInfo.MiroRixVersions.Keys);
            Assert.AreEqual("Disabled", InstallationInfo.MatlabMiroRixMapping["9.6"]);
            Assert.AreEqual("v2", InstallationInfo.MatlabMiroRixMapping["9.10"]);
            CollectionAssert.AreEqual(new[] { "9.10" }, InstallationInfo.MiroRixVersions["v2"].SupportedMatlabVersions);
            Assert.IsNotNull(Registry.LocalMachine.OpenSubKey(Root + @"\Active\9.6"), "each install gets its Active key");
        }

        [Test]
        public void PickingAVersionThenDisabledAssociatesAndClears()
        {
            MatlabInstall matlab = InstallationInfo.MatlabVersions["9.6"];
            InstallationInfo.SetIndividualActiveVersion(matlab, "v1");
            InstallationInfo.SetMiroRixAssociation(InstallationInfo.MiroRixVersions["v1"], matlab);

            Assert.AreEqual("v1", Active("9.6", "MIRORIX_VERSION"));
            Assert.AreEqual("% v1\n", File.ReadAllText(Local("9.6", "mirorixrc.m")));
            StringAssert.Contains("mirorixrc;", File.ReadAllText(Local("9.6", "matlabrc.m")));

            InstallationInfo.SetIndividualActiveVersion(matlab, "Disabled");
            InstallationInfo.ClearMiroRixAssociation(matlab.MatLabRoot);

            Assert.AreEqual("Disabled", Active("9.6", "MIRORIX_VERSION"));
            Assert.IsFalse(File.Exists(Local("9.6", "mirorixrc.m")));
            Assert.AreEqual("disp('startup');\n", File.ReadAllText(Local("9.6", "matlabrc.m")));
        }

        [Test]
        public void CustomFolderWritesInstallDirAndTheEmbeddedScript()
        {
            MatlabInstall matlab = InstallationInfo.MatlabVersions["9.10"];
            InstallationInfo.SetIndividualCustomPathVersion(matlab, "/opt/mirorix");
            InstallationInfo.AddLegacyMiroRixAssociation(matlab.MatLabRoot);

            Assert.AreEqual("Custom", Active("9.10", "MIRORIX_VERSION"));
            Assert.AreEqual("/opt/mirorix", Active("9.10", "INSTALL_DIR"));
            Assert.AreEqual("Custom", InstallationInfo.MatlabMiroRixMapping["9.10"]);
            StringAssert.StartsWith("function mirorixrc", File.ReadAllText(Local("9.10", "mirorixrc.m")));
            StringAssert.Contains("mirorixrc;", File.ReadAllText(Local("9.10", "matlabrc.m")));
        }

        [Test]
        public void MatlabrcBlockIsAddedOnceAndRemovedWithStrayCalls()
        {
            MatlabInstall matlab = InstallationInfo.MatlabVersions["9.6"];
            // A call already present counts as injected, so no marked block may be added.
            File.AppendAllText(Local("9.6", "matlabrc.m"), "mirorixrc; % stray\n");
            InstallationInfo.AddLegacyMiroRixAssociation(matlab.MatLabRoot);
            StringAssert.DoesNotContain("Added by selremex", File.ReadAllText(Local("9.6", "matlabrc.m")),
                "an existing call counts as injected");

            File.WriteAllText(Local("9.6", "matlabrc.m"), "disp('startup');\n");
            InstallationInfo.AddLegacyMiroRixAssociation(matlab.MatLabRoot);
            InstallationInfo.AddLegacyMiroRixAssociation(matlab.MatLabRoot);
            string added = File.ReadAllText(Local("9.6", "matlabrc.m"));
            // Split yields one part more than there are markers, so exactly one block was added
            // over two calls.
            Assert.AreEqual(1, added.Split(new[] { "%% Added by selremex" }, StringSplitOptions.None).Length - 1);

            File.AppendAllText(Local("9.6", "matlabrc.m"), "mirorixrc; % stray\ndisp('after');\n");
            InstallationInfo.ClearMiroRixAssociation(matlab.MatLabRoot);
            // Clearing removes the marked block and every stray call, and keeps the other lines in
            // order.
            Assert.AreEqual("disp('startup');\ndisp('after');\n", File.ReadAllText(Local("9.6", "matlabrc.m")));
        }

        [Test]
        public void AddingTheBlockOverAStaleLongerTempFileKeepsNoLeftovers()
        {
            // A stale temp file longer than the result. Its tail must not survive into matlabrc.m.
            File.WriteAllText(Local("9.6", "matlabrc_t.m"), new string('x', 2000) + "\n");
            InstallationInfo.AddLegacyMiroRixAssociation(InstallationInfo.MatlabVersions["9.6"].MatLabRoot);
            string text = File.ReadAllText(Local("9.6", "matlabrc.m"));
            StringAssert.EndsWith("%% End Added by selremex\n", text);
            StringAssert.DoesNotContain("xxx", text);
        }

        [Test]
        public void RemovingTheBlockOverAStaleLongerTempFileKeepsNoLeftovers()
        {
            MatlabInstall matlab = InstallationInfo.MatlabVersions["9.6"];
            InstallationInfo.AddLegacyMiroRixAssociation(matlab.MatLabRoot);
            File.WriteAllText(Local("9.6", "matlabrc_t.m"), File.ReadAllText(Local("9.6", "matlabrc.m")) + new string('x', 2000) + "\n");
            InstallationInfo.ClearMiroRixAssociation(matlab.MatLabRoot);
            Assert.AreEqual("disp('startup');\n", File.ReadAllText(Local("9.6", "matlabrc.m")));
        }

        private static T Control<T>(Main window, string name)
        {
            // Reads a private field by name. Renaming the field in Main breaks these tests at run
            // time.
            return (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        [Test]
        public void SameToolboxForAllAppliesTheVersionToEveryInstall()
        {
            using (Main window = new Main())
            {
                // Must be checked before v1 is picked, so the choice is applied to every install.
                Control<CheckBox>(window, "ckbUseSameMH").Checked = true;
                RadioButton v1 = Control<System.Collections.Generic.Dictionary<string, RadioButton>>(window, "mirorixVersionButtons")["v1"];
                Assert.IsFalse(Control<System.Collections.Generic.Dictionary<string, RadioButton>>(window, "mirorixVersionButtons")["v2"].Enabled,
                    "v2 does not support every install");
                v1.Checked = true;
            }

            using (RegistryKey active = Registry.LocalMachine.OpenSubKey(Root + @"\Active"))
            {
                // The shared flag is stored as the integer 1.
                Assert.AreEqual(1, active.GetValue("MIRORIX_SHARED_USE"));
            }
            foreach (string matlab in new[] { "9.6", "9.10" })
            {
                Assert.AreEqual("v1", Active(matlab, "MIRORIX_VERSION"));
                Assert.AreEqual("% v1\n", File.ReadAllText(Local(matlab, "mirorixrc.m")));
            }
        }

        [Test]
        public void CustomWithoutFolderKeepsOkDisabled()
        {
            using (Main window = new Main())
            {
                Control<RadioButton>(window, "btnCustomVersion").Checked = true;
                Assert.AreEqual("Custom", InstallationInfo.MatlabMiroRixMapping["9.6"]);
                // Custom without a folder leaves OK disabled. Switching back to Disabled enables
                // it again.
                Assert.IsFalse(Control<Button>(window, "btnOK").Enabled);

                Control<RadioButton>(window, "btnDisabledVersion").Checked = true;
                Assert.IsTrue(Control<Button>(window, "btnOK").Enabled);
            }
        }

        [Test]
        public void AnInstallWithNoMappingEntryCountsAsDisabledForOk()
        {
            // An install with no mapping entry must count as Disabled rather than throw.
            InstallationInfo.MatlabMiroRixMapping.Remove("9.10");
            using (Main window = new Main())
            {
                Assert.IsTrue(Control<Button>(window, "btnOK").Enabled);
            }
        }

        [Test]
        public void SwitchingFromDisabledToAnInstallWithNoMappingEntryShowsDisabled()
        {
            InstallationInfo.MatlabMiroRixMapping.Remove("9.10");
            using (Main window = new Main())
            {
                // Index 1 is 9.10, given the version order.
                Control<ComboBox>(window, "cmbMATLABVersion").SelectedIndex = 1;
                Assert.IsTrue(Control<RadioButton>(window, "btnDisabledVersion").Checked);
                Assert.IsFalse(Control<System.Collections.Generic.Dictionary<string, RadioButton>>(window, "mirorixVersionButtons")["v2"].Checked);
            }
        }
    }
}
