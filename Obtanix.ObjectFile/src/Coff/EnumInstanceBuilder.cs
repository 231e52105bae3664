using System.Collections;
using System.Collections.Specialized;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Reports enum variables with the name of their initial value. Definitions are known by the
	/// symbol index of their tag; variables met before their definition wait for it.
	/// </summary>
	internal class EnumInstanceBuilder : Builder
	{
		private readonly Builder[] _builders;
		private readonly Hashtable _definitions = new Hashtable();
		private readonly Hashtable _definitionNames = new Hashtable();
		private readonly ArrayList _undefinedInstances = new ArrayList();

		public EnumInstanceBuilder(Builder[] builders)
		{
			_builders = builders;
		}

		public void AddEnumDefinition(int tagIndex, string enumName, ListDictionary enumerators, IObjectFileParserListener listener)
		{
			// A later definition with the same tag index replaces the earlier enumerators and
			// name.
			_definitions[tagIndex] = enumerators;
			_definitionNames[tagIndex] = enumName;
			listener.OnEnumerationDefinition(enumName, enumerators);

			// Iterates over a copy, because matching entries are removed from the list inside the
			// loop.
			foreach (SymbolTableEntry entry in _undefinedInstances.ToArray())
			{
				if (((AuxTagEntry)entry.AuxillaryEntry).TagIndex == tagIndex)
				{
					_undefinedInstances.Remove(entry);
					Report(entry, listener);
				}
			}
		}

		public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			// Members of a structure are not reported on their own here.
			if (entry.StorageClass.MemberOfStruct)
			{
				return;
			}

			BuildStructParam(entry, listener);
		}

		public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			// Only plain enum variables with an auxiliary entry pass. The cast to AuxTagEntry
			// below relies on AuxillaryEntryCount being above zero.
			if (!entry.Type.Enum || entry.Type.Pointer || entry.Type.Function || entry.AuxillaryEntryCount == 0)
			{
				return;
			}

			if (!entry.StorageClass.External && !entry.StorageClass.Static && !entry.StorageClass.MemberOfStruct)
			{
				return;
			}

			if (_definitions.ContainsKey(((AuxTagEntry)entry.AuxillaryEntry).TagIndex))
			{
				Report(entry, listener);
			}
			else
			{
				_undefinedInstances.Add(entry);
			}
		}

		private void Report(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			int tagIndex = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
			var enumerators = (ListDictionary)_definitions[tagIndex];
			// Stays null when there is no initial value or no enumerator matches it. Matching
			// compares the enumerator's value as text with the first initial value.
			string valueName = null;
			if (entry.InitialValues != null && entry.InitialValues.Length > 0)
			{
				foreach (DictionaryEntry enumerator in enumerators)
				{
					if (enumerator.Value.ToString() == entry.InitialValues[0])
					{
						valueName = (string)enumerator.Key;
						break;
					}
				}
			}

			listener.OnEnumeration(entry.Name, (string)_definitionNames[tagIndex], entry.Type, entry.Value, valueName);
		}
	}
}
