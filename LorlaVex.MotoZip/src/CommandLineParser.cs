using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LorlaVex.MotoZip
{
	public class CommandLineParser
	{
		private char[] switchTokens = new char[]{'-', '/'};
		private char[] listDelimiters = new char[]{','};

		private string commandLine;
		private string executablePath;
		private bool caseInsensitive;

		private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
		private List<string> unrecognizedSwitches = new List<string>();

		public CommandLineParser(string commandLine)
		{
			if (string.IsNullOrEmpty(commandLine))
				throw new ArgumentNullException(commandLine);

			this.commandLine = commandLine.Trim();
		}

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

		/// <summary>
		/// Gets <see cref="System.Collections.Generic.List&lt;String&gt;"></see> List of unrecognized switches.
		/// </summary>
		public List<string> UnrecognizedSwitches
		{
			get { return unrecognizedSwitches; }
		}

		public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
		{
			if (string.IsNullOrEmpty(commandSwitch))
				throw new ArgumentNullException("value");

			if (handler == null)
				throw new ArgumentNullException("handler");

			// Dictionary.Add throws on a duplicate switch name.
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

		public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
		{
			foreach (var commandSwitch in commandSwitches)
			{
				AddSwitch(commandSwitch, handler);
			}
		}

		public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
		{
			foreach (var commandSwitch in commandSwitches)
			{
				AddSwitch(commandSwitch, handler);
			}
		}

		public void Parse()
		{
			// the executable path must go first in the command line
			this.executablePath = string.Empty;

			string parse = this.commandLine;

			// A quoted executable path may contain spaces; it runs up to the closing quote.
			if (parse[0] == '"')
			{
				// the executable path is quoted - find the closing quote
				int closeQuote = parse.IndexOf('"', 1);

				if (closeQuote == -1)
					throw new InvalidOperationException("Unbalanced quotes detected on command line.");

				this.executablePath = parse.Substring(1, closeQuote - 1);
				// extract and remove the executable path from the string to parse
				parse = parse.Substring(closeQuote + 1);
			}
			else
			{
				// scan up to the first whitespace character
				int s = 0;

				while (s < this.commandLine.Length && !char.IsWhiteSpace(this.commandLine[s]))
					this.executablePath += this.commandLine[s++];

				// extract and remove the execuatble path from the string to parse
				parse = parse.Substring(this.executablePath.Length);
			}

			// scan to the first switch on the command line
			// this will skip any other arguments to the
			// executable
			int i = this.NextSwitchPosition(parse);

			// Text between the executable path and the first switch is ignored; with no switch at
			// all nothing fires.
			if (i != -1)
				parse = parse.Substring(i).Trim();
			else
				return;

			// now that we know the first switch is in the
			// parse string, move through it processing
			// each switch
			while (parse.Length > 0)
			{
				// find the next switch token (skipping this switch's own leading token(s),
				// as in "--x", which belong to the switch)
				// we move forward because if we did not it would keep returning the one
				// at index 0 as the next switch token
				int lead = parse.Length - parse.TrimStart(switchTokens).Length;
				int nextSwitch = this.NextSwitchPosition(parse.Substring(lead));

				if (nextSwitch >= 0)
					nextSwitch += lead - 1;

				// move through the parse string until we find the next switch
				// then move back a character to trim any empty spaces from
				// the switch
				string thisSwitch = parse;

				// nextSwitch is made relative to the text after the first token, so it stops one
				// character early in parse, at the whitespace before the next token. For
				// "-i a.zip -u" the token is at 8 of "i a.zip -u", and parse.Substring(0, 8) is
				// "-i a.zip".
				if (nextSwitch >= 0)
					thisSwitch = parse.Substring(0, nextSwitch).Trim();

				// find the first space character in thisSwitch
				int switchEnd = thisSwitch.Length;

				for (int s = 0; s < thisSwitch.Length; s++)
				{
					if (char.IsWhiteSpace(thisSwitch[s]))
					{
						switchEnd = s;
						break;
					}
				}

				if (switchEnd > 0)
				{
					bool recognized = false;
					RegexOptions options = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;

					// Drops the leading token character, so "-I" becomes "I"; handlers get the
					// switch as typed, whatever the case setting.
					string currentSwitch = thisSwitch.Substring(0, switchEnd).Substring(1);

					foreach (KeyValuePair<string, CommandLineParserEvent> commandSwitch in registeredSwitches)
					{
						// Each registered key is used as a regular expression anchored at both
						// ends. So "h" does not match "help", keys with regex metacharacters act
						// as patterns, and every key that matches fires its handler.
						if (Regex.IsMatch(currentSwitch, "^" + commandSwitch.Key + "$", options))
						{
							string switchParam = string.Empty;

							// The parameter is everything after the first whitespace, so spaces
							// inside a value survive; every double quote is removed.
							if (switchEnd < thisSwitch.Length)
								// remove all quotes from the string before processing
								switchParam = Regex.Replace(thisSwitch.Substring(switchEnd).Trim(), "\"", string.Empty);

							if (commandSwitch.Value.IsSimpleSwitch)
							{
								commandSwitch.Value.Fire(currentSwitch, new string[] { switchParam });
							}
							else
							{
								// List switches split on commas, drop empty items and trim each
								// one.
								string[] switchParams = switchParam.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);

								for (int i2 = 0; i2 < switchParams.Length; i2++)
									switchParams[i2] = switchParams[i2].Trim();

								commandSwitch.Value.Fire(currentSwitch, switchParams);
							}

							recognized = true;
						}
					}

					if (!recognized)
						unrecognizedSwitches.Add(thisSwitch);
				}

				// remove the processed switch from the input text
				parse = parse.Substring(thisSwitch.Length).Trim();
			}
		}

		/// <summary>
		/// A switch token counts only at the start or after whitespace, so the slash in "C:/dir" or
		/// the dash in "a-b" does not start a new switch.
		/// </summary>
		private int NextSwitchPosition(string inParse)
		{
			// find the next switch token
			int nextSwitch = -1;
			bool afterText = false;

			for (int i = 0; i < inParse.Length; i++)
			{
				// a switch token only counts at the start or after a white space character
				if (!afterText && Array.IndexOf<char>(switchTokens, inParse[i]) >= 0)
				{
					// this is where we stop with this switch
					// the parse string will be shortened right before this switch
					nextSwitch = i;
					break;
				}

				// A quoted section is skipped whole, so tokens inside quotes never count; an
				// unclosed quote throws out of Parse.
				if (inParse[i] == '"')
				{
					// find the close quote and move to the first position
					// after that quote
					int closeQuote = inParse.IndexOf('"', i + 1);

					if (closeQuote == -1)
						throw new InvalidOperationException("Unbalanced quotes detected on command line.");

					// if the quote was closed off at the end of the string
					// then our work is done
					if (closeQuote + 1 >= inParse.Length)
						break;

					// otherwise move to the first character after the closed quote
					i = closeQuote + 1;
				}

				afterText = !char.IsWhiteSpace(inParse[i]);
			}

			return nextSwitch;
		}

		/// <summary>
		/// Holds exactly one handler kind; IsSimpleSwitch decides how Parse splits the parameter.
		/// </summary>
		private class CommandLineParserEvent
		{
			private SimpleSwitchHandler simpleSwitch;
			private ListSwitchHandler listSwitch;

			public CommandLineParserEvent(SimpleSwitchHandler handler)
			{
				this.simpleSwitch = handler;
			}

			public CommandLineParserEvent(ListSwitchHandler handler)
			{
				this.listSwitch = handler;
			}

			public bool IsSimpleSwitch
			{
				get { return this.simpleSwitch != null; }
			}

			public bool IsListSwitch
			{
				get { return this.listSwitch != null; }
			}

			public void Fire(string commandSwitch, string[] parameters)
			{
				if (simpleSwitch != null)
				{
					// A simple handler gets only the first value, or an empty string.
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
