// Stand-in for Microsoft.JScript (JScript.NET runtime), which Mono does not ship.
// Only the members the suite's compiled JScript code calls: a script object that knows its engine
// and its parent scope.
using Microsoft.JScript.Vsa;

namespace Microsoft.JScript
{
    public abstract class ScriptObject
    {
        public VsaEngine engine;

        protected ScriptObject parent;

        protected ScriptObject(ScriptObject parent)
        {
            this.parent = parent;
        }
    }
}
