namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Reports scalar variables of a supported basic type (not arrays, pointers, functions,
	/// structures or enums) with their initial value.
	/// </summary>
	internal class SimpleBuilder : Builder
	{
		public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if (entry.StorageClass.MemberOfStruct)
			{
				return;
			}

			BuildStructParam(entry, listener);
		}

		public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			SymbolType type = entry.Type;
			if (type.Array || type.Pointer || type.Function || type.Struct || type.Enum || !type.SupportedType)
			{
				return;
			}

			if (!entry.StorageClass.External && !entry.StorageClass.Static && !entry.StorageClass.MemberOfStruct)
			{
				return;
			}

			string initialValue = entry.InitialValues == null || entry.InitialValues.Length == 0 ? null : entry.InitialValues[0];
			listener.OnDataItem(entry.Name, entry.Value, type, initialValue);
		}
	}
}
