/*
 * Decodes a typedef entry's name and type reference, then resolves the reference to its type
 * entry. Every ITypeCompilationEntry call is forwarded to that type, so a variable of a typedef
 * type is built, sized and described exactly as the type it names. With no type attribute,
 * _typeEntry stays null and the calls return null or 0, or do nothing. Chains of typedefs and
 * modifiers resolve one link at a time, and each link forwards to the next.
 */
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using System.Diagnostics;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class TypedefCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		public TypedefCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
		{
			// A value of -1 means no type attribute was found; the constructor then returns
			// without resolving anything.
			int referenceToTypedef  = -1;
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
						referenceToTypedef = attribute.GetType(inStream);
						break;
					}
					default: 
					{
						attribute.ConsumeAttributeValue(inStream);
						break;
					}
				}
			}
			if (referenceToTypedef == -1) return;
			// The referenced entry must implement ITypeCompilationEntry, or the cast throws
			// InvalidCastException.
			_typeEntry = (ITypeCompilationEntry) GetReferenceEntry(inStream, compEntryProvider, compilationOffset, referenceToTypedef, stringHeader);
		}
		public bool IsTypeEntryPresent
		{
			get 
			{
				return (_typeEntry != null);
			}
		}
		public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader) 
		{
			if (_typeEntry == null) return;
			_typeEntry.BuildVariable(name, address, listener, elfHeader);
		}
		public Obtanix.Sid.Descriptors.EventStatusDescriptor BuildEventStatusDescriptor()
		{
			if (_typeEntry == null) return null;
			return _typeEntry.BuildEventStatusDescriptor();
		}
		public Obtanix.Sid.Descriptors.IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			if (_typeEntry == null) return null;
			return _typeEntry.BuildDataTypeDescriptor();
		}
		/// <summary>
		/// Reports 0 when there is no referenced type; otherwise the size comes from the resolved
		/// type.
		/// </summary>
		public int SizeInBytes
		{
			get 
			{
				if (_typeEntry == null) return 0;
				return _typeEntry.SizeInBytes;
			}
		}
		/// <summary>
		/// With no referenced type, only a trace line is written.
		/// </summary>
		public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			if (_typeEntry == null) 
			{
				Trace.WriteLine("Unexpected: type modifier is the last type entry for " + name);
				return;
			}
			_typeEntry.BuildString(name, charAddresses, listener, elfHeader);
		}

		// Instance variables
		private string _name = string.Empty;

		private ITypeCompilationEntry _typeEntry;
	}
}
