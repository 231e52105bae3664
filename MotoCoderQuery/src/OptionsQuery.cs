/*
 * Lets a caller set Resource, Behavior and Module, then call Run. Run turns the resource string
 * into an array with MiroRixExpr.Str2Expr and passes that array, together with behavior and
 * module, to MotoCoderEnvironment.OptionsQuery.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using MotoCoderQuery;

namespace MotoCoderQuery
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IOptionsQuery.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class OptionsQuery : IOptionsQuery
    {
        #region Members

        /// <summary>
        /// Run reads these fields directly, so the properties must be set before calling it.
        /// </summary>
        private string resource;
        private string behavior;
        private string module;

        #endregion

        #region Methods

        public String Resource
        {
            get { return resource; }
            set { resource = value; }
        }

        public String Behavior
        {
            get { return behavior; }
            set { behavior = value; }
        }

        public String Module
        {
            get { return module; }
            set { module = value; }
        }

        public String Run()
        {
            try
            {
                // ToArray materializes the sequence before the environment call.
                var exploded = MiroRixExpr.Str2Expr(resource).ToArray();
                return MotoCoderEnvironment.OptionsQuery(exploded, behavior, module);
            }
            catch (Exception)
            {
                // Any exception from either call becomes an empty string.
                return string.Empty;
            }
        }

        #endregion
    }
}
