/*
 * Parses a DBC file and prints every message with its signals and value lists, then times a 50 ms
 * sleep. The parser library defaults to libcandb.so in the program's base folder. The exit code is
 * 1 when no file is given, 2 when parsing yields no message list and 0 otherwise.
 */
using System;
using System.IO;
using System.Threading;
using Obtanix.DBCFile;
using Obtanix.Utility;

namespace DbcExample
{
    /// <summary>
    /// Parses a DBC file through DbcInterface and prints its messages and signals, then times a
    /// short wait with HiResTimer. Usage: DbcExample.exe file.dbc [parser library]
    /// (the parser library defaults to libcandb.so beside this program).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DbcExample.exe file.dbc [parser library]");
                return 1;
            }
            // BaseDirectory resolves the default library next to the program rather than in the
            // current working directory.
            string parser = args.Length > 1 ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libcandb.so");

            // The callback is set before ParseDbcFile is called, so any message the parser reports
            // during the parse is written to the console.
            DbcInterface dbc = new DbcInterface { UserMessageCallback = message => Console.WriteLine(message) };
            var messages = dbc.ParseDbcFile(parser, args[0]);
            // A null result is treated as failure. Exit code 2 keeps it apart from the usage
            // error's 1.
            if (messages == null)
            {
                return 2;
            }
            foreach (DbcMessage message in messages)
            {
                // {1:X} prints the identifier in upper-case hex, so 419 appears as 0x1A3. Extended
                // identifiers get an "(extended)" suffix.
                Console.WriteLine("Message {0} id 0x{1:X}{2} length {3} cycle {4} CAN FD {5} BRS {6} comment \"{7}\"",
                    message.Name, message.Identifier, message.Extended ? " (extended)" : "", message.Length,
                    message.GenMsgCycleTime, message.UseCanFD, message.CanFD_BRS, message.Comment);
                foreach (DbcSignal signal in message.Signals)
                {
                    Console.WriteLine("  Signal {0} start {1} size {2} {3} {4} {5} factor {6} offset {7} [{8}|{9}] \"{10}\"{11}{12}",
                        signal.Name, signal.StartBit, signal.SignalSize, signal.ByteOrder,
                        signal.Signed ? "signed" : "unsigned", signal.ValueType, signal.Factor, signal.Offset,
                        signal.Minimum, signal.Maximum, signal.Units,
                        signal.Multiplexor ? " multiplexor" : "", signal.Multiplexed ? " multiplexed" : "");
                    // ValueList is checked for null; a signal without one prints only its signal
                    // line.
                    if (signal.ValueList != null)
                    {
                        foreach (NamedValue value in signal.ValueList)
                        {
                            Console.WriteLine("    {0} = {1}", value.Value, value.Name);
                        }
                    }
                }
            }

            HiResTimer timer = new HiResTimer("Sleep 50 ms");
            timer.Start();
            Thread.Sleep(50);
            timer.Stop();
            // Write rather than WriteLine: the output is the timer's own text, with no newline
            // added.
            Console.Write(timer);
            return 0;
        }
    }
}
