using System;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Hands out the 18-byte records of the symbol table one by one, symbols and auxiliary entries
	/// alike, and reads little-endian fields out of them.
	/// </summary>
	public class SymbolTableEntryInputStream
	{
		public const int EntrySize = 18;

		private readonly CoffFileInputStream _inputStream;
		private readonly int _entryCount;
		private int _entriesRead;

		public SymbolTableEntryInputStream(CoffFileInputStream inputStream, int entryCount)
		{
			_inputStream = inputStream;
			_entryCount = entryCount;
		}

		public bool EndOfSymbolTable()
		{
			return _entriesRead >= _entryCount;
		}

		public byte[] GetNextEntry()
		{
			if (EndOfSymbolTable())
			{
				throw new NoSymbolTableEntriesException("Symbol table ends inside an entry.");
			}

			_entriesRead++;
			byte[] entry = _inputStream.ReadBytes(EntrySize);
			if (entry.Length != EntrySize)
			{
				throw new NoSymbolTableEntriesException("Symbol table is cut short.");
			}

			return entry;
		}

		public static int ExtractInt32(byte[] bytes, int offset)
		{
			return BitConverter.ToInt32(bytes, offset);
		}

		public static short ExtractInt16(byte[] bytes, int offset)
		{
			return BitConverter.ToInt16(bytes, offset);
		}
	}
}
