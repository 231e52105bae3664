/*
 * Reports array symbols to the listener. Build handles top-level symbol table entries and
 * BuildStructParam handles members of a structure instance. Both take the dimensions from the
 * first auxiliary entry, read as AuxArrayEntry, and pass them to OnArray with the name, address,
 * type and initial values.
 */
using System;

namespace Obtanix.ObjectFile.Coff
{
	internal class ArrayBuilder : Builder
	{
		private const int AccessType = 2;

		public override void  Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			if ((!entry.Type.Array) || (entry.Type.Pointer) || (entry.Type.Function))
				return;
			// Struct members are left to BuildStructParam, so only external or static symbols pass
			// here.
			if (((!entry.StorageClass.External) && (!entry.StorageClass.Static)) || (entry.StorageClass.MemberOfStruct))
				return ;
			if (!entry.Type.SupportedType)
				return ;
			if (entry.AuxillaryEntryCount == 0)
				return ;
			int[] dims = ((AuxArrayEntry) entry.AuxillaryEntry).ArrayDimensions;
			listener.OnArray(entry.Name, entry.Value, entry.Type, dims, entry.InitialValues);
		}

        public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            if (!entry.Type.Array) return;
            if ((!entry.StorageClass.External) && (!entry.StorageClass.Static) && (!entry.StorageClass.MemberOfStruct))
                return;
            if (!entry.Type.SupportedType) return;
            int[] dims = ((AuxArrayEntry)entry.AuxillaryEntry).ArrayDimensions;
            listener.OnArray(entry.Name, entry.Value, entry.Type, dims, entry.InitialValues);
        }
	}
}
