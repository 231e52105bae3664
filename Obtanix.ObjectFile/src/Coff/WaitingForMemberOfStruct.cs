/*
 * One state of a symbol-table-driven type builder, fed one entry per Build call. Member and field
 * entries are collected in order. An end-of-struct entry turns them, with its tag index, into a
 * structure definition registered with the instance builder, and control moves to the
 * WaitingForStructTag state. Any other storage class throws.
 */
using System;
using System.Collections;

namespace Obtanix.ObjectFile.Coff
{
	internal class WaitingForMemberOfStruct : TypeBuilderState
	{
		private ArrayList _members;
		private readonly StructureInstanceBuilder _structInstanceBuilder;
		private readonly Builder[] _builders;
		private readonly CoffFileHeader _header;

		public WaitingForMemberOfStruct(CoffFileHeader header, StructureInstanceBuilder builder, Builder[] builders)
		{
			InitBlock();
			_structInstanceBuilder = builder;
			_builders = builders;
			_header = header;
		}

		private void InitBlock()
		{
			_members = new ArrayList();
		}
 
		public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (entry.StorageClass.EndOfStruct)
			{
				// The cast throws InvalidCastException if this entry's auxiliary entry is not an
				// AuxTagEntry.
				var index = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
				var structdef = StructureDefinition.Create(_header, _members, index, _builders);
				_structInstanceBuilder.AddStructureDefinition(structdef, listener);
				// A fresh list means later Build calls on this instance cannot change the list
				// just handed to the definition.
				_members = new ArrayList();
				return new WaitingForStructTag(_header, _structInstanceBuilder, _builders);
			}
			if (!entry.StorageClass.MemberOfStruct && !entry.StorageClass.Field)
			{
				throw new SystemException("Incorrect symbol table entry for state.");
			}
			_members.Add(entry);
			return this;
		}
	}
}
