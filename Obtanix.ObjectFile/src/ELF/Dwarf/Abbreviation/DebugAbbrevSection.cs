/*
 * Reads the entire abbreviation section once and keeps each table that has entries, keyed by its
 * offset from the start of the section. A compilation entry is later built by finding the table at
 * a given offset and asking it to decode the entry for an abbreviation code.
 */
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
	internal class DebugAbbrevSection
	{
		private readonly IDictionary<uint, AbbreviationTable> _abbrevTables = new Dictionary<uint, AbbreviationTable>();

		public DebugAbbrevSection(ObjectFileStream inStream, ElfSectionHeader debugAbbrevSectionHeader)
		{
			inStream.Seek(debugAbbrevSectionHeader.SectionBeginOffset);
			while (inStream.Position < debugAbbrevSectionHeader.SectionEndOffset)
			{
				// The offset is taken before the table is read, so it points at the table's first
				// byte. A table starting 0x40 bytes into the section is stored under 0x40.
				var tableOffset = (uint) inStream.Position - debugAbbrevSectionHeader.SectionBeginOffset;
				var abbrevTable = new AbbreviationTable(inStream);
				if (abbrevTable.HasEntries)
				{
					_abbrevTables.Add(tableOffset, abbrevTable);
				}
			}
		}

		public CompilationEntry CreateCompilationEntry(ObjectFileStream inStream,
			long compilationOffset,
			uint abbrevSectionOffset,
			StringSectionHeader stringHeader,
			LEB128Value abbrevCode)
		{
			AbbreviationTable abbrevTable;
			// A missing offset throws a FormatException naming the offset in hex, rather than
			// returning null.
			if (!_abbrevTables.TryGetValue(abbrevSectionOffset, out abbrevTable) || abbrevTable == null)
			{
				throw new FormatException("Abbreviation Table not found at offset 0x" + abbrevSectionOffset.ToString("X"));
			}
			return abbrevTable.CreateCompilationEntry(inStream, compilationOffset, abbrevCode, stringHeader);
		}
	}
}
