using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class ModuleFamilyQuery : IModuleFamilyQuery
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

        /// <summary>
        /// Returns the family of one module, or the distinct families of all licensed modules. A
        /// module with no family adds an empty string.
        /// </summary>
        public string Run()
        {            
            try
            {
                List<string> result = new List<string>();
                if (!string.IsNullOrEmpty(module))
                {
                    result.Add(MotoCoderEnvironment.ModuleFamily(module));
                }
                else
                {
                    foreach (string _module in MotoCoderEnvironment.Modules)
                    {
                        result.Add(MotoCoderEnvironment.ModuleFamily(_module));
                    }
                }
                return MiroRixExpr.Expr2Str(Utilities.Unique(result), false);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
