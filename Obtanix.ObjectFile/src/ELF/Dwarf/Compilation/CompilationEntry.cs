namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	/// <summary>
	/// One debugging information entry. Entries that stand for variables report them in Build;
	/// type entries are reached through the references of other entries.
	/// </summary>
	internal abstract class CompilationEntry
	{
		/// <summary>
		/// Reports what the entry stands for; compilationUnitName is the prefix of names local to
		/// the unit ("main..c.").
		/// </summary>
		public virtual void Build(string compilationUnitName, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
		}

		/// <summary>
		/// True for entries that read their own children (structures, enumerations).
		/// </summary>
		public virtual bool ConsumesChildren
		{
			get { return false; }
		}

		/// <summary>
		/// The entry at a unit-relative offset, read without moving the caller's position.
		/// </summary>
		protected CompilationEntry GetReferenceEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, long compilationOffset, int referenceOffset, StringSectionHeader stringHeader)
		{
			long position = inStream.Position;
			try
			{
				inStream.Seek(compilationOffset + referenceOffset);
				var abbreviationCode = new LEB128Value(inStream, false);
				return compEntryProvider.CreateCompilationEntry(inStream, compilationOffset, abbreviationCode, stringHeader);
			}
			finally
			{
				inStream.Position = position;
			}
		}
	}
}
