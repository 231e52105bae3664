/*
 * Declares kernel32 functions that load a native library at run time, look up an exported function
 * in it by name, and unload it.
 */
using System;

namespace Obtanix.DBCFile
{
    static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(String dllToLoad);

        /// <summary>
        /// Returns IntPtr.Zero when the named export is not found.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, String procedureName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
