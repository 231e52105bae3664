/*
 * Resolves a type modifier entry to the type it refers to and forwards every ITypeCompilationEntry
 * call to that type. A variable declared through a modifier is therefore built exactly as the
 * underlying type. With no type attribute, _typeEntry stays null and each call returns null, 0 or
 * nothing.
 */
using System.Diagnostics;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class TypeModifierCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		public TypeModifierCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
		{
			// A value of -1 means no type attribute was found. Unlike a struct member, this
			// reference is read whatever its form.
			int referenceToModifiersType  = -1;
			foreach ( AbbreviationAttribute attribute in attributes )
			{
				switch ( attribute.NameCode )
				{
					case AbbreviationAttribute.NameCodes.DW_AT_type:
					{
						referenceToModifiersType = attribute.GetType(inStream);
						break;
					}
					default: 
					{
						attribute.ConsumeAttributeValue(inStream);
						break;
					}
				}
			}
			if (referenceToModifiersType == -1) return;
			// The referenced entry must implement ITypeCompilationEntry, or the cast throws
			// InvalidCastException.
			_typeEntry = (ITypeCompilationEntry) GetReferenceEntry(inStream, compEntryProvider, compilationOffset, referenceToModifiersType, stringHeader);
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
		/// Reports 0 when there is no referenced type.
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
		/// With no referenced type, only a trace line is written and no string is built.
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
		private ITypeCompilationEntry _typeEntry;
	}
}
