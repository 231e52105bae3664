using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix
{
  /// <summary>
  /// Splits one raw command line into an executable path and switches, and calls the handler
  /// registered for each switch it recognizes.
  /// </summary>
  public class CommandLineParser
  {
    private char[] switchTokens = new char[2] { '-', '/' };
    private char[] listDelimiters = new char[1] { ',' };
    private string commandLine;
    private string executablePath;
    /// <summary>
    /// Keys are regex patterns, anchored with ^ and $ when matched, so metacharacters in a switch
    /// name take effect; a duplicate key makes Add throw.
    /// </summary>
    private Dictionary<string, CommandLineParser.CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParser.CommandLineParserEvent>();
    private bool caseInsensitive;
    private List<string> unrecognizedSwitches = new List<string>();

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
        return this.caseInsensitive;
      }
      set
      {
        this.caseInsensitive = value;
      }
    }

    public List<string> UnrecognizedSwitches
    {
      get
      {
        return this.unrecognizedSwitches;
      }
    }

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
      this.registeredSwitches.Add(commandSwitch, new CommandLineParser.CommandLineParserEvent(handler));
    }

    public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
    {
      if (string.IsNullOrEmpty(commandSwitch))
        throw new ArgumentNullException("value");
      if (handler == null)
        throw new ArgumentNullException("handler");
      this.registeredSwitches.Add(commandSwitch, new CommandLineParser.CommandLineParserEvent(handler));
    }

    public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
    {
      foreach (string commandSwitch in commandSwitches)
        this.AddSwitch(commandSwitch, handler);
    }

    public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
    {
      foreach (string commandSwitch in commandSwitches)
        this.AddSwitch(commandSwitch, handler);
    }

    public void Parse()
    {
      // Reset here because the unquoted branch appends to this field one character at a time.
      this.executablePath = string.Empty;
      string str1 = this.commandLine;
      // A leading quote marks a quoted executable path that may contain spaces; the text after the
      // closing quote is what gets scanned for switches.
      if (str1[0] == '"')
      {
        int num = str1.IndexOf('"', 1);
        if (num == -1)
          throw new InvalidOperationException("Unbalanced quotes detected on command line.");
        this.executablePath = str1.Substring(1, num - 1);
        str1 = str1.Substring(num + 1);
      }
      else
      {
        // Scans the untrimmed field, while str1 gets cut by the collected length; both strings are
        // the same here, so the lengths agree.
        int index = 0;
        while (index < this.commandLine.Length && !char.IsWhiteSpace(this.commandLine[index]))
          this.executablePath += this.commandLine[index++];
        str1 = str1.Substring(this.executablePath.Length);
      }
      int num1 = this.NextSwitchPosition(str1);
      if (num1 != -1)
        str1 = str1.Substring(num1).Trim();
      else
        return;
      while (str1.Length > 0)
      {
        string str2 = str1;
        // The search starts past the leading token(s) of the current switch (as in "--x") so they are
        // not found again; the result is made relative to str1.Substring(1), one less than the true index.
        int lead = str1.Length - str1.TrimStart(this.switchTokens).Length;
        int num2 = this.NextSwitchPosition(str1.Substring(lead));
        if (num2 >= 0)
        {
          num2 += lead - 1;
          str2 = str1.Substring(0, num2).Trim();
        }
        // The switch name runs up to the first whitespace, and the rest is its argument text; for
        // "-padj 0x100,16,4" the name is "padj".
        int length = str2.Length;
        for (int index = 0; index < str2.Length; ++index)
        {
          if (char.IsWhiteSpace(str2[index]))
          {
            length = index;
            break;
          }
        }
        if (length > 0)
        {
          bool flag = false;
          RegexOptions options = !this.caseInsensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
          // Drops the leading switch token, so "-m" and "/m" both match the key "m".
          string input = str2.Substring(0, length).Substring(1);
          foreach (KeyValuePair<string, CommandLineParser.CommandLineParserEvent> registeredSwitch in this.registeredSwitches)
          {
            // Every registered pattern is tried, and each match fires, so one switch can trigger
            // more than one handler.
            if (Regex.IsMatch(input, "^" + registeredSwitch.Key + "$", options))
            {
              string originalString = string.Empty;
              if (length < str2.Length)
                originalString = Regex.Replace(str2.Substring(length).Trim(), "\"", string.Empty);
              if (registeredSwitch.Value.IsSimpleSwitch)
              {
                registeredSwitch.Value.Fire(input, new string[1]{ originalString });
              }
              else
              {
                // List switches split on commas with empty entries dropped, so "1,,2" gives two
                // values.
                string[] strArray = originalString.Split(this.listDelimiters, StringSplitOptions.RemoveEmptyEntries);
                for (int index = 0; index < strArray.Length; ++index)
                  strArray[index] = strArray[index].Trim();
                registeredSwitch.Value.Fire(input, strArray);
              }
              flag = true;
            }
          }
          if (!flag)
            this.unrecognizedSwitches.Add(str2);
        }
        // Advances by the chunk just handled; this string must begin where the next switch starts
        // or the loop would reprocess text.
        str1 = str1.Substring(str2.Length).Trim();
      }
    }

    /// <summary>
    /// Returns the index of the next switch token that starts a word, meaning it follows whitespace
    /// or the start of the string, or -1. Quoted spans are skipped so tokens inside quotes are
    /// ignored.
    /// </summary>
    private int NextSwitchPosition(string inParse)
    {
      int num1 = -1;
      bool flag = false;
      for (int index = 0; index < inParse.Length; ++index)
      {
        if (!flag && Array.IndexOf<char>(this.switchTokens, inParse[index]) >= 0)
        {
          num1 = index;
          break;
        }
        if (inParse[index] == '"')
        {
          int num2 = inParse.IndexOf('"', index + 1);
          if (num2 == -1)
            throw new InvalidOperationException("Unbalanced quotes detected on command line.");
          if (num2 + 1 >= inParse.Length)
            break;
          index = num2 + 1;
        }
        // The flag records whether the last character was not whitespace, so "a-b" does not split
        // at the dash.
        flag = !char.IsWhiteSpace(inParse[index]);
      }
      return num1;
    }

    /// <summary>
    /// Wraps either a simple or a list handler; exactly one of them is set by each constructor.
    /// </summary>
    private class CommandLineParserEvent
    {
      private SimpleSwitchHandler simpleSwitch;
      private ListSwitchHandler listSwitch;

      public bool IsSimpleSwitch
      {
        get
        {
          return this.simpleSwitch != null;
        }
      }

      public bool IsListSwitch
      {
        get
        {
          return this.listSwitch != null;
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
        if (this.simpleSwitch != null)
        {
          // A simple handler gets only the first parameter, or an empty string when none is given.
          if (parameters != null && parameters.Length > 0)
            this.simpleSwitch(commandSwitch, parameters[0]);
          else
            this.simpleSwitch(commandSwitch, string.Empty);
        }
        else
          this.listSwitch(commandSwitch, parameters);
      }
    }
  }
}
