namespace LorlaVex {
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>Parses a command line using a syntax similar to the Win32 command line.</summary>
    /// <remarks>
    /// By default, command switches are introduced by either a forward slash or a hyphen.  Parameters to a switch are
    /// separated from the switch by white-space.  Switches with many parameters (Microsoft .REG files, for examples)
    /// can group parameters within switches by enclosing the entire switch and its parameters in double-quotes.
    /// </remarks>
    public class CommandLineParser {
        /// <summary>Characters recognized as switch markers.</summary>
        private char[] switchTokens = new char[] {'-', '/'};

        /// <summary>The command line to be parsed.</summary>
        private string commandLine;

        /// <summary>The path and executable filename of the program.</summary>
        private string executablePath;

        /// <summary>Delimiters used to break parameters into lists.</summary>
        private char[] listDelimiters = new char[] {','};

        /// <summary>Flag indicates case-insensitive parsing.</summary>
        private bool caseInsensitive = false;

        /// <summary>The list of command switches that have been registered this instance.</summary>
        private Dictionary<string, CommandLineParserEvent> registeredSwitches = 
            new Dictionary<string,CommandLineParserEvent>();

        /// <summary>The list of unrecognized switches.</summary>
        private List<string> unrecognizedSwitches = new List<string>();

        /// <summary>Initializes a new instance of the CommandLineParser class.</summary>
        /// <param name="commandLine">The command line to be parsed.</param>
        public CommandLineParser(string commandLine) {
            // A whitespace-only line passes this check and leaves an empty string, which makes
            // Parse fail at its first character index.
            if (String.IsNullOrEmpty(commandLine)) {
                // The trimmed line must hold at least the executable path, because Parse reads its
                // first character unguarded.
                throw new ArgumentNullException(commandLine);
            }

            // Trimming matters because a leading space would make the path read stop at once and
            // yield an empty executable path.
            this.commandLine = commandLine.Trim();
        }

        /// <summary>Gets and sets the tokens that are recognized as switch delimiters.</summary>
        /// <remarks>Defaults to {'-', '/'}.</remarks>
        public char[] SwitchTokens {
            get { return switchTokens; }
            set { switchTokens = value; }
        }

        /// <summary>Gets and sets the command line that was used to start the application.</summary>
        public string CommandLine {
            get {
                return commandLine;
            }

            set {
                commandLine = value;
            }
        }

        /// <summary>The path and executable filename of the program.</summary>
        public string ExecutablePath {
            get {
                return executablePath;
            }

            set {
                executablePath = value;
            }
        }

        /// <summary>If true the command line will be parsed case-insensitively.  If false, then it will be parsed case-sensitively.</summary>
        public bool CaseInsensitive {
            get {
                return caseInsensitive;
            }

            set {
                caseInsensitive = value;
            }
        }

        /// <summary>The list of switches and values that were found on the command line but were not recognized.</summary>
        public List<string> UnrecognizedSwitches {
            get {
                return unrecognizedSwitches;
            }
        }

        /// <summary>Registers a command line switch.</summary>
        /// <param name="commandSwitch">The command switch.  Do not include a switch token.</param>
        /// <param name="handler">A handler to be called when the switch is encountered.</param>
        public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler) {
            if (String.IsNullOrEmpty(commandSwitch)) {
                throw new ArgumentNullException("value");
            }

            if (handler == null) {
                throw new ArgumentNullException("handler");
            }

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        /// <summary>Registers a command line switch.</summary>
        /// <param name="commandSwitch">The command switch.  Do not include a switch token.</param>
        /// <param name="handler">A handler to be called when the switch is encountered.</param>
        public void AddSwitch(string commandSwitch, ListSwitchHandler handler) {
            if (String.IsNullOrEmpty(commandSwitch)) {
                throw new ArgumentNullException("value");
            }

            if (handler == null) {
                throw new ArgumentNullException("handler");
            }

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        /// <summary>Registers a list of command line switches.</summary>
        /// <param name="commandSwitches">The list of command switches.  Do not include switch tokens.</param>
        /// <param name="handler">A handler to be called when the switch is encountered.</param>
        public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler) {
            foreach (string s in commandSwitches) {
                AddSwitch(s, handler);
            }
        }

        /// <summary>Registers a list of command line switches.</summary>
        /// <param name="commandSwitches">The list of command switches.  Do not include switch tokens.</param>
        /// <param name="handler">A handler to be called when the switch is encountered.</param>
        public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler) {
            foreach (string s in commandSwitches) {
                AddSwitch(s, handler);
            }
        }

        /// <summary>Parses the command line, dispatching command line switches to registered handler methods.</summary>
        public void Parse() {
            // Clear out any values from the last parse.
            executablePath = string.Empty;
            unrecognizedSwitches.Clear();

            string remainsOfCommandLine = commandLine;

            // Parse out the executable path.
            int indexOfEndOfPath;
            // A quoted path may hold spaces and switch tokens, so only the closing quote ends it.
            if (remainsOfCommandLine[0] == '"') {
                // The command line starts with a quote, so the path runs to the closing quote.
                indexOfEndOfPath = remainsOfCommandLine.IndexOf('"', 1);
                if (indexOfEndOfPath == -1) {
                    throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                }

                // For "\"C:\\a b\\x.exe\" -i f", the path is C:\a b\x.exe and the remainder starts
                // just after the closing quote.
                executablePath = remainsOfCommandLine.Substring(1, indexOfEndOfPath - 1);
                remainsOfCommandLine = remainsOfCommandLine.Substring(indexOfEndOfPath + 1);
            } else {
                // Read until the first white space.
                indexOfEndOfPath = 0;
                // This scans commandLine rather than the remainder; the two are the same string
                // here, since the remainder has not yet been cut.
                while (indexOfEndOfPath < commandLine.Length && !Char.IsWhiteSpace(commandLine[indexOfEndOfPath])) {
                    executablePath += commandLine[indexOfEndOfPath++];
                }

                // Cutting by the length of the path read works because the unquoted path holds no
                // characters besides those copied from the start.
                remainsOfCommandLine = remainsOfCommandLine.Substring(executablePath.Length);
            }

            // Now that we have the path to the executable, find the first command switch to start munching.
            int nextSwitch = NextSwitchPosition(remainsOfCommandLine);
            // With no switch token after the path, no handler fires and unrecognizedSwitches stays
            // empty.
            if (nextSwitch != -1) {
                remainsOfCommandLine = remainsOfCommandLine.Substring(nextSwitch).Trim();
            } else {
                return;
            }

            // Now read in command line switches and parameters until the command line is exhausted.
            while (remainsOfCommandLine.Length > 0) {
                // By default the whole remainder is the current chunk, so the last switch keeps
                // every trailing parameter.
                string inParse = remainsOfCommandLine;

                // If we find another switch along the way, only handle the chunk between switch tokens.
                // Tokens right after the switch's own token (as in "--x") belong to the switch.
                int lead = remainsOfCommandLine.Length - remainsOfCommandLine.TrimStart(switchTokens).Length;
                int nextSwitchInParse = NextSwitchPosition(remainsOfCommandLine.Substring(lead));
                if (nextSwitchInParse >= 0) {
                    nextSwitchInParse += lead - 1;

                    // Because the offset is one short, the chunk stops a character before the next
                    // token, and the trailing Trim drops that character when it is the usual
                    // separating space.
                    inParse = remainsOfCommandLine.Substring(0, nextSwitchInParse).Trim();
                }

                // Find the end of the switch.
                int endOfSwitch = inParse.Length;
                // The switch name runs to the first white space; with none, the whole chunk is the
                // name and the parameter stays empty.
                for (int i = 0; i < inParse.Length; i++) {
                    if (Char.IsWhiteSpace(inParse[i])) {
                        endOfSwitch = i;
                        break;
                    }
                }

                // Remove the switch token so that we can call the registered switch handlers.
                if (endOfSwitch > 0) {
                    // The first character is the switch token, so dropping it leaves the name the
                    // handlers were registered under.
                    string switchBare = inParse.Substring(0, endOfSwitch).Substring(1);

                    // Registered names are used as regular expression patterns, so a name with
                    // regex metacharacters matches more than its literal text.
                    RegexOptions regexOptions = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;

                    // Find a delegate event for parsing this type of switch.
                    bool switchFired = false;
                    foreach (KeyValuePair<string, CommandLineParserEvent> kvp in registeredSwitches) {
                        // Every matching registration fires, not just the first, so overlapping
                        // patterns can each handle one switch.
                        if (Regex.IsMatch(switchBare, "^" + kvp.Key + "$", regexOptions)) {
                            // Pass the bare switch and its parameters to the handler.
                            string parameter = string.Empty;
                            if (endOfSwitch < inParse.Length) {
                                // All double quotes are stripped after grouping is done, so
                                // handlers never see the quotes that held the value together.
                                parameter = Regex.Replace(inParse.Substring(endOfSwitch).Trim(), "\"", string.Empty);
                            }
                            // A simple handler gets the whole parameter text unsplit, commas
                            // included.
                            if (kvp.Value.IsSimpleSwitch) {
                                kvp.Value.Fire(switchBare, new string[] {parameter});
                            } else {
                                // Empty entries are dropped, so "a,,b" gives two items and an
                                // empty parameter gives an empty array.
                                string[] list = parameter.Split(
                                    listDelimiters, StringSplitOptions.RemoveEmptyEntries);

                                // Trim white space from all parameters.
                                for (int i = 0; i < list.Length; i++) {
                                    list[i] = list[i].Trim();
                                }

                                kvp.Value.Fire(switchBare, list);
                            }

                            switchFired = true;
                        }
                    }

                    // The whole chunk, token and parameters included, is kept so a caller can
                    // report it as typed.
                    if (!switchFired) {
                        // Set this aside to be retrieved later.
                        unrecognizedSwitches.Add(inParse);
                    }
                }

                //Remove switch and parameter from the remains of the command line.
                remainsOfCommandLine = remainsOfCommandLine.Substring(inParse.Length).Trim();
            }
        }

        /// <summary>
        /// Gets the index of the next command switch in the specified string, or -1 if there are no further command
        /// switches.
        /// </summary>
        /// <param name="inParse">The string to be parsed.</param>
        /// <returns>The index of the next command switch, or -1.</returns>
        private int NextSwitchPosition(string inParse) {
            int indexAtSwitch = -1;
            // Set while inside a word, so a hyphen within a value such as a-b is not taken as a
            // new switch.
            bool insideParameter = false;
            for (int i = 0; i < inParse.Length; i++) {
                // Are we looking at one of the possible switch tokens?
                if (!insideParameter && Array.IndexOf(switchTokens, inParse[i]) >= 0) {
                    indexAtSwitch = i;
                    break;
                }

                // Are we looking at quoted parameter data? (quotes are used to hold command switch data together)
                if (inParse[i] == '"') {
                    // Find the closing quote.
                    int endQuote = inParse.IndexOf('"', i + 1);
                    // An opening quote with no closing quote stops the whole parse rather than
                    // guessing where the value ends.
                    if (endQuote == -1) {
                        throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                    }

                    // Now that we've found a balanced quote set, if the quotes are all that's left of the string, we're
                    // done here.
                    if (endQuote + 1 >= inParse.Length) {
                        // Quotes closing at the end of the string leave no room for another
                        // switch, so the search ends with -1.
                        break;
                    }

                    // Skip over the data inside quotes so we don't interpret that as a switch, and advance the index
                    // to beyond the closing quote.
                    i = endQuote + 1;
                }

                // After a quoted run this tests the character just past the closing quote, which
                // the loop increment then skips.
                insideParameter = !Char.IsWhiteSpace(inParse[i]);
            }

            return indexAtSwitch;
        }

        /// <summary>A class for associating handler methods with published events.</summary>
        private class CommandLineParserEvent {
            /// <summary>A handler for simple switches accepting a single parameter.</summary>
            private SimpleSwitchHandler simpleSwitch;

            /// <summary>A handler for complex switches accepting a list of parameters.</summary>
            private ListSwitchHandler listSwitch;

            /// <summary>Initializes a new instance of the CommandLineParserEvent class.</summary>
            /// <param name="handler">The handler to associate with the event.</param>
            public CommandLineParserEvent(SimpleSwitchHandler handler) {
                simpleSwitch = handler;
            }

            /// <summary>Initializes a new instance of the CommandLineParserEvent class.</summary>
            /// <param name="handler">The handler to associate with the event.</param>
            public CommandLineParserEvent(ListSwitchHandler handler) {
                listSwitch = handler;
            }

            /// <summary>Gets a value indicating whether the event is registered to a simple switch.</summary>
            public bool IsSimpleSwitch {
                get {
                    // Exactly one of the two handlers is set, by whichever constructor ran, so
                    // this decides the dispatch path.
                    return simpleSwitch != null;
                }
            }

            /// <summary>Gets a value indicating whether the event is registered to a list switch.</summary>
            public bool IsListSwitch {
                get {
                    return listSwitch != null;
                }
            }

            /// <summary>Fires the corresponding command line switch handler.</summary>
            /// <param name="commandSwitch">The command switch that was encountered.</param>
            /// <param name="parameters">The parameters that are associated with the switch.</param>
            public void Fire(string commandSwitch, string[] parameters) {
                if (simpleSwitch != null) {
                    // A simple handler always gets a string, never null, even when no parameters
                    // came with the switch.
                    if (parameters != null && parameters.Length > 0) {
                        simpleSwitch(commandSwitch, parameters[0]);
                    } else {
                        simpleSwitch(commandSwitch, string.Empty);
                    }
                } else {
                    listSwitch(commandSwitch, parameters);
                }
            }
        }
    }

    /// <summary>The signature of a handler method for simple switches.</summary>
    /// <param name="commandSwitch">The command switch.  This does not contain a switch token.</param>
    /// <param name="parameter">Any parameter that was associated with the switch.</param>
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);

    /// <summary>The signature of a handler method for complex switches.</summary>
    /// <param name="commandSwitch">The command switch.  This does not contain a switch token.</param>
    /// <param name="parameters">A list of parameters that were associated with the switch.</param>
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);
}
