namespace Obtanix.ObjectFile.Coff.Pic
{
	/// <summary>
	/// Translates PIC raw storage class bytes into the shared storage class codes; unknown bytes
	/// become 'd'.
	/// </summary>
	public class PicSymbolStorageClass : SymbolStorageClass
	{
		/// <summary>
		/// Constructs a Symbol storage class instance from the raw byte value.
		/// </summary>
		/// <param name="rawValue">raw byte value representing the storage class.</param>
		public PicSymbolStorageClass(byte rawValue) : base (rawValue)
		{
			switch(rawValue )
			{
				// Each raw value maps to the code the base class tests; the table matches the
				// TICoff1 mapping.
				case 0x00 : StorageClass = '\0'; break;
				case 0x02 : StorageClass = '\u0003'; break;	
				case 0x03 : StorageClass = '\u0007'; break;	
				case 0x08 : StorageClass = '\u0006'; break;
				case 0x0A : StorageClass = '\u0008'; break;
                case 0x0F: StorageClass = '\u0001'; break;
                case 0x10: StorageClass = '\u0005'; break;
                case 0x12: StorageClass = '\t'; break;
				case 0x66 : StorageClass = '\u0002'; break; 	
				case 0x67 : StorageClass = '\u0004'; break;									
				default : StorageClass = 'd'; break;
			}
		}
	}
}
