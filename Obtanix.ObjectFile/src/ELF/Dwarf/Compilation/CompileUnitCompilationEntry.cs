/*
 * Reads a compile unit entry's attributes in abbreviation order and keeps only its name. Every
 * other attribute is consumed, so the stream stays positioned at the next attribute. The name
 * stays empty when no name attribute is present.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class CompileUnitCompilationEntry : CompilationEntry
	{
		public CompileUnitCompilationEntry(CompilationStream inStream,List<AbbreviationAttribute> attributes, StringSectionHeader stringHeader)
		{
			foreach ( AbbreviationAttribute attribute in attributes )
			{
				switch ( attribute.NameCode )
				{
					case AbbreviationAttribute.NameCodes.DW_AT_name:
					{
						if ( attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_string )
						{
							_name = attribute.GetName(inStream);
						}
						else
						{
							// A name that is not an inline string is an offset into the string
							// section, resolved through stringHeader.
							uint stringOffset = attribute.GetStringPointer(inStream);
							_name = stringHeader.GetStringFromPointer(stringOffset);
						}
						break;
					}
					default: 
					{
						attribute.ConsumeAttributeValue(inStream);
						break;
					}
				}
			}
		}
		public string Name
		{
			get {return _name;}
		}
		// Instance variables
		private string _name = string.Empty;

	}
}
