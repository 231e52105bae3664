using System;
using System.Collections.Specialized;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Collects the members of an enum (name and value) until its end entry, whose tag index names
	/// the definition.
	/// </summary>
	internal class WaitingForMemberOfEnum : TypeBuilderState
	{
		private readonly string _enumName;
		private readonly EnumInstanceBuilder _builder;
		private readonly ListDictionary _enumerators = new ListDictionary();

		public WaitingForMemberOfEnum(string enumName, EnumInstanceBuilder builder)
		{
			_enumName = enumName;
			_builder = builder;
		}

		public override TypeBuilderState Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (entry.StorageClass.EndOfStruct)
			{
				_builder.AddEnumDefinition(((AuxTagEntry)entry.AuxillaryEntry).TagIndex, _enumName, _enumerators, listener);
				return new WaitingForEnumTag(_builder);
			}

			if (!entry.StorageClass.MemberOfEnum)
			{
				throw new SystemException("Incorrect symbol table entry for state.");
			}

			_enumerators.Add(entry.Name, (int)entry.Value);
			return this;
		}
	}
}
