// Stand-in for Microsoft.JScript (JScript.NET runtime), which Mono does not ship.
// A global scope: a script object bound to an engine, chained to the scope it was opened from.
using Microsoft.JScript.Vsa;

namespace Microsoft.JScript
{
    public class GlobalScope : ScriptObject
    {
        public GlobalScope(GlobalScope parent, VsaEngine engine)
            : base(parent)
        {
            this.engine = engine;
        }
    }
}
