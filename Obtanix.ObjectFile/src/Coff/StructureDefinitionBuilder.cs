namespace Obtanix.ObjectFile.Coff
{
	internal class StructureDefinitionBuilder : Builder
	{
		private TypeBuilderState _currentState;

		public StructureDefinitionBuilder(CoffFileHeader header, StructureInstanceBuilder builder, Builder[] builders)
		{
			_currentState = new WaitingForStructTag(header, builder, builders);
		}

		/// <summary>
		/// Each entry moves the state machine on; the state that is returned replaces the current
		/// one.
		/// </summary>
		public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			_currentState = _currentState.Build(entry, listener);
		}
	}
}
