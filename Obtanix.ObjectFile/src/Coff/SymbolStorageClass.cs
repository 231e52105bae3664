namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// The storage class of a symbol. Subclasses map the target's raw byte to these shared codes:
	/// 0 none, 1 enum tag, 2 end of structure, 3 external, 4 file, 5 member of enum, 6 member of
	/// structure, 7 static, 8 structure tag, 9 bit field; 'd' is any other class.
	/// </summary>
	public class SymbolStorageClass
	{
		private readonly byte _rawValue;

		public SymbolStorageClass(byte rawValue)
		{
			_rawValue = rawValue;
		}

		public static SymbolStorageClass Create(CoffFileHeader header, byte rawValue)
		{
			if (header.VersionId == CoffFileHeader.PIC_COFF_TYPE)
			{
				return new Pic.PicSymbolStorageClass(rawValue);
			}

			return new TICoff1.TICoff1SymbolStorageClass(rawValue);
		}

		protected char StorageClass { get; set; }

		public byte RawValue
		{
			get { return _rawValue; }
		}

		public bool EnumTag
		{
			get { return StorageClass == '\u0001'; }
		}

		public bool EndOfStruct
		{
			get { return StorageClass == '\u0002'; }
		}

		public bool External
		{
			get { return StorageClass == '\u0003'; }
		}

		public bool File
		{
			get { return StorageClass == '\u0004'; }
		}

		public bool MemberOfEnum
		{
			get { return StorageClass == '\u0005'; }
		}

		public bool MemberOfStruct
		{
			get { return StorageClass == '\u0006'; }
		}

		public bool Static
		{
			get { return StorageClass == '\u0007'; }
		}

		public bool StructTag
		{
			get { return StorageClass == '\u0008'; }
		}

		public bool Field
		{
			get { return StorageClass == '\t'; }
		}
	}
}
