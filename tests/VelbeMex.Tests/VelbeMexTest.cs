using System.IO;
using DeveloperTools.Tests;
using NUnit.Framework;

namespace VelbeMex.Tests
{
    /// <summary>
    /// Runs VelbeMex.exe against a temporary folder, with Mono's file registry pointed there
    /// through MONO_REGISTRY_PATH.
    /// </summary>
    [TestFixture]
    public class VelbeMexTest
    {
        private static readonly string Exe = ProgramRunner.Exe("VelbeMex.exe");

        /// <summary>
        /// Seeds Mono's file registry with HKLM\SOFTWARE\Microsoft\.NETFramework\InstallRoot.
        /// </summary>
        private static string SeedRegistry(string folder, string installRoot)
        {
            // The returned folder is what MONO_REGISTRY_PATH must name. The key is a folder below
            // LocalMachine, and its values sit in values.xml.
            string registry = Path.Combine(folder, "registry");
            string key = Path.Combine(registry, "LocalMachine", "software", "microsoft", ".netframework");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"InstallRoot\" type=\"string\">" + installRoot + "</value></values>");
            return registry;
        }

        /// <summary>
        /// Writes folder/Framework/&lt;version&gt;/Config/machine.config. Both tests seed
        /// InstallRoot with folder/Framework, so every version folder made here lies under it.
        /// </summary>
        private static string MachineConfig(string folder, string version, string runtime)
        {
            string config = Path.Combine(folder, "Framework", version, "Config");
            Directory.CreateDirectory(config);
            string path = Path.Combine(config, "machine.config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>" + runtime + "</configuration>");
            return path;
        }

        [Test]
        public void MergesBuiltInRedirectsOnceIntoEveryMachineConfig()
        {
            string folder = ProgramRunner.NewFolder();
            string fresh = MachineConfig(folder, "v2.0.50727", "<runtime />");
            // Already holds a redirect for the same assembly with an older newVersion. After the
            // run it must be replaced by the built-in one, not kept beside it.
            string stale = MachineConfig(folder, "v4.0.30319",
                "<runtime><assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\"><dependentAssembly>" +
                "<assemblyIdentity name=\"TokenSecurity\" publicKeyToken=\"379aef498c6c7350\" culture=\"neutral\" />" +
                "<bindingRedirect oldVersion=\"1.0.0.0-10.0.0.1\" newVersion=\"10.0.0.2\" />" +
                "</dependentAssembly></assemblyBinding></runtime>");
            string registry = SeedRegistry(folder, Path.Combine(folder, "Framework"));

            ProgramResult first = ProgramRunner.Run(Exe, "", folder, "MONO_REGISTRY_PATH=" + registry);
            Assert.AreEqual(0, first.ExitCode, first.Output + first.Error);
            foreach (string config in new[] { fresh, stale })
            {
                string text = File.ReadAllText(config);
                StringAssert.Contains("LorlaVex.Licensing.Client.Verification", text);
                StringAssert.Contains("newVersion=\"10.0.0.37\"", text);
                StringAssert.DoesNotContain("newVersion=\"10.0.0.2\"", text);
            }

            // A second run must find nothing to change: no save message and byte-identical
            // content, so merging is idempotent.
            string merged = File.ReadAllText(stale);
            ProgramResult second = ProgramRunner.Run(Exe, "", folder, "MONO_REGISTRY_PATH=" + registry);
            Assert.AreEqual(0, second.ExitCode);
            StringAssert.DoesNotContain("Saving", second.Output);
            Assert.AreEqual(merged, File.ReadAllText(stale));
        }

        [Test]
        public void MissingInstallRootReportsAndExitsWithOne()
        {
            string folder = ProgramRunner.NewFolder();
            // This folder is never created, so the InstallRoot key cannot be read.
            ProgramResult result = ProgramRunner.Run(Exe, "", folder,
                "MONO_REGISTRY_PATH=" + Path.Combine(folder, "empty-registry"));
            Assert.AreEqual(1, result.ExitCode);
            StringAssert.Contains("Could not read registry key", result.Output);
        }
    }
}
