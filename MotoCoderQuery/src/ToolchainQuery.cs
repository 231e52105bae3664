/*
 * Reports the toolchains declared in one module descriptor, or the distinct toolchains of every
 * licensed module, as one struct with a cell list per Toolchain field. Any exception yields an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class ToolchainQuery : IToolchainQuery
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
                List<String> uniqueProducts = new List<string>();
                List<Toolchain> result = new List<Toolchain>();
                if (!string.IsNullOrEmpty(module))
                {
                    result.AddRange(MotoCoderEnvironment.Toolchains(module));
                }
                else
                {
                    foreach (string _module in MotoCoderEnvironment.Modules)
                    {
                        foreach (Toolchain tc in MotoCoderEnvironment.Toolchains(_module))
                        {
                            // Vendor, Product and Version form the key, so two toolchains that
                            // differ only in ArchiveExtension are reported once, with the first
                            // one's extension.
                            string s = string.Format("{0}_{1}_{2}", tc.Vendor, tc.Product, tc.Version);
                            if (!uniqueProducts.Contains(s))
                            {
                                result.Add(tc);
                                uniqueProducts.Add(s);
                            }
                        }
                    }
                }
                // With no toolchains, Structs2Str returns an empty string and the result is {}.
                return "{" + MiroRixExpr.Structs2Str(result.ToArray()) + "}";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
