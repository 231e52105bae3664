/*
 * Prints a greeting through the JScript .NET runtime: Main creates an engine and its global scope,
 * nests a child scope sharing that engine, and runs it, writing the line while the child is the
 * engine's current script object.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using System.CodeDom.Compiler;



[CompilerGlobalScopeAttribute()]
public class HelloWorldScope : GlobalScope {

    public HelloWorldScope(GlobalScope parent) : 
            base(parent, parent.engine) {
    }
    
    public object RunHelloWorld() {
        // Push and pop must pair so the engine's script-object stack returns to its prior state
        // after the write.
        this.engine.PushScriptObject(this);
        ScriptStream.WriteLine("Hello World using JScript.NET");
        Empty returnValue = Empty.Value;
        this.engine.PopScriptObject();
        return returnValue;
    }
}



public class HelloWorldProgram {

    public static void Main(String[] arguments) {
        GlobalScope globalScope = Microsoft.JScript.Vsa.VsaEngine.CreateEngineAndGetGlobalScope(true, new string[] {"mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"});
        HelloWorldScope helloWorldScope = new HelloWorldScope(globalScope);
        helloWorldScope.RunHelloWorld();
    }
}
