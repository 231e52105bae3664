using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	/// <summary>
	/// A structure and its member children; a variable of it is reported member by member
	/// ("var.member"). A declaration without members (DW_AT_declaration) has no children.
	/// </summary>
	internal class StructureTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		private readonly string _name = string.Empty;
		private readonly int _sizeInBytes;
		private readonly List<MemberCompilationEntry> _members = new List<MemberCompilationEntry>();

		public StructureTypeCompilationEntry(CompilationStream inStream, ICompilationEntryProvider compEntryProvider, List<AbbreviationAttribute> attributes, long compilationOffset, StringSectionHeader stringHeader)
		{
			bool isDeclaration = false;
			foreach (AbbreviationAttribute attribute in attributes)
			{
				switch (attribute.NameCode)
				{
					case AbbreviationAttribute.NameCodes.DW_AT_name:
						_name = attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_string
							? attribute.GetName(inStream)
							: stringHeader.GetStringFromPointer(attribute.GetStringPointer(inStream));
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_byte_size:
						_sizeInBytes = attribute.GetConstantValue(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_declaration:
						isDeclaration = attribute.GetFlag(inStream);
						break;
					default:
						attribute.ConsumeAttributeValue(inStream);
						break;
				}
			}

			// A declaration stops here. No children are read and the structure reports no members.
			if (isDeclaration)
			{
				return;
			}

			// Children follow the structure's own attributes. Children that are not members are
			// read and dropped.
			foreach (CompilationEntry child in compEntryProvider.CreateChildren(inStream, compilationOffset, stringHeader))
			{
				var member = child as MemberCompilationEntry;
				if (member != null)
				{
					_members.Add(member);
				}
			}
		}

		/// <summary>
		/// True because the constructor reads the children itself.
		/// </summary>
		public override bool ConsumesChildren
		{
			get { return true; }
		}

		public int SizeInBytes
		{
			get { return _sizeInBytes; }
		}

		public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			// Members are reported in declaration order, each given the structure's name and base
			// address.
			foreach (MemberCompilationEntry member in _members)
			{
				member.BuildField(name, address, listener, elfHeader);
			}
		}

		/// <summary>
		/// Structures are never reported as strings.
		/// </summary>
		public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
		}

		public IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			return null;
		}

		public EventStatusDescriptor BuildEventStatusDescriptor()
		{
			return null;
		}
	}
}
