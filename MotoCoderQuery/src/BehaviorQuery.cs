/*
 * Lists behavior names from module descriptors, optionally filtered by a resource set and a
 * module, as a quoted brace list. Resource is parsed by Str2Expr, so both {'A','B'} and a single
 * bare name work, and each name must match a ModuleResource of the same Root. Without Module, the
 * behaviors of every licensed module are merged and repeats are removed in first-seen order. An
 * empty result or any exception gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class BehaviorQuery : IBehaviorQuery
    {
        private string resource;
        public string Resource
        {
            get
            {
                return resource;
            }
            set
            {
                resource = value;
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
                // Stays null when Resource is empty, and Behaviors then returns every behavior
                // with no resource filter.
                string[] resourceList = null;
                if (!string.IsNullOrEmpty(resource))
                {
                    resourceList = MiroRixExpr.Str2Expr(resource).ToArray();
                }
                // if the module is not given, return a list of Behaviors for all modules
                // matching the resources, non-redundant
                if (string.IsNullOrEmpty(module))
                {
                    List<string> result = new List<string>();
                    foreach (string mod in MotoCoderEnvironment.Modules)
                    {
                        result.AddRange(MotoCoderEnvironment.Behaviors(mod, resourceList));
                    }
                    return MiroRixExpr.Expr2Str(Utilities.Unique(result), false);
                }
                else
                {
                    // Behaviors already removes repeats within one module, so no second Unique is
                    // needed on this path.
                    return MiroRixExpr.Expr2Str(new List<string>(MotoCoderEnvironment.Behaviors(module, resourceList)), false);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
