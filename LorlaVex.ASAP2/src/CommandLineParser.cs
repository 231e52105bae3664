/*
 * Splits one command-line string into the executable path and the switch tokens, then hands each
 * token's value to the handlers registered for it. Switches must be registered with AddSwitch or
 * AddSwitches before Parse runs. Each is keyed by a regular expression matched against the whole
 * switch name; a simple handler gets the value text as one string, and a list handler gets it
 * split at commas. Parse finds token boundaries with NextSwitchPosition, which accepts a switch
 * character only at the start of a word and outside quotes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LorlaVex
{
	public class CommandLineParser
	{
		/// <summary>
		/// Either character can start a switch, but only the first one is stripped from the name
		/// passed to handlers.
		/// </summary>
		char[] switchTokens = { '-', '/' };
		char[] listDelimiters = { ',' };
		public char[] SwitchTokens
		{
			get { return switchTokens; }
			set { switchTokens = value; }
		}

		string commandLine;
		public string CommandLine
		{
			get { return commandLine; }
			set { commandLine = value; }
		}

		string executablePath;
		public string ExecutablePath
		{
			get { return executablePath; }
			set { executablePath = value; }
		}

		bool caseInsensitive;
		public bool CaseInsensitive
		{
			get { return caseInsensitive; }
			set { caseInsensitive = value; }
		}

		/// <summary>
		/// Keys are regular expression patterns, and Dictionary.Add throws if the same key is
		/// registered twice.
		/// </summary>
		Dictionary<String, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
		/// <summary>
		/// Filled by Parse and never cleared, so entries build up across repeated Parse calls.
		/// </summary>
		List<string> unrecognizedSwitches = new List<string>();
		public List<string> UnrecognizedSwitches
		{
			get { return unrecognizedSwitches; }
		}

		public CommandLineParser(string commandLine)
		{
			if (String.IsNullOrEmpty(commandLine))
			{
				throw new ArgumentNullException(commandLine);
			}

			// The string is non-empty after the check above, so Parse can read inParse[0];
			// trimming makes that character the first real one.
			this.commandLine = commandLine.Trim();
		}

		public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
		{
			if (String.IsNullOrEmpty(commandSwitch))
			{
				throw new ArgumentNullException("value");
			}
			else if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			else
			{
				registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
			}
		}

		public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
		{
			if (String.IsNullOrEmpty(commandSwitch))
			{
				throw new ArgumentNullException("value");
			}
			else if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			else
			{
				registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
			}
		}

		public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler)
		{
			foreach (string cs in commandSwitches)
			{
				AddSwitch(cs, handler);
			}
		}

		public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler)
		{
			foreach (string cs in commandSwitches)
			{
				AddSwitch(cs, handler);
			}
		}

		public void Parse()
		{
			executablePath = string.Empty;
			string inParse = commandLine;

			if (inParse[0] == '"')
			{
				// Quoted path, scan to end of path
				int quotePos = inParse.IndexOf('"', 1);
				if (quotePos == -1)
				{
					throw new InvalidOperationException("Unbalanced quotes detected on command line.");
				}
				else
				{
					// Retrive executable path minus the quotes
					executablePath = inParse.Substring(1, quotePos - 1);
				}

				// Clip executable path info
				inParse = inParse.Substring(quotePos + 1);
			}
			else
			{
				// Scan to first whitespace char
				int i = 0;
				// Reads commandLine, which equals inParse at this point. For example, "app.exe -v"
				// yields the path "app.exe".
				while (i < commandLine.Length && !Char.IsWhiteSpace(commandLine[i]))
				{
					executablePath += commandLine[i++];
				}

				// Clip executable path info
				inParse = inParse.Substring(executablePath.Length);
			}

			// Find next switch character
			int switchPosition = NextSwitchPosition(inParse);
			if (switchPosition == -1)
			{
				// There are no switch characters, yay!
				return;
			}
			else
			{
				// Clip parameter information
				inParse = inParse.Substring(switchPosition).Trim();
			}

			do
			{
				string token = inParse;
				// Searches past the switch characters that start the token (one in "-x", two in
				// "--x") so they are not found again. The index is made one short of the next
				// switch's real position.
				int lead = inParse.Length - inParse.TrimStart(switchTokens).Length;
				int nextSwitch = NextSwitchPosition(inParse.Substring(lead));
				if (nextSwitch >= 0)
				{
					// For "-o a.txt -v", lead is 1 and the search in "o a.txt -v" finds 8, so
					// nextSwitch stays 8 and the token becomes "-o a.txt".
					nextSwitch += lead - 1;
					token = inParse.Substring(0, nextSwitch).Trim();
				}

				// Have token, evaluate against registered switches
				int endOfCommandSwitch = token.Length;
				for (int i = 0; i < token.Length; i++)
				{
					if (Char.IsWhiteSpace(token[i]))
					{
						endOfCommandSwitch = i;
						break;
					}
				}

				if (endOfCommandSwitch > 0)
				{
					bool switchHandled = false;
					RegexOptions options = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;
					// Substring(1) strips one switch character: "-out" gives "out", and "--out"
					// gives "-out".
					string commandSwitch = token.Substring(0, endOfCommandSwitch).Substring(1);

					foreach (var kvp in registeredSwitches)
					{
						// Every matching key fires, not only the first, and each key is used as a
						// pattern; for example, the key "o(ut)?" matches both "o" and "out".
						if (Regex.IsMatch(commandSwitch, "^" + kvp.Key + "$", options))
						{
							string inSwitchParse = string.Empty;
							if (endOfCommandSwitch < token.Length)
							{
								// All double quotes in the value are removed, so a quoted "a b"
								// reaches the handler as a b.
								inSwitchParse = Regex.Replace(token.Substring(endOfCommandSwitch).Trim(), "\"", string.Empty);
							}

							// hit call handler
							if (kvp.Value.IsSimpleSwitch)
							{
								// simple switch
								kvp.Value.Fire(commandSwitch, new string[] { inSwitchParse });
							}
							else
							{
								// list switch
								string[] values = inSwitchParse.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);

								// Empty pieces are dropped before trimming, so "a, ,b" becomes
								// "a", "" and "b".
								for (int i = 0; i < values.Length; i++)
								{
									values[i] = values[i].Trim();
								}

								kvp.Value.Fire(commandSwitch, values);
							}

							switchHandled = true;
						}
					}

					// Check for unknown switch
					if (!switchHandled)
					{
						// Records the whole token, including the switch character and the value.
						unrecognizedSwitches.Add(token);
					}
				}

				// Clip off that one
				inParse = inParse.Substring(token.Length).Trim();
			} while (inParse.Length > 0);
		}

		private int NextSwitchPosition(string inParse)
		{
			int nextSwitchPosition = -1;
			// Starts as false so that a switch character at index 0 counts. In "a-b -c", only the
			// - at index 4 qualifies.
			bool afterNonWhiteSpace = false;

			for (int i = 0; i < inParse.Length; i++)
			{
				// first non-whitespace character outside of a quoted region
				if (!afterNonWhiteSpace && Array.IndexOf<char>(switchTokens, inParse[i]) >= 0)
				{
					nextSwitchPosition = i;
					break;
				}

				// skip quoted regions
				if (inParse[i] == '"')
				{
					int quotePos = inParse.IndexOf('"', i + 1);
					if (quotePos == -1)
					{
						throw new InvalidOperationException("Unbalanced quotes detected on command line.");
					}
					else if (quotePos + 1 >= inParse.Length)
					{
						// quote at end of line, bail out
						break;
					}
					else
					{
						// Jumps to the character right after the closing quote, and the whitespace
						// test below runs on that character. So in "\"a\"-b" the - is skipped,
						// while in "\"a\" -b" it is found.
						i = quotePos + 1;
					}
				}

				// track whether or not the current parsed character is whitespace
				afterNonWhiteSpace = !Char.IsWhiteSpace(inParse[i]);
			}

			return nextSwitchPosition;
		}

		private class CommandLineParserEvent
		{
			SimpleSwitchHandler simpleSwitch = null;
			ListSwitchHandler listSwitch = null;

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
			/// A simple handler receives only the first parameter, or an empty string when there is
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
					listSwitch(commandSwitch, parameters);
			}
		}
	}
}
