/*
 * Stands in for DWARF entries whose tag is not handled. It consumes every attribute value so the
 * stream reaches the next entry. All type operations do nothing or return null, and the size is 0,
 * so an array of this element type is skipped by the element-size check.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class NotUsedCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		public NotUsedCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes, StringSectionHeader stringHeader)
		{
			foreach (var attribute in attributes)
			{
				attribute.ConsumeAttributeValue(inStream);
			}		
		}

		#region ITypeCompilationEntry Members

		public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
		}

		public int SizeInBytes
		{
			get { return 0; }
		}

		public Sid.Descriptors.EventStatusDescriptor BuildEventStatusDescriptor()
		{
			return null;
		}

		public Sid.Descriptors.IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			return null;
		}

		public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
		{			
		}

		#endregion
	}
}
