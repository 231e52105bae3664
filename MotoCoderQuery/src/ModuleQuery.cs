using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class ModuleQuery : IModuleQuery
    {
        private string modulePattern;
        public string ModulePattern
        {
            get
            {
                return modulePattern;
            }
            set
            {
                modulePattern = value;
            }
        }

        /// <summary>
        /// Returns the licensed modules whose names match ModulePattern as a .NET regex. An invalid
        /// pattern returns "".
        /// </summary>
        public string Run()
        {            
            try
            {
                List<string> result = new List<string>();
                if (string.IsNullOrEmpty(modulePattern))
                {
                    result.AddRange(MotoCoderEnvironment.Modules);
                }
                else
                {
                    // IsMatch finds a match anywhere in the name unless the pattern is anchored.
                    Regex rg = new Regex(modulePattern);
                    foreach (string module in MotoCoderEnvironment.Modules)
                    {
                        if (rg.IsMatch(module))
                        {
                            result.Add(module);
                        }
                    }
                }
                return MiroRixExpr.Expr2Str(result, false);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
