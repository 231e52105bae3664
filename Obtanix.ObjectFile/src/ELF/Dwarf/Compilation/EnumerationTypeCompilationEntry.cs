/*
 * Decodes an enumeration type entry: its name, its byte size and, through the entry provider, its
 * child enumerators. Names and values are kept in two lists that are parallel by index.
 * BuildVariable reads a variable's stored value as a signed integer of the enumeration's size and
 * maps it back to an enumerator name. The definition is sent to the listener once, before the
 * first variable that uses it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class EnumerationTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		public EnumerationTypeCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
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
					case AbbreviationAttribute.NameCodes.DW_AT_byte_size:
					{
						_sizeInBytes = attribute.GetConstantValue(inStream);
						break;
					}
					default: 
					{
						attribute.ConsumeAttributeValue(inStream);
						break;
					}
				}
			}
			// Every child must be an EnumeratorCompilationEntry; any other child causes the cast
			// to fail, and that failure is rethrown as a FormatException that names the
			// enumeration.
			CompilationEntry[] children = compEntryProvider.CreateChildren(inStream, compilationOffset, stringHeader);
			try
			{
				foreach ( CompilationEntry child in children )
				{
					EnumeratorCompilationEntry enumerator = (EnumeratorCompilationEntry) child;
					_enumeratorNames.Add(enumerator.Name);
					_enumeratorValues.Add(enumerator.Value);
				}
			}
			catch (InvalidCastException e)
			{
				throw new FormatException("Enumeration " + _name + " is invalid.\nVerify that a valid definition exists.\nThe Code Warrior compiler is known to generate an invalid object file in this case.", e);
			}
		}
		/// <summary>
		/// True because the constructor reads this entry's children itself.
		/// </summary>
		public override bool ConsumesChildren
		{
			get { return true; }
		}
		/// <summary>
		/// Variables are skipped when the enumeration has no name or a size below 1. For example,
		/// if a 2-byte enum value at the address reads "2", and GREEN=2 is the second enumerator,
		/// then enumeratorName is "GREEN".
		/// </summary>
		public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader) 
		{
			if (string.IsNullOrEmpty(_name) || _sizeInBytes < 1) return;
			DataType dataType = new DataType(AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed, _sizeInBytes, _name);
			string enumeratorName = EnumeratorValueToName(elfHeader.ValueAt(address, dataType));
			BuildType(listener);
			listener.OnEnumeration(name, _name, dataType, address, enumeratorName);
		}
		/// <summary>
		/// An enumeration supplies no event-status descriptor and returns null.
		/// </summary>
		public Obtanix.Sid.Descriptors.EventStatusDescriptor BuildEventStatusDescriptor()
		{
			return null;
		}
		public Obtanix.Sid.Descriptors.IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			return null;
		}
		public int SizeInBytes
		{
			get {return _sizeInBytes;}
		}
		public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
		}
		/// <summary>
		/// The _isTypeBuilt flag limits the definition callback to one call per instance.
		/// ListDictionary.Add throws ArgumentException if two enumerators share a name.
		/// </summary>
		private void BuildType(IObjectFileParserListener listener)
		{
			if (_isTypeBuilt) return;
			ListDictionary enumerators = new ListDictionary();
			for (int i = 0; i < _enumeratorNames.Count; i++)
			{
				enumerators.Add(_enumeratorNames[i], _enumeratorValues[i]);
			}
			listener.OnEnumerationDefinition(_name, enumerators);
			_isTypeBuilt = true;
		}
		/// <summary>
		/// Returns null for an empty string, text that is not an int, or a value with no
		/// enumerator. IndexOf returns the first match, so when several enumerators share a value,
		/// the earliest name wins.
		/// </summary>
		private string EnumeratorValueToName(string valueString)
		{
			if (string.IsNullOrEmpty(valueString)) return null;
			int value;
			if (!int.TryParse(valueString, out value)) return null;
			int index = _enumeratorValues.IndexOf(value);
			if (index < 0) return null;
			return _enumeratorNames[index];
		}

		// Instance variables
		private int _sizeInBytes;
		private bool _isTypeBuilt;
		private readonly string _name = string.Empty;
		private readonly List<string> _enumeratorNames = new List<string>();
		private readonly List<int> _enumeratorValues = new List<int>();
	}
}
