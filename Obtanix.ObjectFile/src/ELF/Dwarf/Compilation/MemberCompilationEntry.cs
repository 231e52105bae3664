/*
 * Decodes a struct member: its name, its type reference, its byte offset within the struct and its
 * bit size. The referenced type entry is resolved at the end of the constructor. BuildField later
 * places the member at struct address plus offset and delegates building to that type. Members
 * with a nonzero bit size are skipped when building.
 */
using System.Diagnostics;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class MemberCompilationEntry : CompilationEntry
	{
	
		public MemberCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
		{
			// A value of -1 means no usable type reference was seen; the constructor then returns
			// with _typeEntry left null.
			int referenceToField  = -1;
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
					case AbbreviationAttribute.NameCodes.DW_AT_type:
					{
						if (attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_ref4)
						{
							// A type reference is taken only in DW_FORM_ref4 form.
							referenceToField = attribute.GetType(inStream);
						}
						else
						{
							// The value is still read past, so the stream stays in step.
							attribute.ConsumeAttributeValue(inStream);
							Trace.WriteLine("Structure member " + _name + " has type reference with unexpected form");
						}
						break;
					}
					case AbbreviationAttribute.NameCodes.DW_AT_data_member_location:
					{
						_memberOffset = attribute.GetMemberOffset(inStream);
						break;
					}
					case AbbreviationAttribute.NameCodes.DW_AT_bit_size:
					{
						_bitCount = attribute.GetBitSize(inStream);
						break;
					}
					default: 
					{
						attribute.ConsumeAttributeValue(inStream);
						break;
					}
				}
			}
			if (referenceToField == -1) return;
			// The referenced entry must implement ITypeCompilationEntry, or the cast throws
			// InvalidCastException.
			_typeEntry = (ITypeCompilationEntry) GetReferenceEntry(inStream, compEntryProvider, compilationOffset, referenceToField, stringHeader);
		}
		public bool IsTypeEntryPresent
		{
			get 
			{
				return (_typeEntry != null);
			}
		}
		/// <summary>
		/// For example, struct "s" at 0x2000 with member "count" at offset 8 is built as "s.count"
		/// at 0x2008.
		/// </summary>
		public void BuildField(string variableName, uint structAddress, IObjectFileParserListener listener, IElfHeader elfHeader) 
		{
			if (IsUnionOrBitField) return;
			uint memberAddress = structAddress + _memberOffset;
			_typeEntry.BuildVariable(variableName + "." + _name, memberAddress, listener, elfHeader);
		}
		public Obtanix.Sid.Descriptors.IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			return _typeEntry.BuildDataTypeDescriptor();
		}
		public string Name
		{
			get {return _name;}
		}
		// Instance variables
		private string _name = string.Empty;
		private uint _memberOffset; 

		private ITypeCompilationEntry _typeEntry;
		private int  _bitCount;
		/// <summary>
		/// True whenever a bit size attribute gave a nonzero count.
		/// </summary>
		private bool IsUnionOrBitField
		{
			get {return (_bitCount != 0);}
		}

	}
}
