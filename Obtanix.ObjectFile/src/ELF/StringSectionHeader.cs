/*
 * Reads the whole string section once into a table of null-terminated strings, keyed by each
 * string's offset from the section start. With no section header, the table stays empty and every
 * lookup returns null.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF
{
	internal class StringSectionHeader
	{
		private readonly IDictionary<long, string> _stringTable = new Dictionary<long, string>();

		public StringSectionHeader(ObjectFileStream inStream, ElfSectionHeader debugStringTableSectionHeader)
		{
			if (debugStringTableSectionHeader == null)
			{
				return;
			}
			var compilationStream = new CompilationStream(inStream);
			compilationStream.Seek(debugStringTableSectionHeader.SectionBeginOffset);
			while (compilationStream.Position < debugStringTableSectionHeader.SectionEndOffset)
			{
				var offset = compilationStream.Position - debugStringTableSectionHeader.SectionBeginOffset;
				var text = compilationStream.ReadString();
				_stringTable.Add(offset, text);
			}
		}

		public string GetStringFromPointer(uint ptr)
		{
			// Only offsets at the start of a string match. For the section "ab\0c\0", offsets 0
			// and 3 give "ab" and "c", while offset 1 gives null.
			return _stringTable.ContainsKey(ptr) ? _stringTable[ptr] : null;
		}
	}
}
