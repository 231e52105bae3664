// Stand-in for Microsoft.JScript (JScript.NET runtime), which Mono does not ship.
// The script's print stream, written to standard output, and the JScript "undefined" value.
using System;

namespace Microsoft.JScript
{
    public class ScriptStream
    {
        public static void WriteLine(string str)
        {
            Console.Out.WriteLine(str);
        }
    }

    public class Empty
    {
        public static readonly Empty Value = new Empty();

        private Empty()
        {
        }
    }
}
