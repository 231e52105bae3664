// Stand-in for part of the DynaZip .NET component (a commercial Windows zip library that no
// registry serves): the path and wildcard rules that CDZipSNET and CDUnZipSNET of this stand-in
// share. Own code, written from the callers in LorlaVex.MotoZip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

internal static class DynaZipPaths
{
	/// <summary>
	/// Splits an item list into its items: items are parted by white space, and a double-quoted
	/// item may hold white space.
	/// </summary>
	public static List<string> SplitItems(string itemList)
	{
		var items = new List<string>();
		if (itemList == null)
			return items;

		foreach (Match match in Regex.Matches(itemList, "\"([^\"]*)\"|(\\S+)"))
		{
			string item = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
			if (item.Length > 0)
				items.Add(item);
		}
		return items;
	}

	public static string Unquote(string path)
	{
		return path == null ? null : path.Trim().Trim('"');
	}

	/// <summary>
	/// Entry names use '/'; a pattern with a folder part is matched against the whole relative
	/// name, one without against the file name alone. '*' and '?' are wildcards ('*' also crosses
	/// folders) and "*.*" matches every name, with or without a dot.
	/// </summary>
	public static bool Matches(string pattern, string relativeName)
	{
		pattern = ToEntryName(pattern);
		relativeName = ToEntryName(relativeName);
		if (pattern.IndexOf('/') < 0)
			relativeName = relativeName.Substring(relativeName.LastIndexOf('/') + 1);

		var regex = new StringBuilder("^");
		foreach (char c in pattern.Replace("*.*", "*"))
		{
			if (c == '*')
				regex.Append(".*");
			else if (c == '?')
				regex.Append('.');
			else
				regex.Append(Regex.Escape(c.ToString()));
		}
		regex.Append('$');
		return Regex.IsMatch(relativeName, regex.ToString(), RegexOptions.IgnoreCase);
	}

	public static bool MatchesAny(string patterns, string relativeName)
	{
		foreach (string pattern in SplitItems(patterns))
		{
			if (Matches(pattern, relativeName))
				return true;
		}
		return false;
	}

	public static string ToEntryName(string path)
	{
		return path.Replace(Path.DirectorySeparatorChar, '/');
	}

	/// <summary>The name of a path below root, with '/' between folders.</summary>
	public static string Relative(string root, string path)
	{
		string name = path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, '/');
		return ToEntryName(name);
	}
}
