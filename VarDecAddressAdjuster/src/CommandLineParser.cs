/*
 * Splits a raw command-line string into an executable path and a series of switches, and calls a
 * handler registered for each switch name. Callers register handlers with AddSwitch or
 * AddSwitches, set options such as CaseInsensitive, then call Parse. Parse first removes the
 * executable path, either quoted or up to the first whitespace, and then walks the rest one switch
 * at a time. NextSwitchPosition finds where each switch ends by locating the next switch token
 * that begins a word outside quotes. Switch names are matched as anchored regular expressions
 * against the registrations, and the text of switches that match none is collected in
 * UnrecognizedSwitches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix
{
  public class CommandLineParser
  {
    /// <summary>
    /// A character from this set starts a switch only at the start of the text or right after
    /// whitespace, as NextSwitchPosition checks.
    /// </summary>
    private char[] switchTokens = new char[2] { '-', '/' };
    private char[] listDelimiters = new char[1] { ',' };
    private string commandLine;
    private string executablePath;
    /// <summary>
    /// Keys are regular expression patterns, which Parse anchors at both ends; Dictionary.Add
    /// throws if the same key is registered twice.
    /// </summary>
    private Dictionary<string, CommandLineParser.CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParser.CommandLineParserEvent>();
    private bool caseInsensitive;
    /// <summary>
    /// Receives the full text, arguments included, of each switch whose name matched no
    /// registration; Parse appends to it and never clears it.
    /// </summary>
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
      // Trimmed so Parse can read the executable path starting from the first character.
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

    /// <summary>
    /// Registers the same handler under each name, so a duplicate name stops the loop partway with
    /// the earlier names already added.
    /// </summary>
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
      // Example: for the line "C:\a b\x.exe" -m f the path is C:\a b\x.exe and the remaining text
      // is " -m f".
      this.executablePath = string.Empty;
      string remaining = this.commandLine;
      if (remaining[0] == '"')
      {
        int closingQuote = remaining.IndexOf('"', 1);
        if (closingQuote == -1)
          throw new InvalidOperationException("Unbalanced quotes detected on command line.");
        this.executablePath = remaining.Substring(1, closingQuote - 1);
        remaining = remaining.Substring(closingQuote + 1);
      }
      else
      {
        // Scans the untrimmed field, while remaining gets cut by the collected length; both strings
        // are the same here, so the lengths agree.
        int index = 0;
        while (index < this.commandLine.Length && !char.IsWhiteSpace(this.commandLine[index]))
          this.executablePath += this.commandLine[index++];
        remaining = remaining.Substring(this.executablePath.Length);
      }
      // Text before the first switch is dropped; with no switch at all, Parse returns without
      // calling any handler.
      int firstSwitch = this.NextSwitchPosition(remaining);
      if (firstSwitch != -1)
        remaining = remaining.Substring(firstSwitch).Trim();
      else
        return;
      while (remaining.Length > 0)
      {
        string switchText = remaining;
        // The search starts past the leading token(s) of the current switch (as in "--x") so they are
        // not found again; the result is made relative to remaining.Substring(1), one less than the true index.
        int lead = remaining.Length - remaining.TrimStart(this.switchTokens).Length;
        int nextSwitch = this.NextSwitchPosition(remaining.Substring(lead));
        if (nextSwitch >= 0)
        {
          nextSwitch += lead - 1;
          switchText = remaining.Substring(0, nextSwitch).Trim();
        }
        // The switch name runs up to the first whitespace, and everything after it is the
        // argument.
        int nameLength = switchText.Length;
        for (int index = 0; index < switchText.Length; ++index)
        {
          if (char.IsWhiteSpace(switchText[index]))
          {
            nameLength = index;
            break;
          }
        }
        if (nameLength > 0)
        {
          bool matched = false;
          RegexOptions options = !this.caseInsensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
          // Only one leading token is removed, so "--x" yields the name "-x".
          string switchName = switchText.Substring(0, nameLength).Substring(1);
          // The loop does not stop at the first match: every registration whose pattern matches
          // fires, each with the same argument.
          foreach (KeyValuePair<string, CommandLineParser.CommandLineParserEvent> registeredSwitch in this.registeredSwitches)
          {
            if (Regex.IsMatch(switchName, "^" + registeredSwitch.Key + "$", options))
            {
              string argument = string.Empty;
              if (nameLength < switchText.Length)
                argument = Regex.Replace(switchText.Substring(nameLength).Trim(), "\"", string.Empty);
              if (registeredSwitch.Value.IsSimpleSwitch)
              {
                registeredSwitch.Value.Fire(switchName, new string[1]{ argument });
              }
              else
              {
                // Example: the argument "0x1000, 0x100 ,,0x20" becomes the three values 0x1000,
                // 0x100 and 0x20, because empty entries are dropped and each value is trimmed.
                string[] values = argument.Split(this.listDelimiters, StringSplitOptions.RemoveEmptyEntries);
                for (int index = 0; index < values.Length; ++index)
                  values[index] = values[index].Trim();
                registeredSwitch.Value.Fire(switchName, values);
              }
              matched = true;
            }
          }
          if (!matched)
            this.unrecognizedSwitches.Add(switchText);
        }
        // Consumes the switch just handled; switchText starts at the first character of remaining,
        // so its length is the right cut.
        remaining = remaining.Substring(switchText.Length).Trim();
      }
    }

    /// <summary>
    /// Returns the index in inParse of the first switch token that sits at the start or right after
    /// whitespace, skipping quoted spans, or -1 if there is none; a quote with no closing partner
    /// throws.
    /// </summary>
    private int NextSwitchPosition(string inParse)
    {
      int position = -1;
      bool afterNonWhiteSpace = false;
      for (int index = 0; index < inParse.Length; ++index)
      {
        if (!afterNonWhiteSpace && Array.IndexOf<char>(this.switchTokens, inParse[index]) >= 0)
        {
          position = index;
          break;
        }
        if (inParse[index] == '"')
        {
          int closingQuote = inParse.IndexOf('"', index + 1);
          if (closingQuote == -1)
            throw new InvalidOperationException("Unbalanced quotes detected on command line.");
          // A closing quote at the end of the text leaves nothing to scan, so the search ends with
          // -1.
          if (closingQuote + 1 >= inParse.Length)
            break;
          index = closingQuote + 1;
        }
        // Records whether the last character was not whitespace, so "a-b" does not split at the
        // dash.
        afterNonWhiteSpace = !char.IsWhiteSpace(inParse[index]);
      }
      return position;
    }

    /// <summary>
    /// Wraps exactly one of the two handler kinds; each constructor sets one field, so
    /// IsSimpleSwitch and IsListSwitch are never both true.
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

      /// <summary>
      /// Simple handlers get only the first parameter, or an empty string when none is given; list
      /// handlers get the whole array.
      /// </summary>
      public void Fire(string commandSwitch, string[] parameters)
      {
        if (this.simpleSwitch != null)
        {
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
