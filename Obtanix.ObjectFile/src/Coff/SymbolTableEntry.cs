namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// One symbol with its auxiliary entries and initial values. Members of an expanded structure
	/// instance carry the instance path in ParentName ("outer.inner.").
	/// </summary>
	public class SymbolTableEntry
	{
		private readonly string _name;
		private readonly int _sectionNumber;
		private readonly SymbolType _type;
		private readonly string[] _initialValues;
		private readonly SymbolStorageClass _storageClass;
		private readonly int _auxillaryEntryCount;
		private readonly SymbolAuxEntry[] _auxillaryEntries;

		public SymbolTableEntry(string name, uint value, int sectionNumber, SymbolType type, string[] initialValues, SymbolStorageClass storageClass, int auxillaryEntryCount, SymbolAuxEntry[] auxillaryEntries)
		{
			_name = name;
			Value = value;
			_sectionNumber = sectionNumber;
			_type = type;
			_initialValues = initialValues;
			_storageClass = storageClass;
			_auxillaryEntryCount = auxillaryEntryCount;
			_auxillaryEntries = auxillaryEntries;
			ParentName = string.Empty;
		}

		public string Name
		{
			get { return ParentName + _name; }
		}

		public string ParentName { get; set; }

		public uint Value { get; set; }

		public int SectionNumber
		{
			get { return _sectionNumber; }
		}

		public SymbolType Type
		{
			get { return _type; }
		}

		public string[] InitialValues
		{
			get { return _initialValues; }
		}

		public SymbolStorageClass StorageClass
		{
			get { return _storageClass; }
		}

		public int AuxillaryEntryCount
		{
			get { return _auxillaryEntryCount; }
		}

		/// <summary>
		/// The first auxiliary entry, or null.
		/// </summary>
		public SymbolAuxEntry AuxillaryEntry
		{
			get { return _auxillaryEntries.Length > 0 ? _auxillaryEntries[0] : null; }
		}

		/// <summary>
		/// A shallow copy, so a structure member can be placed in many instances.
		/// </summary>
		public object Copy
		{
			get { return MemberwiseClone(); }
		}
	}
}
