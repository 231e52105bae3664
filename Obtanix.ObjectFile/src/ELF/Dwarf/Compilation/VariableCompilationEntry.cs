using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	/// <summary>
	/// A variable with a static address (location "DW_OP_addr"). External variables keep their
	/// own name; others are named behind their compilation unit ("main..c.counter").
	/// </summary>
	internal class VariableCompilationEntry : CompilationEntry
	{
		private readonly string _name = string.Empty;
		private readonly uint? _address;
		private readonly bool _isExternal;
		private readonly ITypeCompilationEntry _typeEntry;

		public VariableCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
		{
			// -1 marks a missing DW_AT_type. The type entry then stays null and IsTypeEntryPresent
			// is false.
			int typeOffset = -1;
			foreach (AbbreviationAttribute attribute in attributes)
			{
				switch (attribute.NameCode)
				{
					case AbbreviationAttribute.NameCodes.DW_AT_name:
						_name = attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_string
							? attribute.GetName(inStream)
							: stringHeader.GetStringFromPointer(attribute.GetStringPointer(inStream));
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_type:
						typeOffset = attribute.GetType(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_location:
						_address = attribute.GetLocation(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_external:
						_isExternal = attribute.GetFlag(inStream);
						break;
					default:
						attribute.ConsumeAttributeValue(inStream);
						break;
				}
			}

			if (typeOffset == -1)
			{
				return;
			}

			// The as cast gives null when the referenced entry is not a type entry.
			_typeEntry = GetReferenceEntry(inStream, compEntryProvider, compilationOffset, typeOffset, stringHeader) as ITypeCompilationEntry;
		}

		public bool IsTypeEntryPresent
		{
			get { return _typeEntry != null; }
		}

		public override void Build(string compilationUnitName, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			// Variables without a static address (registers, stack, location lists) or without a
			// name are not reported.
			if (!_address.HasValue || string.IsNullOrEmpty(_name))
			{
				return;
			}

			// Dots in the name are doubled. For example, "a.b" becomes "a..b".
			string name = _name.Replace(".", "..");
			_typeEntry.BuildVariable(_isExternal ? name : compilationUnitName + name, _address.Value, listener, elfHeader);
		}
	}
}
