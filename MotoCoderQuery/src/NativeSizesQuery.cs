/*
 * Reports the native type sizes of one module, or the distinct size sets of every licensed module,
 * as one struct with a cell list per field. Any exception yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class NativeSizesQuery : INativeSizesQuery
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
                List<String> uniqueNs = new List<string>();
                List<NativeSize> result = new List<NativeSize>();
                if (!string.IsNullOrEmpty(module))
                {
                    result.Add(MotoCoderEnvironment.NativeSizes(module));
                }
                else
                {
                    foreach (string _module in MotoCoderEnvironment.Modules)
                    {
                        NativeSize ns = MotoCoderEnvironment.NativeSizes(_module);
                        // Only Char, Short, Int and Long form the key, so modules that differ only
                        // in LongLong, NativeInt, NativePtrSizedInt, Pointer or SizeT are reported
                        // once, with the values of the first such module.
                        string s = string.Format("{0}_{1}_{2}_{3}", ns.Char, ns.Short, ns.Int, ns.Long);
                        if (!uniqueNs.Contains(s))
                        {
                            result.Add(ns);
                            uniqueNs.Add(s);
                        }
                    }
                }
                // With a single module nothing is de-duplicated, and a module without NativeSizes
                // still adds a row of empty strings.
                return "{" + MiroRixExpr.Structs2Str(result.ToArray()) + "}";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
