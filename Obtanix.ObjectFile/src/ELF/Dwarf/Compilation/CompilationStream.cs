namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	/// <summary>
	/// The object-file stream as the debug entries read it: same stream, same byte order.
	/// </summary>
	internal class CompilationStream : ObjectFileStream
	{
		public CompilationStream(ObjectFileStream inStream)
			: base(inStream.Stream, inStream.ByteEncoder)
		{
		}
	}
}
