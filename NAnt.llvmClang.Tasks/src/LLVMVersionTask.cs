/*
 * Lists the LLVM installs recorded in the Windows registry under LocalMachine for the given target
 * family, reading the Wow6432Node view first and then the native view. Each version subkey that
 * has an INSTALL_DIR value sets two NAnt properties, whose names come from the task attributes.
 * The nested tasks then run once for that version. The _versions map is cleared on each run and
 * stops a version found in both views from running twice, so the first view read wins.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Util;

namespace NAnt.llvmClang.Tasks {
	/// <summary>
	/// Determines available LLVM versions on the current Windows system.
	/// </summary>
	[TaskName("llvm-versions")]
	public class LLVMVersionTask : TaskContainer {
		#region Public Enumerations

		/// <summary>
		/// Underscores turns every "." in a subkey name into "_", so "3.9" becomes "3_9". Periods
		/// keeps the name as it is.
		/// </summary>
		public enum VersionStyle
		{
			Underscores,
			Periods
		}

		#endregion Public Enumerations

		#region Private Instance Fields

		/// <summary>
		/// Holds the name of the NAnt property that receives the version, not the version itself.
		/// The same holds for _installdir.
		/// </summary>
		private string _productversion;
		private string _installdir;
		private string _targetfamily;

		#endregion Private Instance Fields

		#region Public Instance Properties

		/// <summary>
		/// Version of the LLVM.
		/// </summary>
		[TaskAttribute("productversion", Required=true)]
		[StringValidator(AllowEmpty=false)]
		public string ProductVersion {
			get { return _productversion; }
			set { _productversion = value; }
		}
		/// <summary>
		/// Style of version. Underscores or Periods. (Default=Underscores).
		/// </summary>
		[TaskAttribute("style")]
		public VersionStyle VersionType {
			get { return _versionstyle; }
			set { _versionstyle = value; }
		}

		[TaskAttribute("installdir", Required=true)]
		[StringValidator(AllowEmpty=false)]
		public string InstallDir {
			get { return _installdir; }
			set { _installdir = value; }
		}

		/// <summary>
		/// ARM or AArch64.
		/// </summary>
		[TaskAttribute("target", Required=true)]
		[StringValidator(AllowEmpty=false)]
		public string TargetFamily {
			get { return _targetfamily; }
			set { _targetfamily = value; }
		}

		#endregion Public Instance Properties

		#region Override implementation of Task

		protected override void ExecuteTask() {
			RegistryKey rkLM = Registry.LocalMachine;
			_versions.Clear ();
			RegistryKey rkLLVM = rkLM.OpenSubKey (@"Software\Wow6432Node\LLVM\"+TargetFamily);
			if (rkLLVM != null) {
				try {
					ExecuteVersions (rkLLVM);
				} finally {
					rkLLVM.Close ();
				}
			}

			rkLLVM = rkLM.OpenSubKey (@"Software\LLVM\"+TargetFamily);
			if (rkLLVM != null) {
				try {
					ExecuteVersions (rkLLVM);
				} finally {
					rkLLVM.Close ();
				}
			}
		}

		#endregion Override implementation of Task

		#region Private Instance Methods

		private void ExecuteVersions(RegistryKey rkLLVM) {
			string [] subkeyNames = rkLLVM.GetSubKeyNames ();
			for (int i = 0; i < subkeyNames.Length; ++i) {
				string version;
				RegistryKey rkVersion; 

				version = subkeyNames[i]; 
				rkVersion = rkLLVM.OpenSubKey (version);
				// Stays false on a duplicate version or a failure. If INSTALL_DIR is missing,
				// ToString on the null value throws, and the empty catch skips that version.
				bool ok = false;
				try {
					if (VersionType == VersionStyle.Underscores)
						version = version.Replace(".", "_");
					string dir = rkVersion.GetValue ("INSTALL_DIR").ToString();
					// The check uses the converted name, so subkeys "3.9" and "3_9" count as one
					// version under Underscores.
					if (!_versions.ContainsKey (version)) {
						Properties[InstallDir] = dir;
						Properties[ProductVersion] = version;
						_versions.Add (version, dir);
						ok = true;
					}
				}
				catch
				{
				}

				// close the version key
				rkVersion.Close();
				// found property?
				if (ok) {
					// Runs the child tasks with the properties just set for this version.
					base.ExecuteTask();
				}
			}
		}

		#endregion Private Instance Methods

		#region Private Instance Fields

		private VersionStyle _versionstyle = VersionStyle.Underscores;
		private Dictionary<string, string> _versions = new Dictionary<string, string>();

		#endregion Private Instance Fields
	}
}
