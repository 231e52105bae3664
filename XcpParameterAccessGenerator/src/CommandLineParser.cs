/*
 * Splits one raw command-line string into an executable path and a series of switches, then calls
 * the handlers registered for the switch names. Callers register handlers with AddSwitch or
 * AddSwitches before calling Parse. Parse walks the text once and cuts it at each switch token
 * that follows whitespace and lies outside double quotes. The text after a switch's first
 * whitespace goes to a simple handler as one string, or to a list handler as comma-separated,
 * trimmed pieces. Switches that match no registered name are kept verbatim in UnrecognizedSwitches
 * for the caller to inspect after Parse.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix
{
    /// <summary>
    /// Receives the matched switch name without its leading token, and the text after it with
    /// double quotes removed, or an empty string when nothing follows.
    /// </summary>
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
    /// <summary>
    /// Receives the matched switch name and the text after it split on commas with empty pieces
    /// dropped, so a switch with no text after it gets an empty array.
    /// </summary>
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

    public class CommandLineParser
    {
        #region Member Variables

        private string commandLine = null;
        private string executablePath = null;
        private bool caseInsensitive = false;
        /// <summary>
        /// Characters that can open a switch; one counts only at the start of the text or after
        /// whitespace, so a dash inside a word such as a file name is not a switch.
        /// </summary>
        private char[] switchTokens = new char[] { '-', '/' };
        private char[] listDelimiters = new char[] { ',' };

        /// <summary>
        /// Keys are used as regular-expression patterns anchored at both ends, so "m" matches only
        /// the whole name "m", and a key containing regex metacharacters matches by those rules.
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        Dictionary<string, CommandLineParserEvent> registeredSwitches 
            = new Dictionary<string, CommandLineParserEvent>();

        /// <summary>
        /// Parse appends to this list without clearing it, so a second Parse adds to the entries
        /// left by the first.
        /// </summary>
        List<string> unrecognizedSwitches = new List<string>();
        #endregion

        #region Public Member Properties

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
        public bool CaseInsensitive
        {
            get { return caseInsensitive; }
            set { caseInsensitive = value; }
        }
        public List<string> UnrecognizedSwitches
        {
            get { return unrecognizedSwitches; }

        }
        #endregion

        #region Constructor
        /// <summary>
        /// Null or empty input throws, and surrounding whitespace is trimmed so that Parse can read
        /// the executable path from index 0.
        /// </summary>
        public CommandLineParser(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine)) throw new ArgumentNullException("commandLine");
            this.commandLine = commandLine.Trim();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Both overloads share one dictionary, so a name already registered with either handler
        /// kind throws here.
        /// </summary>
        public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch)) throw new ArgumentNullException("value");
            if (handler == null) throw new ArgumentNullException("handler");
            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }
        public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch)) throw new ArgumentNullException("value");
            if (handler == null) throw new ArgumentNullException("handler");
            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }
        /// <summary>
        /// Registers the names in order; if one throws, the names before it stay registered.
        /// </summary>
        public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
        {
            foreach (string commandSwitch in commandSwitches)
            {
                this.AddSwitch(commandSwitch, handler);
            }
        }
        public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
        {
            foreach (string commandSwitch in commandSwitches)
            {
                this.AddSwitch(commandSwitch, handler);
            }
        }
        /// <summary>
        /// Handlers run synchronously in the order the switches appear. When several patterns match
        /// one switch, every one of them fires, in the dictionary's enumeration order.
        /// </summary>
        public void Parse()
        {
            this.ExecutablePath = string.Empty;
            string parsing = commandLine;
            // A quoted path may contain spaces, and the quotes themselves are not kept in
            // ExecutablePath.
            if (parsing[0] == '\"')
            {
                //we're dealing with a quote executable path, need to re-tokenize the string by quotes
                int nextQuote = parsing.IndexOf('\"', 1);
                if (nextQuote == -1)
                {
                    throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                }
                // For example, "C:\my tools\gen.exe" -m a.xml gives the path C:\my tools\gen.exe
                // and leaves " -m a.xml" to parse.
                this.ExecutablePath = parsing.Substring(1, nextQuote - 1); //take the string contained in the quotes
                parsing = parsing.Substring(nextQuote + 1); //and move past the ending quote
            }
            else
            {
                //scan for the first whitespace
                int exeTerminator = 0;
                // An unquoted path ends at the first whitespace or at the end of the text;
                // "gen.exe -m a.xml" gives "gen.exe" and leaves " -m a.xml".
                while (exeTerminator < this.commandLine.Length && !char.IsWhiteSpace(commandLine[exeTerminator]))
                {
                    this.ExecutablePath += this.commandLine[exeTerminator++];
                }
                parsing = parsing.Substring(this.ExecutablePath.Length); //and move past the terminator
            }
            // Text before the first switch, such as a bare argument after the executable path, is
            // dropped. With no switch at all, Parse returns without calling any handler.
            int nextSwitchStart = NextSwitchPosition(parsing);
            if (nextSwitchStart == -1) return;
            parsing = parsing.Substring(nextSwitchStart).Trim();
            while (parsing.Length > 0)
            {
                string nextSwitch = parsing;
                // The search starts after the current switch's own tokens (both of them in "--x"),
                // so they are skipped; the position found is then made one less than its index in
                // parsing, so the cut that follows falls just before the whitespace ahead of the
                // next token.
                int lead = parsing.Length - parsing.TrimStart(switchTokens).Length;
                int nextSwitchPos = NextSwitchPosition(parsing.Substring(lead));
                // When no later switch exists, the whole remaining text is the last switch.
                if (nextSwitchPos >= 0)
                {
                    // For "-m a.xml -app b.sr", lead is 1 and the search in "m a.xml -app b.sr"
                    // finds the dash at 8. Then 8 + 1 - 1 = 8 cuts parsing to "-m a.xml", leaving
                    // the space at index 8 to the trim.
                    nextSwitchPos += lead - 1;
                    nextSwitch = parsing.Substring(0, nextSwitchPos).Trim();
                }
                //locate the first whitespace
                int firstWhitespace = nextSwitch.Length;
                for (int i = 0; i < nextSwitch.Length; i++)
                {
                    if (char.IsWhiteSpace(nextSwitch[i]))
                    {
                        firstWhitespace = i;
                        break;
                    }
                }
                if (firstWhitespace > 0)
                {
                    bool matchFound = false;
                    // Case folding applies to the switch name only; the parameter text passes
                    // through unchanged apart from quote removal.
                    RegexOptions opts = (caseInsensitive) ? RegexOptions.IgnoreCase : RegexOptions.None;
                    // Only the first character is stripped, so "-app" yields "app" but "--x"
                    // yields "-x"; the name ends at the first whitespace.
                    string sw = nextSwitch.Substring(0, firstWhitespace).Substring(1);
                    foreach (KeyValuePair<string, CommandLineParserEvent> kvp in registeredSwitches)
                    {
                        if (Regex.IsMatch(sw, "^" + kvp.Key + "$", opts))
                        {
                            string remainder = string.Empty;
                            if (firstWhitespace < nextSwitch.Length)
                            {
                                // Every double quote in the parameter text is removed, including
                                // any in the middle, so -m "my dir\a.xml" delivers my dir\a.xml.
                                remainder = Regex.Replace(nextSwitch.Substring(firstWhitespace).Trim(), "\"", string.Empty);
                            }
                            if (kvp.Value.IsSimpleSwitch)
                            {
                                kvp.Value.Fire(sw, new[] { remainder });
                            }
                            else
                            {
                                // For example, "a, b,,c" becomes "a", "b" and "c".
                                string[] parameters = (remainder).Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < parameters.Length; i++) parameters[i] = parameters[i].Trim();
                                kvp.Value.Fire(sw, parameters);
                            }
                            matchFound = true;
                        }
                    }
                    if (!matchFound)
                    {
                        // The whole switch text is stored, with its token and any parameters, such
                        // as "-help" or "-x 5".
                        unrecognizedSwitches.Add(nextSwitch);
                    }
                }
                // nextSwitch is a prefix of parsing, because parsing starts with a token and only
                // trailing whitespace was trimmed from the cut, so its length removes exactly that
                // switch.
                parsing = parsing.Substring(nextSwitch.Length).Trim();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the index of the first switch token at index 0 or after whitespace, skipping
        /// quoted spans, or -1 if there is none; a quote without a partner throws.
        /// </summary>
        private int NextSwitchPosition(string inParse)
        {
            int result = -1;
            // Starting at true lets a token at index 0 count as a switch.
            bool previousCharIsWhitespace = true;
            for (int i = 0; i < inParse.Length; i++)
            {
                if (previousCharIsWhitespace)
                {
                    if (Array.IndexOf(switchTokens, inParse[i]) >= 0)
                    {
                        result = i;
                        break;
                    }
                }
                if (inParse[i] == '"')
                {
                    //move to next quote
                    int nextQuote = inParse.IndexOf('"', i + 1);
                    if (nextQuote == -1)
                    {
                        throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                    }
                    else
                    {
                        //move past the next quote
                        if (nextQuote + 1 < inParse.Length) i = nextQuote + 1;
                        else break;
                    }
                }
                // char.IsWhiteSpace is used, so tabs separate switches just as spaces do.
                previousCharIsWhitespace = char.IsWhiteSpace(inParse[i]);
            }
            return result;
        }


        #endregion

        #region Nested Types
        /// <summary>
        /// Holds one handler of either kind, and IsSimpleSwitch tells Parse whether to split the
        /// parameter text.
        /// </summary>
        class CommandLineParserEvent
        {
            SimpleSwitchHandler simpleSwitch;
            ListSwitchHandler listSwitch;

            public bool IsSimpleSwitch { get { return simpleSwitch != null; } }
            public bool IsListSwitch { get { return listSwitch != null; } }

            public CommandLineParserEvent(SimpleSwitchHandler handler)
            {
                this.simpleSwitch = handler;
            }
            public CommandLineParserEvent(ListSwitchHandler handler)
            {
                this.listSwitch = handler;
            }

            /// <summary>
            /// A simple handler gets only the first parameter, or an empty string when there is
            /// none; a list handler gets the array unchanged.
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
        #endregion
    }
}
