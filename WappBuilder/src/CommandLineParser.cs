using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix
{
  /// <summary>
  /// Delegate for a simple command line switch handler
  /// </summary>
  /// <param name="commandSwitch">Represents the switch that was encountered</param>
  /// <param name="parameter">Represents the parameter to this switch</param>
  public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);


  /// <summary>
  /// Delegate for a list based command line switch handler
  /// </summary>
  /// <param name="commandSwitch">Represents the switch that was encountered</param>
  /// <param name="parameters">Represents an array of parameters to this switch</param>
  public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);


  /// <summary>
  /// Implements a command line parser that will fire events for each 
  /// recognized command line switch during the parse operation.
  /// </summary>
  public class CommandLineParser
  {
    #region Private members
    /// <summary>
    /// Trimmed in the constructor, so Parse can test the first character for an opening quote
    /// without skipping leading whitespace.
    /// </summary>
    private string commandLine;
    /// <summary>
    /// A character from this set starts a switch only at the start of the scanned text or right
    /// after whitespace.
    /// </summary>
    private char[] switchTokens = {'-', '/'};
    private char[] listDelimiters = {','};
    /// <summary>
    /// Keys are used as regular expression patterns anchored at both ends, so a key with regex
    /// metacharacters can match more than one literal switch.
    /// </summary>
    private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
    private string executablePath;
    private bool caseInsensitive;
    /// <summary>
    /// Holds the whole switch text, token and parameters included, for every switch no key matched;
    /// it is never cleared between Parse calls.
    /// </summary>
    private List<string> unrecognizedSwitches = new List<string>();

    /// <summary>
    /// Represents a container for events related to 
    /// registered command switches.
    /// </summary>
    private class CommandLineParserEvent
    {
      private SimpleSwitchHandler simpleSwitch;
      private ListSwitchHandler listSwitch;

      /// <summary>
      /// Gets whether this is a simple switch or a list switch.
      /// </summary>
      public bool IsSimpleSwitch
      {
        get { return (simpleSwitch != null); }
      }

      
      /// <summary>
      /// Gets whether this is a simple switch or a list switch.
      /// </summary>
      public bool IsListSwitch
      {
        get { return listSwitch != null; }
      }


      /// <summary>
      /// Constructs a CommandLineParserEvent for a simple switch.
      /// </summary>
      /// <param name="handler">The method handler to fire on encountering this switch.</param>
      public CommandLineParserEvent(SimpleSwitchHandler handler)
      {
        this.simpleSwitch = handler;
      }


      /// <summary>
      /// Constructs a CommandLineParserEvent for a list switch.
      /// </summary>
      /// <param name="handler">The method handler to fire on encountering this switch.</param>
      public CommandLineParserEvent(ListSwitchHandler handler)
      {
        this.listSwitch = handler;
      }


      /// <summary>
      /// Fires this event.
      /// </summary>
      /// <param name="commandSwitch">The command switch to fire</param>
      /// <param name="parameters">The string of parameters, entirely unparsed.</param>
      public void Fire(string commandSwitch, String[] parameters)
      {
        // A simple switch gets only the first parameter, or an empty string when none was passed.
        if(simpleSwitch != null)
        {
          if(parameters != null && parameters.Length > 0)
            simpleSwitch(commandSwitch, parameters[0]);
          else
            simpleSwitch(commandSwitch, string.Empty);
        }
        else
          listSwitch(commandSwitch, parameters);
      }
    }
    #endregion



    #region Public Properties

    /// <summary>
    /// Gets or sets the switch tokens. Defaults to '-' and '/'.
    /// </summary>
    public char[] SwitchTokens
    {
      get { return switchTokens; }
      set { switchTokens = value; }
    }


    /// <summary>
    /// Gets or sets the command line to parse.
    /// </summary>
    public string CommandLine
    {
      get { return commandLine; }
      set { commandLine = value; }
    }


    /// <summary>
    /// Gets or sets the executable path to the current process.
    /// </summary>
    public string ExecutablePath
    {
      get { return executablePath; }
      set { executablePath = value; }
    }


    /// <summary>
    /// Gets or sets whether command line switches are to be 
    /// treated as case-insensitive or case-sensitive.
    /// </summary>
    public bool CaseInsensitive
    {
      get { return caseInsensitive;  }
      set { caseInsensitive = value; }
    }


    /// <summary>
    /// Gets the collection of unrecognized switches.
    /// </summary>
    public List<string> UnrecognizedSwitches
    {
      get { return unrecognizedSwitches; }
    }
    #endregion



    #region Ctor, methods
    /// <summary>
    /// Constructs a CommandLineParser object form the supplied command line.
    /// </summary>
    /// <param name="commandLine">The command line to parse.</param>
    public CommandLineParser(string commandLine)
    {
      if (string.IsNullOrEmpty(commandLine))
        throw new ArgumentNullException("commandLine");

      // Throws for null or empty input, so Parse can always read the first character.
      this.commandLine = commandLine.Trim();
    }


    /// <summary>
    /// Registers a command switch, including a handler for processing.
    /// </summary>
    /// <param name="commandSwitch">The switch to look for.</param>
    /// <param name="handler">
    /// The handler to fire when this switch is encountered.
    /// </param>
    public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
    {
      if(string.IsNullOrEmpty(commandSwitch))
        throw new ArgumentNullException("value");

      if (handler == null)
        throw new ArgumentNullException("handler");

      // Dictionary.Add throws ArgumentException when the same switch is registered twice.
      registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
    }


    /// <summary>
    /// Registers a command switch, including a handler for processing.
    /// </summary>
    /// <param name="commandSwitch">The switch to look for.</param>
    /// <param name="handler">
    /// The handler to fire when this switch is encountered.
    /// </param>
    public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
    {
      if (string.IsNullOrEmpty(commandSwitch))
        throw new ArgumentNullException("value");

      if (handler == null)
        throw new ArgumentNullException("handler");

      registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
    }


    /// <summary>
    /// Registers a set of switches with a common handler.
    /// </summary>
    /// <param name="commandSwitches">The set of switches to add for a common handler.</param>
    /// <param name="handler">The handler to fire when any of these commands are encountered.</param>
    public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
    {
      foreach(string cmdSwitch in commandSwitches)
      {
        AddSwitch(cmdSwitch, handler);
      }
    }


    /// <summary>
    /// Registers a set of switches with a common handler.
    /// </summary>
    /// <param name="commandSwitches">The set of switches to add for a common handler.</param>
    /// <param name="handler">The handler to fire when any of these commands are encountered.</param>
    public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
    {
      foreach (string cmdSwitch in commandSwitches)
      {
        AddSwitch(cmdSwitch, handler);
      }
    }


    /// <summary>
    /// Parses the command line.
    /// </summary>
    public void Parse()
    {
      // Everything up to the first whitespace, or between the opening quotes, is the program path
      // rather than a switch.
      executablePath = string.Empty;
      string workingCommandLine = commandLine;
      int switchStartPos, switchEndPos;

      // did starting executable have quotes?
      if (workingCommandLine[0] == '"')
      {
        // A quoted program path must be closed, otherwise the rest of the line cannot be split
        // reliably.
        if ((switchStartPos = workingCommandLine.IndexOf('"', 1)) == -1)
          throw new System.InvalidOperationException("Unbalanced quotes detected on command line.");
        executablePath = workingCommandLine.Substring(1, switchStartPos - 1);
        workingCommandLine = workingCommandLine.Substring(switchStartPos + 1);
      }
      else
      {
        // just go until whitespace
        switchStartPos = 0;
        while (switchStartPos < commandLine.Length &&
          !char.IsWhiteSpace(commandLine[switchStartPos]))
          executablePath += commandLine[switchStartPos++];
        // The loop reads commandLine, which at this point still equals workingCommandLine, so the
        // lengths line up.
        workingCommandLine = workingCommandLine.Substring(executablePath.Length);
      }

      // With no switch token after the program path, no handler runs and UnrecognizedSwitches
      // stays unchanged.
      if((switchStartPos = NextSwitchPosition(workingCommandLine)) == -1)
        return;

      // Process each switch...
      workingCommandLine = workingCommandLine.Substring(switchStartPos).Trim();
      while(workingCommandLine.Length > 0)
      {
        // find next switch, which is delimited by tokens and whitespace
        string switchString = workingCommandLine;
        // The search starts after the current switch's own tokens (both of them in "--x") so they
        // are not found again; the text before the next token becomes this switch plus its
        // parameters.
        int lead = workingCommandLine.Length - workingCommandLine.TrimStart(switchTokens).Length;
        if((switchEndPos = NextSwitchPosition(workingCommandLine.Substring(lead))) >= 0)
          switchString = workingCommandLine.Substring(0, switchEndPos + lead - 1).Trim();

        // Scan to first whitespace...
        int parametersStartPos = switchString.Length;
        for(int i = 0; i < switchString.Length; i++)
        {
          if(char.IsWhiteSpace(switchString[i]))
          {
            parametersStartPos = i;
            break;
          }
        }

        // we have isolated the switch and parameters
        if(parametersStartPos > 0)		// switches are min, -x = 2 length
        {
          bool switchRecognized = false;

          RegexOptions options = RegexOptions.None;
          if(caseInsensitive)
            options |= RegexOptions.IgnoreCase;

          // Drops the leading token, so "-sid" is matched against the keys as "sid".
          string cmdSwitch = switchString.Substring(0, parametersStartPos).Substring(1);	
          // Every matching key fires, so overlapping patterns can run several handlers for one
          // switch.
          foreach(KeyValuePair<string, CommandLineParserEvent> kvp in registeredSwitches)
          {
            if(!Regex.IsMatch(cmdSwitch, "^" + kvp.Key + "$", options))
              continue;

            // Fire
            string parameters = string.Empty;
            if(parametersStartPos < switchString.Length)
              parameters = Regex.Replace(switchString.Substring(parametersStartPos).Trim(), "\"", string.Empty);

            if(kvp.Value.IsSimpleSwitch)
              kvp.Value.Fire(cmdSwitch, new string[] { parameters } );
            else
            {
              // Commas split list parameters and empty entries are dropped, so "a.sr,,b.sr" yields
              // two paths.
              string[] paramList = parameters.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);
              for(int i = 0; i < paramList.Length; i++)
                paramList[i] = paramList[i].Trim();

              kvp.Value.Fire(cmdSwitch, paramList);
            }

            switchRecognized = true;
          }

          if(!switchRecognized)
            unrecognizedSwitches.Add(switchString);
        }

        // Move to next switch...
        workingCommandLine = workingCommandLine.Substring(switchString.Length).Trim();
      }
    }


    /// <summary>
    /// This method finds the next switch token position in a command line.  It accounts
    /// for switch tokens found embedded in relative path to files, e.g:
    ///  /FOO:C:/Bar/baz
    /// </summary>
    /// <param name="inParse">The string to test for a switch.</param>
    /// <returns>-1 if there are no more switches, otherwise the position of the switch.</returns>
    private int NextSwitchPosition(string inParse)
    {
      int result = -1;
      bool lastCharWhiteSpace = false;
      
      for(int i = 0; i < inParse.Length; i++)
      {
        // A token right after a non-whitespace character is part of a value, such as the slashes
        // in C:/Bar/baz, and is not a switch.
        if(!lastCharWhiteSpace && Array.IndexOf(switchTokens, inParse[i]) >= 0)
        {
          result = i;
          return result;
        }

        // quotes are used to cover relative paths etc... we have encountered 
        // a literal parameter, scan to the next matching quote if we can find it...
        if(inParse[i] == '\"')
        {
          // Quoted text is skipped as a whole, so tokens inside quotes never start a switch.
          int closeQuotePos = inParse.IndexOf('\"', i + 1);
          if (closeQuotePos == -1)
            throw new System.InvalidOperationException("Unbalanced quotes detected on command line.");

          // A closing quote at the very end leaves nothing to scan after it.
          if(closeQuotePos + 1 >= inParse.Length )
            return result;

          i = closeQuotePos + 1;
        }
        // The flag is true after a non-whitespace character, which blocks the token test for the
        // next character.
        lastCharWhiteSpace = !char.IsWhiteSpace(inParse[i]);
      }

      return result;
    }
    #endregion



  }

}
