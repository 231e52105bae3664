/*
 * Splits a raw command line into an executable path and a series of switches, then passes each
 * switch to the handler registered under its name. Callers register handlers through AddSwitch or
 * AddSwitches, may set CaseInsensitive or SwitchTokens, and then call Parse. Parse removes the
 * executable path first. It then uses NextSwitchPosition again and again to cut the remaining text
 * at the next switch token outside a quoted section. It matches each switch name against the
 * registered keys and gives the value to a CommandLineParserEvent, which calls the single-value or
 * the list handler. Switches with no matching key are collected in UnrecognizedSwitches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LorlaVex
{

    /// <summary>
    /// The class which understands the parsing of the command line parameters.
    /// </summary>
    public class CommandLineParser
    {

        /// <summary>
        /// Any of these characters starts a switch when it opens the text or follows whitespace
        /// outside quotes; Parse strips exactly one of them before matching, so "--x" is looked up
        /// as "-x".
        /// </summary>
        private char[] switchTokens = new char[] { '-', '/' };
        /// <summary>
        /// Separates the values given to a list handler, so the value "a, b" becomes "a" and "b".
        /// </summary>
        private char[] listDelimiters = new char[] { ',' };

        private string commandLine;
        private string executablePath;
        /// <summary>
        /// Keyed by exact switch name with the dictionary's default case-sensitive comparer, so "i"
        /// and "I" can both be registered even when CaseInsensitive is set, and both would then
        /// fire for "-i".
        /// </summary>
        private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
        /// <summary>
        /// Holds each unmatched switch together with its value, as in "-x 5"; nothing clears it, so
        /// entries build up over repeated calls to Parse.
        /// </summary>
        private List<string> unrecognizedSwitches = new List<string>();

        private bool caseInsensitive;

        public CommandLineParser(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
            {

                throw new ArgumentNullException(commandLine);
            }

            // Trimming lets Parse read the executable path starting at index 0.
            this.commandLine = commandLine.Trim();
        }

        /// <summary>
        /// Changing this before Parse changes which characters begin switches, both when cutting
        /// the text and when skipping the tokens at the head of a switch.
        /// </summary>
        public char[] SwitchTokens
        {
            get
            {
                return this.switchTokens;
            }
            set
            {
                this.switchTokens = value;
            }
        }

        public string CommandLine
        {
            get
            {
                return this.commandLine;
            }
            set
            {
                this.commandLine = value;
            }
        }

        public string ExecutablePath
        {
            get
            {
                return this.executablePath;
            }

            set
            {
                this.executablePath = value;
            }
        }

        public bool CaseInsensitive
        {
            get
            {
                return caseInsensitive;

            }
            set
            {
                caseInsensitive = value;
            }
        }

        public List<string> UnrecognizedSwitches
        {
            get
            {
                return unrecognizedSwitches;
            }
        }

        public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch))
            {
                throw new ArgumentNullException("value");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Dictionary.Add throws on a key that is already registered, so each name holds a
            // single handler.
            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));

        }

        public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch))
            {
                throw new ArgumentNullException("value");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
        }

        /// <summary>
        /// The same handler is registered under every name; if one name throws, the names before it
        /// stay registered.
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
        /// Each call reads CommandLine again from the start and fires handlers in the order the
        /// switches appear.
        /// </summary>
        public void Parse()
        {
            this.executablePath = string.Empty;

            string work = commandLine;

            //parse the executable and do perform line cleanliness
            if (work[0] == '"')
            {
                //Quoted case
                int i = work.IndexOf('"', 1);

                if (i == -1)
                {
                    throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                }

                // For "\"my app.exe\" -i x" the path is my app.exe and work becomes " -i x".
                executablePath = work.Substring(1, i - 1);
                work = work.Substring(i + 1);

            }
            else
            {
                //Not Quoted case
                int i = 0;
                // An unquoted path ends at the first whitespace; commandLine holds the same text
                // as work at this point.
                while ((i < commandLine.Length) && (!char.IsWhiteSpace(commandLine[i])))
                {
                    executablePath = executablePath + commandLine[i++];
                }

                //Remove the application from the parseable commands.
                work = work.Substring(executablePath.Length);
            }

            //Now look for the switches;
            int start = this.NextSwitchPosition(work);
            // With no token outside quotes nothing fires; text before the first token, such as foo
            // in "app foo -i x", is skipped.
            if (start == -1)
            {
                return;
            }

            work = work.Substring(start).Trim();

            while (work.Length > 0)
            {
                string workpart = work;
                // The search starts past the switch token(s) at the head of work (as in "--x"),
                // which belong to the switch, so they are not found again; the index is then made
                // one short of the true position in work.
                int lead = work.Length - work.TrimStart(this.switchTokens).Length;
                // For work "-i in.xml -e elf.xml", lead is 1 and the search in "i in.xml -e
                // elf.xml" returns 9. nextSwitch stays 9, one before the '-' at 10, so workpart is
                // "-i in.xml".
                int nextSwitch = this.NextSwitchPosition(work.Substring(lead));
                if (nextSwitch >= 0)
                {
                    // The character dropped by being one short is the whitespace that let
                    // NextSwitchPosition accept the token, so no part of the value is lost.
                    nextSwitch += lead - 1;
                    //trim this switch and its parameters
                    workpart = work.Substring(0, nextSwitch).Trim();
                }

                // The switch name ends at the first whitespace, or at the end of workpart when the
                // switch has no value.
                int checkPosition = workpart.Length;
                for (int i = 0; i < workpart.Length; i++)
                {
                    if (char.IsWhiteSpace(workpart[i]))
                    {
                        checkPosition = i;
                        break;
                    }
                }

                if (checkPosition > 0)
                {
                    bool matched = false;

                    RegexOptions options = this.CaseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;
                    // Only one leading token character is removed here.
                    string commandSwitch = workpart.Substring(0, checkPosition).Substring(1);

                    // The loop has no break, so every matching key fires; this matters only when
                    // CaseInsensitive lets keys that differ in case match the same name.
                    foreach (var registeredSwitch in registeredSwitches)
                    {
                        // Each registered key is matched literally as a whole name, such as "?".
                        if (Regex.IsMatch(commandSwitch, "^" + Regex.Escape(registeredSwitch.Key) + "$", options))
                        {
                            string commandValue = string.Empty;
                            if (checkPosition < workpart.Length)
                            {
                                // The value is everything after the name, trimmed, with every
                                // double quote removed: -i "my file.xml" yields my file.xml.
                                commandValue = Regex.Replace(workpart.Substring(checkPosition).Trim(), "\"", string.Empty);
                            }

                            if (registeredSwitch.Value.IsSimpleSwitch)
                            {
                                // A simple handler gets the whole value as one string, commas
                                // included.
                                registeredSwitch.Value.Fire(commandSwitch, new string[] { commandValue });
                            }
                            else
                            {
                                // The value "a, b,,c" gives a, b and c; empty entries are removed
                                // before trimming, so a segment of spaces alone remains as an
                                // empty string.
                                String[] parameters = commandValue.Split(this.listDelimiters, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < parameters.Length; i++)
                                {
                                    parameters[i] = parameters[i].Trim();
                                }

                                registeredSwitch.Value.Fire(commandSwitch, parameters);
                            }

                            matched = true;
                        }
                    }

                    if (!matched)
                    {
                        // The whole piece is stored, including the token and the value.
                        this.unrecognizedSwitches.Add(workpart);
                    }
                }

                // work starts at a token and workpart was only trimmed, so workpart is a prefix of
                // work; this removes exactly the handled switch, and Trim leaves work at the next
                // token.
                work = work.Substring(workpart.Length).Trim();
            }
        }

        /// <summary>
        /// Returns the index of the first token character that sits at index 0 or after whitespace,
        /// skipping quoted sections; returns -1 when there is none and throws on an unmatched
        /// quote.
        /// </summary>
        private int NextSwitchPosition(string inParse)
        {
            int newStart = -1;
            bool insideParameter = false;
            for (int i = 0; i < inParse.Length; i++)
            {
                // if we are inside a parameter do not section
                if (!insideParameter && (Array.IndexOf(this.switchTokens, inParse[i]) >= 0))
                {
                    //Found a switch token
                    newStart = i;
                    break;
                }

                if (inParse[i] == '"')
                {
                    int j = inParse.IndexOf('"', i + 1);
                    if (j == -1)
                    {
                        throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                    }
                    if (j + 1 >= inParse.Length)
                    {
                        break; //ended at a quote
                    }
                    else
                    {
                        // The character after the closing quote sets insideParameter but is not
                        // tested as a token; for o "a -b" the search reaches the end and returns
                        // -1.
                        i = j + 1;
                    }
                }

                // In "in-file" the '-' follows 'n' and is not a switch, but an unquoted value such
                // as /tmp/x after a space starts a new switch.
                insideParameter = !char.IsWhiteSpace(inParse[i]);
            }

            return newStart;
        }

        /// <summary>
        /// Holds exactly one of the two delegate kinds, chosen by the constructor that was used.
        /// </summary>
        class CommandLineParserEvent
        {
            private SimpleSwitchHandler simpleSwitch;
            private ListSwitchHandler listSwitch;

            public bool IsSimpleSwitch
            {
                get
                {
                    return simpleSwitch != null;
                }
            }

            public bool IsListSwitch
            {
                get
                {
                    return listSwitch != null;
                }
            }

            public CommandLineParserEvent(SimpleSwitchHandler handler)
            {
                this.simpleSwitch = handler;
            }

            public CommandLineParserEvent(ListSwitchHandler handler)
            {
                this.listSwitch = handler;
            }

            public void Fire(string commandSwitch, string[] parameters)
            {
                // A simple handler receives the first parameter or an empty string; a list handler
                // receives the array unchanged.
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
        }
    }
}
