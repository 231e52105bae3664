/*
 * Reads one enumerator's name and constant value from its attributes and consumes the rest. Value
 * stays 0 and Name stays empty when the matching attribute is missing.
 * EnumerationTypeCompilationEntry reads these two properties from each of its children.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;


namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class EnumeratorCompilationEntry : CompilationEntry
	{
		
		
		public EnumeratorCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes, StringSectionHeader stringHeader)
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
							uint stringOffset = attribute.GetStringPointer(inStream);
							_name = stringHeader.GetStringFromPointer(stringOffset);
						}
						break;
					}
					case AbbreviationAttribute.NameCodes.DW_AT_const_value:
					{
						_value = attribute.GetConstantValue(inStream);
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
		public int Value
		{
			get {return _value;}
		}
		private int _value;
		private string _name = string.Empty;
		

	}
}
