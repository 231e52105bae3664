/*
 * A state that ignores every entry until one with enum-tag storage class arrives, then hands that
 * entry's name to a WaitingForMemberOfEnum state.
 */
namespace Obtanix.ObjectFile.Coff
{
	internal class WaitingForEnumTag : TypeBuilderState
	{
		public WaitingForEnumTag(EnumInstanceBuilder builder)
		{
			_builder = builder; 
		}
	
		public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (entry.StorageClass.EnumTag) return new WaitingForMemberOfEnum(entry.Name, _builder);
			return this;
		}

		private EnumInstanceBuilder _builder;
	}
}
