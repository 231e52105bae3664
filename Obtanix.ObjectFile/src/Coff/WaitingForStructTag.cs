/*
 * A state that returns itself for each entry until one with struct-tag storage class arrives, then
 * returns a WaitingForMemberOfStruct state that carries the same header, instance builder and
 * builders.
 */
namespace Obtanix.ObjectFile.Coff
{
	internal class WaitingForStructTag : TypeBuilderState
	{
		public WaitingForStructTag(CoffFileHeader header, StructureInstanceBuilder builder, Builder[] builders)
		{
			_structInstanceBuilder = builder; 
			_builders = builders;
			_header = header;
		}
	
		public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (entry.StorageClass.StructTag) return new WaitingForMemberOfStruct(_header, _structInstanceBuilder, _builders);
			return this;
		}

		private StructureInstanceBuilder _structInstanceBuilder;
		private Builder[] _builders;
		private CoffFileHeader _header;
	}
}
