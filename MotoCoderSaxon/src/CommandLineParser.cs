using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MotoCoderSaxon
{
    /// <summary>
    /// Delegate prototype for handling simple command line switch
    /// </summary>
    /// <param name="commandSwitch">the command line switch</param>
    /// <param name="parameter">the value for the switch</param>
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);

    /// <summary>
    /// Delegate prototype for handling list-style switches
    /// </summary>
    /// <param name="commandSwitch">the command line switch</param>
    /// <param name="parameters">the list of parameters for the switch</param>
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

    /// <summary>
    /// Class used to parse command line switches
    /// </summary>
    public class CommandLineParser
    {
        // Define the characters that initiate a switch on the command line
        private char[] switchTokens = new char[] { '-', '/' };

        // Define the character(s) used to delimit lists on the command line
        private char[] listDelimiters = new char[] { ',' }; 

        // A list of all simple switches that have been registered for processing
        private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();

        // Collection of all unrecognized switches that were not registered
        private List<string> unrecognizedSwitches = new List<string>();

        /// <summary>
        /// Gets or sets the switch tokens. The first character of each switch.
        /// </summary>
        public char[] SwitchTokens
        {
            get { return switchTokens; }
            set { switchTokens = value; }
        }

        // Define switches that accept parameters. This needs to be
        // defined to declare the boundaries of switch blocks between
        // other switches and the parameter data (for instance, to
        // determine whether a file path or filename is being passed
        // or an actual switch block)
        private List<string> registeredSwitchesWithParameters = new List<string>();

        private string commandLine;
        private string arguments;
        private string executablePath;
        private bool caseInsensitive;

        /// <summary>
        /// Gets the arguments from the string that was specified  on the constructor
        /// </summary>
        public string Arguments
        {
            get { return arguments; }
        }

        /// <summary>
        /// Gets or sets the command line that will be or was parsed
        /// </summary>
        public string CommandLine
        {
            get { return commandLine; }
            set { commandLine = value; }
        }

        /// <summary>
        /// Gets or sets the location of the executable that was (or would have been) parsed out of the command line
        /// </summary>
        public string ExecutablePath 
        {
            get { return executablePath; }
            set { executablePath = value; }
        }

        /// <summary>
        /// Gets or sets whether to recognize switches in a case-insensitive way or not
        /// </summary>
        public bool CaseInsensitive
        {
            get { return caseInsensitive; }
            set { caseInsensitive = value; }
        }

        /// <summary>
        /// Gets the list of the unrecognized switches
        /// </summary>
        public List<string> UnrecognizedSwitches
        {
            get { return unrecognizedSwitches; }
        }

        /// <summary>
        /// Constructs a new CommandLineParser with the specified command line to be parsed
        /// </summary>
        /// <param name="commandLine">the command line to parse</param>
        public CommandLineParser(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine)) throw new ArgumentNullException("commandLine");
            this.commandLine = commandLine.Trim();
        }


        /// <summary>
        /// Register a simple (one parameter) command-line switch
        /// </summary>
        /// <param name="commandSwitch">The string to match to the command switch. This is a regular expression</param>
        /// <param name="handler">The delegate to invoke when the switch is found</param>
        public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler, bool hasParameters)
        {
            if (string.IsNullOrEmpty(commandSwitch)) throw new ArgumentNullException("commandSwitch");
            if (handler == null) throw new ArgumentNullException("handler");

            registeredSwitches.Add( commandSwitch, new CommandLineParserEvent(handler) );

            // Add this switch to the list of switches that define switch block boundaries if it accepts parameters
            if (hasParameters)
                registeredSwitchesWithParameters.Add(commandSwitch);
        }

        /// <summary>
        /// Register a list-style command-line switch
        /// </summary>
        /// <param name="commandSwitch">The string to match to the command switch</param>
        /// <param name="handler">The delegate to invoke when the switch is found</param>
        public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
        {
            if (string.IsNullOrEmpty(commandSwitch)) throw new ArgumentNullException("commandSwitch");
            if (handler == null) throw new ArgumentNullException("handler");

            registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));

            // Add this switch to the list of switches that define switch block boundaries
            registeredSwitchesWithParameters.Add(commandSwitch);
        }

        /// <summary>
        /// Register an array of command switches using the same handler
        /// </summary>
        /// <param name="commandSwitches">The list of switches to match to the command handler</param>
        /// <param name="handler">The delegate to invoke when one of the matching switches exists</param>
        public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler, bool hasParameters)
        {
            foreach (string commandSwitch in commandSwitches)
            {
                AddSwitch(commandSwitch, handler, hasParameters);
            }            
        }

        /// <summary>
        /// Register an array of simple switches using the same handler
        /// </summary>
        /// <param name="commandSwitches">The list of switches to match to the command handler</param>
        /// <param name="handler">The delegate to invoke when one of the matching switches exists</param>
        public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
        {
            foreach (string commandSwitch in commandSwitches)
            {
                AddSwitch(commandSwitch, handler);
            }
        }

        /// <summary>
        /// Perform the parse actions and fire simple and switch events for matching registrations
        /// </summary>
        public void Parse()
        {
            executablePath = string.Empty;

            string workingLine = commandLine;
            int endQuote;
            int position;
            int endOfSpace;

            // The first token is taken as the executable path; a leading quote lets a path with
            // spaces be kept whole, and the quotes themselves are dropped from executablePath.
            if (workingLine[0] == '"')
            {
                // If the first string is quoted, use that as the command/exe
                endQuote = workingLine.IndexOf('"', 1);
                if (endQuote == -1)
                {
                    throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                }

                executablePath = workingLine.Substring(1, endQuote - 1);
                workingLine = workingLine.Substring(endQuote + 1).Trim();
            }
            else // is not quoted - get all chars until the space
            {
                position = 0;
                // Reads from commandLine rather than workingLine; the two are equal here because
                // workingLine has not been changed yet on this branch.
                while (position < commandLine.Length && !Char.IsWhiteSpace(commandLine[position]))
                {
                    executablePath += commandLine[position++];
                }

                // Uses the length of the collected path to cut it off, so an empty path (line
                // starting with whitespace cannot happen after the constructor's Trim) leaves the
                // line unchanged.
                workingLine = workingLine.Substring(executablePath.Length).Trim();
            }

            // If we got this far, whatever remains (even empty string) is the actual command-line args portion
            arguments = workingLine;
            
            // Anything before the first switch token that follows whitespace is not a switch, so
            // it is split into unrecognized items and the rest starts exactly at a token.
            int startOfNextSwitch = NextSwitchPosition(workingLine);


            // With no switch at all, every token becomes an unrecognized item, which is where Main
            // finds the XML and XSL paths.
            if (startOfNextSwitch == -1)
            {
                AddAllUnrecognized(workingLine);
                return;
            }
            else
            {
                if (startOfNextSwitch > 0)
                {
                    // Preserve any unknown commands that may exist right off
                    AddAllUnrecognized(workingLine.Substring(0, startOfNextSwitch).Trim());
                    workingLine = workingLine.Substring(startOfNextSwitch).Trim();
                }
            }

            while (workingLine.Length > 0)
            {
                string workingPart = workingLine;


                // Searches past the switch's own leading tokens (as in "--x") so they are not found
                // again; the result is then one less than the position in workingLine, which
                // still cuts just before the whitespace that precedes the next switch.
                int lead = workingLine.Length - workingLine.TrimStart(switchTokens).Length;
                startOfNextSwitch = NextSwitchPosition(workingLine.Substring(lead));
                if (startOfNextSwitch >= 0) startOfNextSwitch += lead - 1;

                if (startOfNextSwitch >= 0)
                {
                    // there are switches - just handle the current one
                    workingPart = workingLine.Substring(0, startOfNextSwitch).Trim();
                }

                // Defaults to the whole part, so a switch with no whitespace after it has no
                // parameters.
                int endOfSwitchName = workingPart.Length;

                // Handle whitespace - bytes after this are the unquoted parameters
                for (int i = 0; i < workingPart.Length; i++)
                {
                    if (Char.IsWhiteSpace(workingPart[i]))
                    {
                        endOfSwitchName = i;
                        break;
                    }
                }
                    

                // For the last switch only the switch name and its first space-delimited
                // (quote-aware) word are kept as this part; the remainder is handed to
                // AddAllUnrecognized after the loop. For example "-o out.xml a.xml b.xsl" yields
                // part "-o out.xml" and leaves "a.xml b.xsl".
                if (startOfNextSwitch == -1 && endOfSwitchName < workingLine.Length)
                {
                    // No followup switches - reset the parts
                    endOfSpace = NextNonQuotedSpacePosition(workingLine.Substring(endOfSwitchName+1));
                    if (endOfSpace >= 0)
                    {
                        endOfSpace = endOfSpace + endOfSwitchName+1;
                        workingPart = workingLine.Substring(0, endOfSpace).Trim();
                    }
                }

                // A part whose first character is whitespace has endOfSwitchName 0 and is skipped,
                // but is still removed from workingLine below.
                if (endOfSwitchName > 0)
                {
                    // There is a switch - identify it and take steps
                    bool switchFound = false;

                    // Get regex option for case being ignored or not
                    RegexOptions options = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;

                    // Drops the leading switch token, so "-o" and "/o" both match the key "o".
                    string commandSwitch = workingPart.Substring(0,endOfSwitchName).Substring(1);

                    foreach (KeyValuePair<string, CommandLineParserEvent> pair in registeredSwitches)
                    {
                        string workingKey = pair.Key;

                        // Check for match with registered regex pattern
                        if (Regex.IsMatch(commandSwitch, "^" + workingKey + "$", options))
                        {
                            // Match - fire registered event
                            string parameters = string.Empty;

                            // Check for any parameters. Parameters can be extacted after the first whitespace
                            if (endOfSwitchName < workingPart.Length)
                            {
                                // Quotes are removed entirely from the parameter text, not only at
                                // the ends.
                                if (registeredSwitchesWithParameters.Contains(workingKey))
                                {
                                    // These switches may have parameters - strip out quotation marks
                                    parameters = Regex.Replace(
                                                                workingPart.Substring(endOfSwitchName).Trim(),
                                                                "\"",
                                                                String.Empty
                                                                );
                                }
                                else
                                // These shouldn't have parameters
                                {
                                    string badParameters = workingPart.Substring(endOfSwitchName).Trim();

                                    // Text after a switch registered without parameters is kept as
                                    // an unrecognized item instead of being passed to the handler.
                                    if (badParameters.Length > 0)
                                        unrecognizedSwitches.Add(badParameters);
                                }
                                
                            }

                            
                            // Fire the command
                            if (pair.Value.IsSimpleSwitch)
                            {
                                pair.Value.Fire(commandSwitch, new string[] { parameters });
                            }
                            
                            if (pair.Value.IsListSwitch)
                            {
                                // Split the values on the command line on the list delimiters
                                string[] paramArray = parameters.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);

                                for (int i = 0; i < paramArray.Length; ++i)
                                {
                                    paramArray[i] = paramArray[i].Trim();
                                }

                                pair.Value.Fire(commandSwitch, paramArray);
                            }

                            switchFound = true;
                        }
                    }

                    if (!switchFound)
                    {
                        // Add unrecognized switch - they are preserved and available for examination. This is so that
                        // parameters-passing comes through. It is the job of the host to decide
                        // whether this is a valid switch to a command/executable.

                        // Unless the stuff on this line isn't a switch at all, add the whole line.
                        if (startOfNextSwitch == -1)
                        {
                            AddAllUnrecognized(workingPart);
                        }
                        else
                        {
                            unrecognizedSwitches.Add(workingPart);
                        }
                    }
                }

                // workingPart was trimmed, so removing its length and trimming again moves to the
                // next switch token.
                workingLine = workingLine.Substring(workingPart.Length).Trim();

                if (startOfNextSwitch == -1)
                {
                    // No followup switches - add to unrecognized
                    AddAllUnrecognized(workingLine);
                    break;
                }
            }

        }

        /// <summary>
        /// Returns the index of the first switch token that starts the string or follows whitespace
        /// outside quotes, or -1. A token inside a word or inside quotes, like the dash in
        /// "my-file.xml", is not a switch. Throws when a quote has no closing partner.
        /// </summary>
        private int NextSwitchPosition(string inParse)
        {
            int returnValue = -1;
            bool okToCheck = true;

            int i = 0;
            while (i < inParse.Length)
            {
                if (okToCheck && Array.IndexOf<char>(switchTokens,inParse[i]) >= 0)
                {
                    returnValue = i;
                    break;
                }
                else
                {
                    if (inParse[i] == '"')
                    {
                        // Skip over quoted info, using brute force for now
                        int quotePos = inParse.IndexOf('"', i + 1);

                        if (quotePos == -1)
                        {
                            throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                        }

                        // Do NOT start at the whitespace 
                        if (quotePos + 1 >= inParse.Length)
                        {
                            // A closing quote at the very end means nothing follows that could be
                            // a switch.
                            break;
                        }
                        else
                        {
                            i = quotePos + 1;
                        }
                    }
                    else
                    {
                       i++;
                    }

                    // A switch may only start after whitespace
                    if (i < inParse.Length)
                    {
                        // After a quoted run, okToCheck is true only if whitespace follows, so a
                        // token glued to the closing quote is not a switch.
                        okToCheck = Char.IsWhiteSpace(inParse[i]);
                    }
                    
                    // Now check past the whitespace
                    while (i < inParse.Length && Char.IsWhiteSpace(inParse[i]))
                    {
                        i++;
                    }
                }
            }

            return returnValue;
        }


        /// <summary>
        /// Returns the index of the first whitespace outside quotes, or -1 if there is none; quoted
        /// runs are skipped whole and unbalanced quotes throw.
        /// </summary>
        private int NextNonQuotedSpacePosition(string inParse)
        {
            int returnValue = -1;
         

            int i = 0;
            while (i < inParse.Length)
            {
                if (Char.IsWhiteSpace(inParse[i]))
                {
                    returnValue = i;
                    break;
                }
                else
                {
                    if (inParse[i] == '"')
                    {
                        // Skip over quoted info, using brute force for now
                        int quotePos = inParse.IndexOf('"', i + 1);

                        if (quotePos == -1)
                        {
                            throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                        }

                        // Do NOT start at the whitespace 
                        if (quotePos + 1 >= inParse.Length)
                        {
                            break;
                        }
                        else
                        {
                            i = quotePos + 1;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Splits text on whitespace outside quotes and adds each word to unrecognizedSwitches. A
        /// word that is entirely quoted is added without its quotes; a quoted run inside a word
        /// keeps its quotes. Unbalanced quotes throw.
        /// </summary>
        private void AddAllUnrecognized(string inParse)
        {
            int startPart = 0;
            int i = 0;
            while (i < inParse.Length)
	        {
                if (Char.IsWhiteSpace(inParse[i]))
                {
                    // Add chunk to unrecognized
                    unrecognizedSwitches.Add(inParse.Substring(startPart, (i-startPart)));

                    while (   i < inParse.Length && Char.IsWhiteSpace(inParse[i])   )
                    {
                        i++;
                    }
                    startPart = i;
                }

                if (inParse[i] == '"')
                    {
                        // Skip over quoted info, using brute force for now
                        int quotePos = inParse.IndexOf('"', i + 1);

                        if (quotePos == -1)
                        {
                            throw new InvalidOperationException("Unbalanced quotes detected on command line.");
                        }
                        else
                        {
                            // If the quote is at the start, don't include the prior whitespace - 
                            // otherwise include it if there is any
                            if (startPart < i)
                            {
                                unrecognizedSwitches.Add(inParse.Substring(startPart, (quotePos - startPart)+1));
                            }
                            else
                            {// Move off the quote
                                // Moves past the opening quote so the stored word excludes both
                                // quote marks, since the length stops before the closing quote.
                                startPart++;
                                unrecognizedSwitches.Add(inParse.Substring(startPart, (quotePos - startPart)));
                            }

                            startPart = quotePos + 1;
                        }

                        // Do NOT start at the whitespace 
                        if (quotePos + 1 >= inParse.Length)
                        {
                            break;
                        }
                        else
                        {
                            // Finish-up the whitespace stuff
                            i = quotePos + 1;
                            while (i < inParse.Length && Char.IsWhiteSpace(inParse[i]))
                            {
                                i++;
                                // startPart is advanced together with i so the next word starts
                                // after the whitespace.
                                startPart++;
                            }
                        }
                    }
                    else
                    {
                        i++;
                    }
            }

            // Trailing text with no whitespace after it is the last word and is added here.
            if (startPart < inParse.Length)
            {
                // add the last chunk, if any, to unrecognized
                unrecognizedSwitches.Add(inParse.Substring(startPart).Trim());
            }
        }

        /// <summary>
        /// Nested class used to contain the list of registered payoffs it manages the event that will be fired when a switch is encountered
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

            public void Fire(string commandSwitch, string[] parameters)
            {
                if (simpleSwitch != null)
                {
                    // Simple handlers receive only the first value, or an empty string when none
                    // was given.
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
