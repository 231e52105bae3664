/*
 * Reports the hardware versions that module descriptors list as allowed, as one struct text for a
 * COM client. Module is set first and Run is called after it. With a module name only that
 * descriptor is read; otherwise every licensed module is read and repeated versions are dropped.
 * Any exception yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface for COM, so clients reach Module and
    /// Run only through IAllowedModulesQuery.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AllowedModulesQuery : IAllowedModulesQuery
    {
        private string module;
        public string Module
        {
            get
            {
                return module;
            }
            set
            {
                module = value;
            }
        }

        public string Run()
        {            
            try
            {
                List<String> uniqueHw = new List<string>();
                List<HardwareVersion> result = new List<HardwareVersion>();
                if (!string.IsNullOrEmpty(module))
                {
                    result.AddRange(MotoCoderEnvironment.AllowedModules(module));
                }
                else
                {
                    foreach (string _module in MotoCoderEnvironment.Modules)
                    {
                        foreach (HardwareVersion hw in MotoCoderEnvironment.AllowedModules(_module))
                        {
                            // The key joins all four fields, so entries from different modules
                            // with equal major and minor names and values count once, and the
                            // first one seen is kept.
                            string s = string.Format("{0}_{1}_{2}_{3}", hw.MajorName, hw.MajorValue, hw.MinorName, hw.MinorValue);
                            if (!uniqueHw.Contains(s))
                            {
                                result.Add(hw);
                                uniqueHw.Add(s);
                            }
                        }
                    }
                }
                // Structs2Str turns the list into one struct with a cell list per field; with no
                // versions it returns an empty string, so the result is just {}.
                return "{" + MiroRixExpr.Structs2Str(result.ToArray()) + "}";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
