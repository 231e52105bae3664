namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Looks at every symbol in turn and reports the kinds it handles; BuildStructParam receives the
	/// members of structure instances.
	/// </summary>
	internal abstract class Builder
	{
		public abstract void Build(SymbolTableEntry entry, IObjectFileParserListener listener);

		public virtual void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
		}
	}

	/// <summary>
	/// A state of a type-definition reader; each symbol gives the next state.
	/// </summary>
	internal abstract class TypeBuilderState
	{
		public abstract TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener);
	}
}
