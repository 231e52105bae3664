/*
 * Lists the resource sets of one module, or of every licensed module merged without repeats,
 * optionally only for Roots with a given behavior. Any exception or an empty result yields an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class ResourceQuery : IResourceQuery
    {
        private string behavior;
        public string Behavior
        {
            get
            {
                return behavior;
            }
            set
            {
                behavior = value;
            }
        }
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
                // if the module is not given, return a list of resources for all modules
                // matching the behavior, non-redundant
                if (string.IsNullOrEmpty(module))
                {
                    // Unique compares the space-joined strings, so identical sets from different
                    // modules collapse only when their resources appear in the same order.
                    List<string> result = new List<string>();
                    foreach(string mod in MotoCoderEnvironment.Modules)
                    {
                        result.AddRange(MotoCoderEnvironment.Resources(mod, behavior));
                    }
                    // Expr2Str with true turns a multi-resource set such as "A B" into the nested
                    // group {'A','B'}, while a single resource stays 'A', giving for example
                    // {{'A','B'},'C'}.
                    return MiroRixExpr.Expr2Str(Utilities.Unique(result), true);
                }
                else
                {
                    return MiroRixExpr.Expr2Str(new List<string>(MotoCoderEnvironment.Resources(module, behavior)), true);
                }
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
    }
}
