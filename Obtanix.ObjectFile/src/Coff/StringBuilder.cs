namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// Reports one-dimensional character arrays as potential strings, one initial value per
	/// character.
	/// </summary>
	internal class StringBuilder : Builder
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
			// The cast to AuxArrayEntry below relies on an auxiliary entry being present.
			if (!type.Array || type.Pointer || type.Function || !type.Character || entry.AuxillaryEntryCount == 0)
			{
				return;
			}

			if (!entry.StorageClass.External && !entry.StorageClass.Static && !entry.StorageClass.MemberOfStruct)
			{
				return;
			}

			int[] dimensions = ((AuxArrayEntry)entry.AuxillaryEntry).ArrayDimensions;
			// Only one-dimensional arrays pass. Their single dimension is passed on as the
			// character count.
			if (dimensions.Length != 1)
			{
				return;
			}

			listener.OnPotentialString(entry.Name, entry.Value, type, entry.InitialValues, dimensions[0]);
		}
	}
}
