// Stand-in for Microsoft.JScript (JScript.NET runtime), which Mono does not ship.
// The engine keeps the stack of script objects (scopes) that the running code pushes and pops.
using System;
using System.Collections.Generic;

namespace Microsoft.JScript.Vsa
{
    public class VsaEngine
    {
        private readonly Stack<ScriptObject> scopes = new Stack<ScriptObject>();

        /// <summary>
        /// Makes a new engine whose scope stack holds its global scope, and returns that scope.
        /// The assembly names are the references the compiled script was built against; the
        /// stand-in loads nothing from them.
        /// </summary>
        public static GlobalScope CreateEngineAndGetGlobalScope(bool fast, string[] assemblyNames)
        {
            VsaEngine engine = new VsaEngine();
            GlobalScope scope = new GlobalScope(null, engine);
            engine.PushScriptObject(scope);
            return scope;
        }

        public void PushScriptObject(ScriptObject obj)
        {
            this.scopes.Push(obj);
        }

        public ScriptObject PopScriptObject()
        {
            return this.scopes.Pop();
        }
    }
}
