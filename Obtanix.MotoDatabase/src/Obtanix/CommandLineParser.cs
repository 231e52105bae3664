/*
 * Splits one command-line string into an executable path and a series of switch segments, then
 * passes each segment to handlers registered by pattern. Callers register handlers with AddSwitch
 * or AddSwitches, may set SwitchTokens and CaseInsensitive, then call Parse. Parse uses
 * NextSwitchPosition to find where each switch starts, stepping over quoted text, and hands the
 * text after the switch name to a CommandLineParserEvent, which calls a single-string or a list
 * handler. Segments whose name matches no pattern are kept in UnrecognizedSwitches.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Obtanix
{
	public class CommandLineParser
	{
		public char[] SwitchTokens {
			get { return switchTokens; }
			set { switchTokens = value; }
		}

		/// <summary>
		/// Characters that start a switch; they count only at the start of the text or after
		/// whitespace, so the hyphen in a-b does not start a switch.
		/// </summary>
		private char[] switchTokens = { '-', '/' };
		private char[] listDelimiters = { ',' };
		private string commandLine;

		public string CommandLine {
			get { return commandLine; }
			set { commandLine = value; }
		}

		private string executablePath;

		public string ExecutablePath {
			get { return executablePath; }
			set { executablePath = value; }
		}

		private bool caseInsensitive;

		public bool CaseInsensitive {
			get { return caseInsensitive; }
			set { caseInsensitive = value; }
		}

		/// <summary>
		/// Keys act as regular expression patterns anchored at both ends, so a key such as m|model
		/// covers two names; the dictionary itself compares keys as plain, case-sensitive strings.
		/// </summary>
		private Dictionary<string, CommandLineParserEvent> registeredSwitches = new Dictionary<string, CommandLineParserEvent>();
		/// <summary>
		/// Each entry is the whole segment, name and parameters; Parse appends here and never
		/// clears the list, so repeated calls accumulate entries.
		/// </summary>
		private List<string> unrecognizedSwitches = new List<string>();

		public List<string> UnrecognizedSwitches {
			get { return unrecognizedSwitches; }
		}
		
		public void AddSwitch(string commandSwitch, SimpleSwitchHandler handler)
		{
			if (string.IsNullOrEmpty(commandSwitch)) {
				throw new ArgumentNullException("value");
			}
			if (handler == null) {
				throw new ArgumentNullException("handler");
			}

			// Dictionary.Add throws ArgumentException if the same key string was already
			// registered with either handler kind.
			registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
		}
		
		public void AddSwitch(string commandSwitch, ListSwitchHandler handler)
		{
			if (string.IsNullOrEmpty(commandSwitch)) {
				throw new ArgumentNullException("value");
			}
			if (handler == null) {
				throw new ArgumentNullException("handler");
			}

			registeredSwitches.Add(commandSwitch, new CommandLineParserEvent(handler));
		}

		/// <summary>
		/// Registers each switch value in the provided list with
		/// the signature of a simple switch handler
		/// </summary>
		/// <param name="commandSwitches"></param>
		/// <param name="handler"></param>
		public void AddSwitches(IEnumerable<string> commandSwitches, SimpleSwitchHandler handler) {
			foreach (string commandSwitch in commandSwitches) {
				AddSwitch(commandSwitch, handler);
			}
		}

		/// <summary>
		/// Registers each switch value in the provided list with
		/// the signature of a list switch handler
		/// </summary>
		/// <param name="commandSwitches"></param>
		/// <param name="handler"></param>
		public void AddSwitches(IEnumerable<string> commandSwitches, ListSwitchHandler handler) {
			foreach (string commandSwitch in commandSwitches) {
				AddSwitch(commandSwitch, handler);
			}
		}

		public CommandLineParser(string commandLine)
		{
			if (string.IsNullOrEmpty(commandLine)) {
				throw new ArgumentNullException(commandLine);
			}

			this.commandLine = commandLine.Trim();
		}

		public void Parse()
		{
			executablePath = string.Empty;

			string inParse = commandLine;

			// A quoted executable path ends at the next quote, and the search for switches starts
			// right after that quote.
			if (inParse[0] == '"') {
				int end = inParse.IndexOf('"', 1);
				if (end == -1) {
					throw new InvalidOperationException("Unbalanced quotes detected on command line.");
				}
				executablePath = inParse.Substring(1, end - 1);
				inParse = inParse.Substring(end + 1);
			}
			else { 
				// Without quotes the path runs up to the first whitespace, so app.exe -m x gives
				// app.exe and leaves " -m x".
				for (int i = 0; i < commandLine.Length; ++i) {
					if (char.IsWhiteSpace(commandLine[i])) { 
						break;
					}

					executablePath += commandLine[i];
				}

				inParse = inParse.Substring(executablePath.Length);
			}

			int nextSwitch = NextSwitchPosition(inParse);
			// A command line with no token after whitespace sets only the executable path.
			if (nextSwitch == -1) {
				return;
			}

			inParse = inParse.Substring(nextSwitch).Trim();
			
			while (inParse.Length > 0) {
				string segment = inParse;

				// The search starts past the token(s) that begin the current segment (as in "--x"),
				// so they are not found again; the offset is then made one short, so the segment
				// ends just before the next token's preceding whitespace, which Trim removes.
				int lead = inParse.Length - inParse.TrimStart(switchTokens).Length;
				// For "-m a.xml -o out", lead is 1, the next token is found at 8 in "m a.xml -o
				// out", nextStart becomes 8 and the segment is "-m a.xml".
				int nextStart = NextSwitchPosition(inParse.Substring(lead));
				if (nextStart >= 0) {
					nextStart += lead - 1;
					segment = inParse.Substring(0, nextStart).Trim();
				}

				int switchIndex = segment.Length;

				// Determine end of switch name
				for (int i = 0; i < segment.Length; ++i) {
					if (char.IsWhiteSpace(segment[i])) {
						switchIndex = i;
						break;
					}
				}

				if (switchIndex > 0) {
					bool recognized = false;
					RegexOptions options = caseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None;
					// Drops exactly one leading token character, so "--x" yields the name "-x" and
					// "-m" yields "m".
					string commandSwitch = segment.Substring(0, switchIndex).Substring(1);

					// Try to match the registered switches
					foreach (KeyValuePair<string, CommandLineParserEvent> parserEvent in registeredSwitches) {
						MatchCollection matches = Regex.Matches(commandSwitch, "^" + parserEvent.Key + "$", options);
						if (matches.Count > 0) {
							string switchParameters = string.Empty;

							if (switchIndex < segment.Length) {
								// Parameters are the text after the first whitespace with every
								// double quote removed.
								switchParameters = Regex.Replace(
										segment.Substring(switchIndex).Trim(), @"""", string.Empty);
							}

							if (parserEvent.Value.IsSimpleSwitch) {
								parserEvent.Value.Fire(commandSwitch, new string[] { switchParameters });
							}
							else if (parserEvent.Value.IsListSwitch) { 
								// For "a.c,,b.c" this gives a.c and b.c; a piece holding only
								// spaces is not dropped but becomes an empty string after the
								// trim.
								string[] parameters = switchParameters.Split(listDelimiters, StringSplitOptions.RemoveEmptyEntries);
								for (int i = 0; i < parameters.Length; ++i) {
									parameters[i] = parameters[i].Trim();
								}
								parserEvent.Value.Fire(commandSwitch, parameters);
							}

							recognized = true;
						}
					}

					// Add to unrecognized switches, otherwise
					if (!recognized) {
						unrecognizedSwitches.Add(segment);
					}
				}

				// The segment was taken from the front of inParse, so this removes it along with
				// the whitespace before the next switch.
				inParse = inParse.Substring(segment.Length).Trim();
			}
		}

		/// <summary>
		/// Returns the index of the first token at the start or after whitespace, or -1; quoted
		/// spans are stepped over, so tokens inside quotes are ignored, and an unmatched quote
		/// throws InvalidOperationException.
		/// </summary>
		private int NextSwitchPosition(string inParse)
		{
			int switchPosition = -1;
			bool lastWasWhiteSpace = true;

			// Seek to end of command line
			for (int i = 0; i < inParse.Length; ++i) {				
				if (lastWasWhiteSpace && Array.IndexOf(switchTokens, inParse[i]) >= 0) {
					switchPosition = i;
					break;
				}
				else if (inParse[i] == '"') {
					int end = inParse.IndexOf('"', i + 1);
					if (end == -1) {
						throw new InvalidOperationException("Unbalanced quotes detected on command line.");
					}

					if (end + 1 >= inParse.Length) {
						break;
					}

					// Jumps to the character after the closing quote; that character is never
					// tested as a token, but whether it is whitespace decides if the next one can
					// be.
					i = end + 1;
				}

				lastWasWhiteSpace = char.IsWhiteSpace(inParse[i]);
			}

			return switchPosition;
		}

		/// <summary>
		/// Wraps one of the two handler kinds, chosen by the constructor used.
		/// </summary>
		private class CommandLineParserEvent 
		{
			private SimpleSwitchHandler simpleSwitch;

			public bool IsSimpleSwitch {
				get { return simpleSwitch != null; }
			}

			private ListSwitchHandler listSwitch;

			public bool IsListSwitch {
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
			/// A simple handler gets only the first parameter, or an empty string when there is
			/// none; a list handler gets the array as given.
			/// </summary>
			public void Fire(string commandSwitch, string[] parameters)
			{
				if (simpleSwitch != null) {
					if (parameters != null && parameters.Length > 0) {
						simpleSwitch(commandSwitch, parameters[0]);
					}
					else {
						simpleSwitch(commandSwitch, string.Empty);
					}
				}
				else {
					listSwitch(commandSwitch, parameters);
				}
			}
		}
	}
}
