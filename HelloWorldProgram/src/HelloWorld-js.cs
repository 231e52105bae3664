using System;
using System.Runtime.CompilerServices;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using System.CodeDom.Compiler;



[CompilerGlobalScopeAttribute()]
public class HelloWorldScope : GlobalScope {

    /// <summary>
    /// The parent must be a ScriptObject with an engine, which this scope reuses.
    /// </summary>
    public HelloWorldScope(GlobalScope parent) : 
            base(parent, ((ScriptObject)(parent)).engine) {
    }
    
    public object RunHelloWorld() {
        // The engine's script object stack must hold this scope while the body runs; the pop below
        // must pair with this push or later calls see the wrong scope.
        this.engine.PushScriptObject(((ScriptObject)(this)));
        ScriptStream.WriteLine("Hello World using JScript.NET");
        Empty rval__ = Empty.Value;
        this.engine.PopScriptObject();
        return rval__;
    }
}



public class HelloWorldProgram {

    public static void Main(String[] arguments) {
        GlobalScope ScriptScope = Microsoft.JScript.Vsa.VsaEngine.CreateEngineAndGetGlobalScope(true, new string[] {"mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"});
        // Parent is the engine's global scope, so this scope shares that engine.
        HelloWorldScope scopedInstance = new HelloWorldScope(ScriptScope);
        scopedInstance.RunHelloWorld();
    }
}
