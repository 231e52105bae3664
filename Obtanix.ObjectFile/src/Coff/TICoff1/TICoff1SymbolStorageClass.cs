namespace Obtanix.ObjectFile.Coff.TICoff1
{
    /// <summary>
    /// Subclass of SymbolStorageClass that interprets storage classes for C30-coff / DSP.  
    /// </summary>
    public class TICoff1SymbolStorageClass : SymbolStorageClass
    {
        /// <summary>
        /// Constructs a Symbol storage class instance from the raw byte value.
        /// </summary>
        /// <param name="rawValue">raw byte value representing the storage class.</param>
        public TICoff1SymbolStorageClass(byte rawValue)
            : base(rawValue)
        {
            // Raw storage class bytes map to shared codes; any byte not listed becomes 'd', so new
            // classes must be added here.
            switch (rawValue)
            {
                case 0x00: StorageClass = '\0'; break;
                case 0x02: StorageClass = '\u0003'; break;
                case 0x03: StorageClass = '\u0007'; break;
                case 0x08: StorageClass = '\u0006'; break;
                case 0x0A: StorageClass = '\u0008'; break;
                case 0x0F: StorageClass = '\u0001'; break;
                case 0x10: StorageClass = '\u0005'; break;
                case 0x12: StorageClass = '\t'; break;
                case 0x66: StorageClass = '\u0002'; break;
                case 0x67: StorageClass = '\u0004'; break;
                default: StorageClass = 'd'; break;
            }
        }
    }



}
