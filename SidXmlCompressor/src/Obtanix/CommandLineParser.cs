using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obtanix
{
    /// <summary>
    /// Handler for a switch that takes one value; the whole text after the switch name, with double
    /// quotes removed, arrives as one string.
    /// </summary>
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);

    /// <summary>
    /// Handler for a switch that takes a comma-separated list; each entry is trimmed and empty
    /// entries are dropped.
    /// </summary>
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

    /// <summary>
    ///     Has the means to parse command line switches following common *nix conventions.
    /// </summary>
    public class CommandLineParser
    {
        // Public Properties
        /// <summary>
        ///     Gets or sets the command line tokens that identify command switches.
        /// 
        ///     The default switch tokens are: -, /
        /// </summary>
        public char[] SwitchTokens 
        { 
            get { return switchTokens; }
            set { switchTokens = value; }
        }

        public string CommandLine
        {
            get { return commandLine; }
            set { commandLine = value; }
        }

        public string ExecutablePath
        {
            get { return executablePath; }
            set { executablePath = value; }
        }

        /// <summary>
        ///     Gets or sets whether switches are case insensitive.
        /// </summary>
        public bool CaseInsensitive
        {
            get { return caseInsensitive; }
            set { caseInsensitive = value; }
        }

        /// <summary>
        ///     Gets the switches that weren't registered, i.e. not recognized.
        /// </summary>
        public List<string> UnrecognizedSwitches
        {
            get { return unrecognizedSwitches; }
        }

        // Private Members

        private char[] switchTokens = new char[] { '-', '/' };
        private char[] listDelimiters = new char[] { ',' };

        private string commandLine;
        private string executablePath;
        private bool caseInsensitive;

        private Dictionary<string, CommandLineParserEvent> registeredSwitches =
            new Dictionary<string, CommandLineParserEvent>();

        private List<string> unrecognizedSwitches = new List<string>();

        /// <summary>
        ///     Default CommandLineParser constructor requires the command line be provided.
        /// </summary>
        /// <param name="commandLine">Comamnd line to be parsed.</param>
        public CommandLineParser(string commandLine)
        {
            // An empty or null command line is rejected because Parse indexes its first character.
            if (string.IsNullOrEmpty(commandLine))
                throw new ArgumentNullException(commandLine);
            this.commandLine = commandLine.Trim();
        }

        /// <summary>
        ///     Registere a switch name to be parsed. When the switch is encountered within the command line,
        ///     the provided event handler will be invoked.
        /// </summary>
        /// <param name="commandSwitch">The switch name that will trigger the event handler.</param>
        /// <param name="handler">The event handler to be triggered.</param>
        public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch))
                throw new ArgumentNullException("value");
            if (handler == null)
                throw new ArgumentNullException("handler");

            // Dictionary.Add throws ArgumentException if the same name is registered twice.
            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        /// <summary>
        ///     Registere a switch name to be parsed. When the switch is encountered within the command line,
        ///     the provided event handler will be invoked.
        /// </summary>
        /// <param name="commandSwitch">The switch name that will trigger the event handler.</param>
        /// <param name="handler">The event handler to be triggered.</param>
        public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch))
                throw new ArgumentNullException("value");
            if (handler == null)
                throw new ArgumentNullException("handler");

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        /// <summary>
        ///     Registere switch names to be parsed. When the switch is encountered within the command line,
        ///     the provided event handler will be invoked.
        /// </summary>
        /// <param name="commandSwitches">The switch names that will trigger the event handler.</param>
        /// <param name="handler">The event handler to be triggered.</param>
        public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
        {
            foreach (string switchName in commandSwitches)
            {
                AddSwitch(switchName, handler);
            }
        }

        /// <summary>
        ///     Registere switch names to be parsed. When the switch is encountered within the command line,
        ///     the provided event handler will be invoked.
        /// </summary>
        /// <param name="commandSwitches">The switch names that will trigger the event handler.</param>
        /// <param name="handler">The event handler to be triggered.</param>
        public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
        {
            foreach (string switchName in commandSwitches)
            {
                AddSwitch(switchName, handler);
            }
        }

        /// <summary>
        ///     Parses the command line level and registered switches, firing events as switches are encountered. 
        /// </summary>
        public void Parse()
        {
            executablePath = string.Empty;
            string commandLine = this.commandLine;
            
            // Remove executable path from the line
            if (commandLine[0] == '"')
            {
                // Executable path is wrapped with quotes, likely due to spaces.
                int closingQuote = commandLine.IndexOf('"', 1);
                if (closingQuote == -1)
                {
                    throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                }

                executablePath = commandLine.Substring(1, closingQuote - 1);
                commandLine = commandLine.Substring(closingQuote + 1, commandLine.Length - closingQuote - 1);
            }
            else
            {
                // Executable path is _NOT_ wrapped with quotes, scan for first whitespace
                int idx = 0;
                // This scans this.commandLine rather than the local copy; both hold the same text
                // at this point.
                while (idx < this.commandLine.Length &&
                    !Char.IsWhiteSpace(this.commandLine[idx]))
                { 
                    executablePath += this.commandLine[idx++];
                }

                commandLine = commandLine.Substring(executablePath.Length);
            }

            // Remove man switch path
            int switchPos = NextSwitchPosition(commandLine);
            // With no switch after the executable path there is nothing to parse, and no handlers
            // fire.
            if (-1 != switchPos)
            {
                commandLine = commandLine.Substring(switchPos).Trim();
            }
            else
            {
                return;
            }

            // Parse line, stepping through switches and their parameters.
            do
            {
                // Parse command switch and their optional paramters
                string switchString = commandLine;

                // Get the next switch (if any) to offset substring; tokens right after the
                // switch's own token (as in "--x") belong to the switch
                int lead = commandLine.Length - commandLine.TrimStart(switchTokens).Length;
                int nextSwitch = NextSwitchPosition(commandLine.Substring(lead));
                if (nextSwitch >= 0)
                {
                    nextSwitch += lead - 1;

                    // Slice the string
                    switchString = commandLine.Substring(0, nextSwitch).Trim();
                }

                // Parse out command switch no parameterss
                int paramPos = switchString.Length;
                for (int i = 0; i < switchString.Length; ++i)
                {
                    if (Char.IsWhiteSpace(switchString[i]))
                    {
                        paramPos = i;
                        break;
                    }
                }

                // paramPos is 0 only for an empty slice, and that case is skipped.
                if (paramPos > 0)
                {
                    bool handled = false;
                    RegexOptions regexOptions = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;

                    // The first character is the switch token, which is dropped, so "-sid" is
                    // compared as "sid".
                    string commandSwitch = switchString.Substring(0, paramPos).Substring(1);
                    // Every registered switch whose pattern matches is fired, not just the first
                    // one.
                    foreach (var registeredSwitch in registeredSwitches)
                    {
                        // Registered names are used as regular expression patterns anchored at
                        // both ends, so "sid" matches only the exact word and any regex characters
                        // in a name take effect.
                        if (Regex.IsMatch(commandSwitch, "^" + registeredSwitch.Key + "$", regexOptions))
                        {
                            string parameterString = string.Empty;
                            if (paramPos < switchString.Length)
                            {
                                // All double quotes are removed, so quoting can group words with
                                // spaces, but a literal quote can never reach a handler.
                                parameterString = Regex.Replace(
                                    switchString.Substring(paramPos).Trim(), "\"", string.Empty);
                            }

                            if (registeredSwitch.Value.IsSimpleSwitch)
                            {
                                registeredSwitch.Value.Fire(commandSwitch, new string[] { parameterString });
                            }
                            else
                            {
                                // Handle ListSwitch
                                string[] parameters = parameterString.Split(
                                    listDelimiters, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < parameters.Length; ++i)
                                {
                                    parameters[i] = parameters[i].Trim();
                                }

                                registeredSwitch.Value.Fire(commandSwitch, parameters);
                            }

                            handled = true;
                        }
                    }

                    if (!handled)
                    {
                        // The whole slice is stored, including the token and any parameters, so
                        // "-help x" would not equal "-help".
                        unrecognizedSwitches.Add(switchString);
                    }
                }

                // switchString may have been trimmed, so this cut relies on the switch having
                // started at index 0 of the already trimmed line.
                commandLine = commandLine.Substring(switchString.Length).Trim();
            }
            while (commandLine.Length > 0);

        }

        private int NextSwitchPosition(string inParse)
        {
            int switchPos = -1;

            bool lastEntryWasWhiteSpace = true;
            for (int i = 0; i < inParse.Length; ++i)
            {
                // A token only starts a switch right after whitespace or at the very start, so a
                // dash inside a value such as "a-b" does not split it.
                if (lastEntryWasWhiteSpace && Array.IndexOf(switchTokens, inParse[i]) >= 0)
                {
                    switchPos = i;
                    break;
                }

                if (inParse[i] == '"')
                {
                    // Quotes are used when paramters are separated by delimiters like a space
                    int closingQuote = inParse.IndexOf('"', i + 1);
                    if (closingQuote == -1)
                    {
                        throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                    }

                    // When the closing quote is the last character, nothing after it can start a
                    // switch.
                    if (closingQuote + 1 >= inParse.Length)
                    {
                        break;
                    }

                    // Jumps past the closing quote so tokens inside quotes are never taken as
                    // switches. The loop's ++i then skips one more character, which is usually the
                    // whitespace after the quote.
                    i = closingQuote + 1;
                   
                }
                lastEntryWasWhiteSpace = Char.IsWhiteSpace(inParse[i]);
            }

            return switchPos;
        }

        private class CommandLineParserEvent
        {
            public bool IsSimpleSwitch
            {
                get { return simpleSwitch != null; }
            }

            public bool IsListSwitch
            {
                get { return listSwitch != null; }
            }

            public CommandLineParserEvent(SimpleSwitchHandler handler)
            {
                simpleSwitch = handler;
            }

            public CommandLineParserEvent(ListSwitchHandler handler)
            {
                listSwitch = handler;
            }

            /// <summary>
            /// A simple handler receives only the first element, or an empty string when there are
            /// none.
            /// </summary>
            public void Fire(string commandSwitch, string[] parameters)
            {
                if (simpleSwitch != null)
                {
                    if (parameters != null && parameters.Length > 0)
                    {
                        simpleSwitch(commandSwitch, parameters[0]);
                    }
                    else
                    {
                        simpleSwitch(commandSwitch, string.Empty);
                    }
                }
                else
                {
                    listSwitch(commandSwitch, parameters);
                }
            }

            private SimpleSwitchHandler simpleSwitch;
            private ListSwitchHandler listSwitch;
        }
    }
}
