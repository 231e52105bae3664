/*
 * Splits one raw command-line string into the executable path and a series of switch segments, and
 * calls the handler registered for each switch name that matches. Callers register handlers with
 * AddSwitch or AddSwitches before calling Parse. Each registration is stored in a dictionary keyed
 * by pattern and wrapped in a CommandLineParserEvent, which records whether the handler takes one
 * value or a comma-separated list. Parse uses NextSwitchPosition to find where each segment
 * starts, passes matched segments to their handlers and collects unmatched ones in
 * UnrecognizedSwitches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix
{
    /// <summary>
    /// Receives the switch name without its leading token, and the rest of its segment with quotes
    /// removed, or an empty string when the switch has no value.
    /// </summary>
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
    /// <summary>
    /// Receives the switch name and its value split on commas, with each piece trimmed and empty
    /// pieces dropped, so "-x a, b,,c" gives a, b and c.
    /// </summary>
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

    public class CommandLineParser
    {
        private string commandLine;
        private string executablePath;
        private bool caseInsensitive = false;

        /// <summary>
        /// These characters start a switch only at the start of the text or after whitespace, so
        /// the '/' in a path such as "C:/tmp" does not start one.
        /// </summary>
        private char[] switchTokens = new char[] { '-', '/' };
        private char[] listDelimiters = new char[] { ',' };

        /// <summary>
        /// Keys are regular expression patterns, anchored at both ends during Parse, so one key may
        /// match several switch names; Add throws on a key that is already registered.
        /// </summary>
        private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
        /// <summary>
        /// Holds whole segments, token and value included (such as "-help"), and grows across
        /// repeated calls to Parse.
        /// </summary>
        private List<string> unrecognizedSwitches = new List<string>();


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
        /// When true, patterns are matched with RegexOptions.IgnoreCase, so a "wapp" key also
        /// matches "-WAPP".
        /// </summary>
        public bool CaseInsensitive
        {
            get { return caseInsensitive; }
            set { caseInsensitive = value; }
        }

        public List<string> UnrecognizedSwitches 
        {
            get { return unrecognizedSwitches; }
        }

        /// <summary>
        /// The trimmed line is kept so Parse can read its first character, which is why an empty
        /// line is rejected here.
        /// </summary>
        public CommandLineParser(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                throw new ArgumentNullException(commandLine);

            this.commandLine = commandLine.Trim();
        }

        public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch))
                throw new ArgumentNullException("value");

            if (handler == null)
                throw new ArgumentNullException("handler");

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch))
                throw new ArgumentNullException("value");

            if (handler == null)
                throw new ArgumentNullException("handler");

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        /// <summary>
        /// Registers each name with the same handler; a duplicate name throws partway through and
        /// leaves the earlier names registered.
        /// </summary>
        public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
        {
            foreach (string commandSwitch in commandSwitches)
            {
                AddSwitch(commandSwitch, handler);
            }
        }

        public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
        {
            foreach (string commandSwitch in commandSwitches)
            {
                AddSwitch(commandSwitch, handler);
            }
        }

        /// <summary>
        /// Sets ExecutablePath to the leading token of the line: the text between the first pair of
        /// quotes, or the text up to the first whitespace. If nothing after that starts a switch,
        /// Parse stops. Otherwise each segment runs from one switch token to just before the next,
        /// and it is tested against every registered pattern, so one segment can fire several
        /// handlers.
        /// </summary>
        public void Parse()
        {
            executablePath = string.Empty;

            string toParse = commandLine;

            // A quoted path may contain spaces: for "C:\My App\x.exe" -wapp f the path is C:\My
            // App\x.exe, and parsing resumes after the closing quote.
            if (toParse[0] == '\"')
            {
                int closeQuoteIndex = toParse.IndexOf('\"', 1);

                if (closeQuoteIndex == -1)
                    throw new InvalidOperationException("Unbalanced quotes detected on command line.");

                executablePath = toParse.Substring(1, closeQuoteIndex - 1);
                toParse = toParse.Substring(closeQuoteIndex + 1);
            }
            else
            {
                int i = 0;

                while (i < commandLine.Length && !char.IsWhiteSpace(commandLine[i]))
                {
                    executablePath += commandLine[i++];
                }

                toParse = toParse.Substring(executablePath.Length);
            }

            int commandSwitchIndex = NextSwitchPosition(toParse);
            if (commandSwitchIndex == -1)
                return;

            // Any text between the executable path and the first switch is dropped.
            toParse = toParse.Substring(commandSwitchIndex).Trim();

            while (toParse.Length > 0)
            {
                string nextCommand = toParse;

                // The search starts past the token(s) this switch begins with (as in "--x"),
                // which belong to the switch. The index is then made one short of the real position
                // in toParse, so nextCommand keeps one character less than the whole gap (the gap's
                // last character is whitespace) and the Trim that follows covers that.
                int lead = toParse.Length - toParse.TrimStart(switchTokens).Length;
                int nextIndex = NextSwitchPosition(toParse.Substring(lead));
                if (nextIndex >= 0)
                {
                    nextIndex += lead - 1;

                    // For "-wapp a.wapp -sb b.sr" lead is 1, the search in "wapp a.wapp -sb b.sr"
                    // returns 12, nextIndex stays 12, and the segment is "-wapp a.wapp".
                    nextCommand = toParse.Substring(0, nextIndex).Trim();
                }

                //first whitespace char or assume whole thing is command
                int commandLength = nextCommand.Length;
                for (int i = 0; i < nextCommand.Length; i++)
                {
                    if (char.IsWhiteSpace(nextCommand[i]))
                    {
                        commandLength = i;
                        break;
                    }
                }

                if (commandLength > 0)
                {
                    bool matched = false;
                    RegexOptions options = (caseInsensitive) ? RegexOptions.IgnoreCase : RegexOptions.None;

                    // The first character, the switch token, is dropped: "-wapp" gives "wapp",
                    // while "--wapp" gives "-wapp", which a "wapp" pattern does not match.
                    string commandSwitch = nextCommand.Substring(0, commandLength).Substring(1);

                    foreach (KeyValuePair<string, CommandLineParserEvent> kvp in registeredSwitches)
                    {
                        // The key is used as a pattern, so any regex metacharacters in it keep
                        // their regex meaning.
                        if (Regex.IsMatch(commandSwitch, "^" + kvp.Key + "$", options))
                        {
                            string sParam = string.Empty;
                            if (commandLength < nextCommand.Length)
                            {
                                sParam = nextCommand.Substring(commandLength).Trim();
                                // All double quotes are removed from the value, so a quoted path
                                // with spaces reaches the handler as the bare path.
                                sParam = Regex.Replace(sParam, "\"", string.Empty);
                            }

                            if (kvp.Value.IsSimpleSwitch)
                            {
                                // A simple handler gets the whole remainder as one value, even if
                                // that value contains spaces or commas.
                                kvp.Value.Fire(commandSwitch, new string[] { sParam });
                            }
                            else
                            {
                                string[] sList = sParam.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < sList.Length; i++)
                                    sList[i] = sList[i].Trim();

                                kvp.Value.Fire(commandSwitch, sList);
                            }

                            matched = true;
                        }
                    }

                    if (!matched)
                        unrecognizedSwitches.Add(nextCommand);
                }

                // Drops the consumed segment, then trims the whitespace gap so the next pass
                // begins on a switch token; for the example above the remainder is "-sb b.sr".
                toParse = toParse.Substring(nextCommand.Length).Trim();
            }
        }

        /// <summary>
        /// Returns the index of the first switch token that starts the text or follows whitespace,
        /// or -1 if there is none. Quoted text is skipped whole, so a token inside quotes never
        /// starts a switch, and an opening quote without a closing one throws
        /// InvalidOperationException.
        /// </summary>
        private int NextSwitchPosition(string inParse)
        {
            int result = -1;
            bool lastWasNonWhiteSpace = false;

            for (int i = 0; i < inParse.Length; i++)
            {
                if (!lastWasNonWhiteSpace && Array.IndexOf<char>(switchTokens, inParse[i]) >= 0)
                {
                    result = i;
                    break;
                }

                //Quotes are special!
                if (inParse[i] == '\"')
                {
                    int closeQuote = inParse.IndexOf('\"', i + 1);

                    if (closeQuote == -1)
                        throw new InvalidOperationException("Unbalanced quotes detected on command line.");

                    if ((closeQuote + 1) >= inParse.Length)
                        break;

                    // Moves to the character after the closing quote; the loop's increment then
                    // steps past it, so that character is never tested as a token. A closing quote
                    // at the very end stops the search.
                    i = closeQuote + 1;
                }

                // Records whether the previous character was non-whitespace, so "a-b" is not split
                // at the dash.
                lastWasNonWhiteSpace = !char.IsWhiteSpace(inParse[i]);
            }

            return result;
        }

        /// <summary>
        /// Wraps exactly one handler, and the constructor that was used decides how Fire passes the
        /// values on.
        /// </summary>
        private class CommandLineParserEvent
        {
            private SimpleSwitchHandler simpleSwitch;
            private ListSwitchHandler listSwitch;

            public bool IsSimpleSwitch
            {
                get { return (simpleSwitch != null); }
            }

            public bool IsListSwitch
            {
                get { return (listSwitch != null); }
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
            /// A simple handler receives the first value, or an empty string when no values are
            /// given; a list handler receives the array unchanged.
            /// </summary>
            public void Fire(string commandSwitch, string[] parameters)
            {
                if (simpleSwitch != null)
                {
                    if (parameters != null && parameters.Length > 0)
                        simpleSwitch(commandSwitch, parameters[0]);
                    else
                        simpleSwitch(commandSwitch, string.Empty);
                }
                else
                {
                    listSwitch(commandSwitch, parameters);
                }
            }
        }

    }
}
