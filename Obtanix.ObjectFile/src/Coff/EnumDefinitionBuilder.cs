/*
 * Handles enum definitions as a state machine. Each entry is handed to the current state, whose
 * Build returns the next state, starting from WaitingForEnumTag.
 */
namespace Obtanix.ObjectFile.Coff
{
	internal class EnumDefinitionBuilder:Builder
	{
	    public EnumDefinitionBuilder(EnumInstanceBuilder builder)
	    {
	        _currentState = new WaitingForEnumTag(builder);
	    }

	    public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
	    {
	        _currentState = _currentState.Build(entry, listener);
	    }

	    private TypeBuilderState _currentState;
	}
}
