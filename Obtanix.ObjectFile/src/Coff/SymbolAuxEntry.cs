namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// An 18-byte auxiliary entry after a symbol; its kind follows from the symbol: file name for a
	/// file symbol, dimensions for an array, tag index for structures, enums and their ends.
	/// </summary>
	public class SymbolAuxEntry
	{
		protected byte[] _auxEntryStream;

		public SymbolAuxEntry()
		{
			_auxEntryStream = new byte[SymbolTableEntryInputStream.EntrySize];
		}

		public SymbolAuxEntry(byte[] auxEntryStream)
		{
			_auxEntryStream = auxEntryStream ?? new byte[SymbolTableEntryInputStream.EntrySize];
		}

		public byte[] Stream
		{
			get { return _auxEntryStream; }
			set { _auxEntryStream = value; }
		}

		public static SymbolAuxEntry[] Create(CoffFileHeader header, SymbolStorageClass storageClass, SymbolType type, int count)
		{
			var entries = new SymbolAuxEntry[count];
			for (int i = 0; i < count; i++)
			{
				if (storageClass.File)
				{
					entries[i] = new AuxFileEntry();
				}
				else if (type.Array)
				{
					entries[i] = new AuxArrayEntry();
				}
				else if (type.Struct || type.Enum || storageClass.StructTag || storageClass.EnumTag || storageClass.EndOfStruct)
				{
					entries[i] = new AuxTagEntry();
				}
				else
				{
					entries[i] = new SymbolAuxEntry();
				}
			}

			return entries;
		}
	}

	public interface IAuxFileEntry
	{
		string GetFileName(StringTable stringTable);
	}

	/// <summary>
	/// The source file name of a file symbol: up to 14 bytes inline, or, when the first four
	/// bytes are zero, a string table offset in the next four.
	/// </summary>
	public class AuxFileEntry : SymbolAuxEntry, IAuxFileEntry
	{
		public string GetFileName(StringTable stringTable)
		{
			if (SymbolTableEntryInputStream.ExtractInt32(_auxEntryStream, 0) == 0)
			{
				return stringTable.StringAt(SymbolTableEntryInputStream.ExtractInt32(_auxEntryStream, 4));
			}

			var name = new System.Text.StringBuilder();
			for (int i = 0; i < 14 && _auxEntryStream[i] != 0; i++)
			{
				name.Append((char)_auxEntryStream[i]);
			}

			return name.ToString();
		}
	}
}
