/*
 * Returns the text of a node chosen by an XPath relative to the Module root, for one module or for
 * every licensed module, as a quoted brace list without repeats. An empty XPath returns an empty
 * string before any descriptor is read. Modules where the path selects nothing, or selects empty
 * text, are left out, and any exception yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class TextNodeQuery : ITextNodeQuery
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
        private string xpath;
        /// <summary>
        /// Given without the leading Module/, which MotoCoderEnvironment.TextNodeQuery adds; for
        /// example CPU/Family reads Module/CPU/Family.
        /// </summary>
        public string XPath
        {
            get
            {
                return xpath;
            }
            set
            {
                xpath = value;
            }
        }

        public string Run()
        {
            if (string.IsNullOrEmpty(xpath))
            {
                return string.Empty;
            }
            try
            {
                List<string> result = new List<string>();
                if (!string.IsNullOrEmpty(module))
                {
                    string s = MotoCoderEnvironment.TextNodeQuery(module, xpath);
                    if (!string.IsNullOrEmpty(s))
                    {
                        result.Add(MotoCoderEnvironment.TextNodeQuery(module, xpath));
                    }
                }
                else
                {
                    foreach (string _module in MotoCoderEnvironment.Modules)
                    {
                        string s = MotoCoderEnvironment.TextNodeQuery(_module, xpath);
                        if (!string.IsNullOrEmpty(s))
                        {
                            result.Add(s);
                        }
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
