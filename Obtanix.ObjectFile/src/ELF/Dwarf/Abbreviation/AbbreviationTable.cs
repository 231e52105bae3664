using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
	/// <summary>
	/// The abbreviation declarations of one table in .debug_abbrev, by code; it builds the entries
	/// of the compilation units that use it.
	/// </summary>
	internal class AbbreviationTable : ICompilationEntryProvider
	{
		private readonly Dictionary<LEB128Value, AbbreviationEntry> _entries = new Dictionary<LEB128Value, AbbreviationEntry>();

		/// <summary>
		/// Reads declarations up to the table's terminating zero code.
		/// </summary>
		public AbbreviationTable(ObjectFileStream inStream)
		{
			for (;;)
			{
				var entry = new AbbreviationEntry(inStream, this);
				if (entry.IsNullEntry)
				{
					break;
				}

				_entries[entry.AbbreviationCode] = entry;
			}
		}

		public bool HasEntries
		{
			get { return _entries.Count > 0; }
		}

		public CompilationEntry CreateCompilationEntry(ObjectFileStream inStream, long compilationOffset, LEB128Value abbrevCode, StringSectionHeader stringHeader)
		{
			return GetEntry(abbrevCode).CreateCompilationEntry(inStream, compilationOffset, stringHeader);
		}

		/// <summary>
		/// Reads entries up to the zero code that ends the children; the children of a child that
		/// does not read them itself are read past.
		/// </summary>
		public CompilationEntry[] CreateChildren(ObjectFileStream inStream, long compilationOffset, StringSectionHeader stringHeader)
		{
			var children = new List<CompilationEntry>();
			for (;;)
			{
				var abbrevCode = new LEB128Value(inStream, false);
				if (abbrevCode.IsEmpty)
				{
					break;
				}

				AbbreviationEntry abbreviation = GetEntry(abbrevCode);
				CompilationEntry child = abbreviation.CreateCompilationEntry(inStream, compilationOffset, stringHeader);
				if (abbreviation.HasChild && (child == null || !child.ConsumesChildren))
				{
					CreateChildren(inStream, compilationOffset, stringHeader);
				}

				if (child != null)
				{
					children.Add(child);
				}
			}

			return children.ToArray();
		}

		private AbbreviationEntry GetEntry(LEB128Value abbrevCode)
		{
			AbbreviationEntry entry;
			if (!_entries.TryGetValue(abbrevCode, out entry))
			{
				throw new FormatException("Unknown abbreviation code " + abbrevCode + ".");
			}

			return entry;
		}
	}
}
