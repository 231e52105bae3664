/*
 * Holds one DWARF abbreviation declaration read from the abbreviation section. It reads the
 * abbreviation code, the tag, a children flag and the attribute name/form pairs. The tag selects a
 * factory delegate. CreateCompilationEntry then runs that delegate over the entry's attribute
 * values to build a typed CompilationEntry. An empty abbreviation code marks a null entry: reading
 * stops there, and the entry later builds nothing.
 */
using System;
using System.Collections.Generic;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
	internal class AbbreviationEntry
	{

		#region TagCodes enum

		/// <summary>
		/// Tag values follow the DWARF standard. Class, inheritance, pointer, reference and union
		/// tags have no case in GetTagCodeDelegate, so they fall to the not-used factory.
		/// </summary>
		public enum TagCodes
		{
			DW_TAG_array_type = 0x01,
			DW_TAG_base_type = 0x24,
			DW_TAG_class_type = 0x02,
			DW_TAG_compile_unit = 0x11,
			DW_TAG_const_type = 0x26,
			DW_TAG_enumeration_type = 0x04,
			DW_TAG_enumerator = 0x28,
			DW_TAG_inheritance = 0x1c,
			DW_TAG_member = 0x0d,
			DW_TAG_pointer_type = 0x0f,
			DW_TAG_reference_type = 0x10,
			DW_TAG_structure_type = 0x13,
			DW_TAG_typedef = 0x16,
			DW_TAG_union_type = 0x17,
			DW_TAG_volatile_type = 0x35,
			DW_TAG_variable = 0x34,
		}

		#endregion

		#region TagCodeDelegate methods...

		/// <summary>
		/// HasChild compares the stored byte with DW_CHILDREN_yes, so any byte other than 1 reads
		/// as having no children.
		/// </summary>
		private const byte DW_CHILDREN_no = 0x00;
		private const byte DW_CHILDREN_yes = 0x01;

		/// <summary>
		/// Every factory shares TagCodeDelegate's signature, so those that resolve no references
		/// ignore compilationOffset.
		/// </summary>
		private CompilationEntry CreateCompileUnitCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new CompileUnitCompilationEntry(compInStream, Attributes, stringHeader);
			return entry;
		}

		private CompilationEntry CreateVariableCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			// The variable, type modifier, typedef, array and member factories return null when
			// the referenced type entry could not be found, the same result callers get for an
			// abbreviation with no attributes.
			var entry = new VariableCompilationEntry(compInStream, _parent, 
				Attributes, 
				compilationOffset,
				stringHeader);
			return entry.IsTypeEntryPresent == true ? entry : null;
		}

		private CompilationEntry CreateTypeModifierCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new TypeModifierCompilationEntry(compInStream, 
				_parent, 
				Attributes, 
				compilationOffset, 
				stringHeader);
			return entry.IsTypeEntryPresent == true ? entry : null;
		}

		private CompilationEntry CreateBaseTypeCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new BaseTypeCompilationEntry(compInStream, Attributes, stringHeader);
			return entry;
		}

		private CompilationEntry CreateTypedefCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new TypedefCompilationEntry(compInStream, 
				_parent,
				Attributes,
				compilationOffset,
				stringHeader);
			return entry.IsTypeEntryPresent == true ? entry : null;
		}

		private CompilationEntry CreateArrayTypeCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new ArrayTypeCompilationEntry(compInStream, 
				_parent,
				Attributes,
				compilationOffset,
				stringHeader);
			return entry.IsTypeEntryPresent == true ? entry : null;
		}

		private CompilationEntry CreateStructureTypeCompilationEntry(	CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new StructureTypeCompilationEntry(compInStream, 
				_parent,
				Attributes,
				compilationOffset,
				stringHeader);
			return entry;
		}

		private CompilationEntry CreateMemberCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new MemberCompilationEntry(compInStream, 
				_parent,
				Attributes,
				compilationOffset,
				stringHeader);
			return entry.IsTypeEntryPresent == true ? entry : null;
		}

		private CompilationEntry CreateEnumerationTypeCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new EnumerationTypeCompilationEntry(compInStream, 
				_parent,
				Attributes,
				compilationOffset,
				stringHeader);
			return entry;
		}

		private CompilationEntry CreateEnumeratorCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new EnumeratorCompilationEntry(compInStream, Attributes, stringHeader);
			return entry;
		}

		/// <summary>
		/// This entry reads every attribute value without using it, which leaves the stream at the
		/// start of the next entry even for tags that are not handled.
		/// </summary>
		private CompilationEntry CreateNotUsedCompilationEntry(CompilationStream compInStream, 
			long compilationOffset, 
			StringSectionHeader stringHeader)
		{
			var entry = new NotUsedCompilationEntry(	compInStream, 
				Attributes,
				stringHeader);
			return entry;
		}
		#endregion

		private delegate CompilationEntry TagCodeDelegate(CompilationStream inStream,
			long compilationOffset,
			StringSectionHeader stringHeader);

		private ICompilationEntryProvider _parent;
		/// <summary>
		/// Stays null for a null entry; CreateCompilationEntry never calls it then, because such an
		/// entry has no attributes.
		/// </summary>
		private TagCodeDelegate _tagCodeDelegate;
		private readonly LEB128Value _abbreviationCode;
		private readonly List<AbbreviationAttribute> _attributes = new List<AbbreviationAttribute>();
		private readonly byte _hasChild;

		public AbbreviationEntry(ObjectFileStream inStream, ICompilationEntryProvider parent)
		{
			_parent = parent;
			// The code is read first; an empty code ends the constructor, leaving the tag unread
			// and the attribute list empty.
			_abbreviationCode = new LEB128Value(inStream, false);
			if (_abbreviationCode.IsEmpty)
			{
				return;
			}

			// A tag value missing from the enum still casts without error and is routed to the
			// not-used factory.
			var tagCode = (TagCodes)new LEB128Value(inStream, false).Value;
			_tagCodeDelegate = GetTagCodeDelegate(tagCode);
			_hasChild = inStream.ReadByte();
			CreateAttributes(inStream);
		}

		/// <summary>
		/// Pairs are read until both the name and the form are empty, so a pair with only one empty
		/// part is still stored. For example, the pairs (3,8), (0,0) store one attribute.
		/// </summary>
		private void CreateAttributes(ObjectFileStream inStream)
		{
			var nameCodeLEB128 = new LEB128Value(inStream, false);
			var formCodeLEB128 = new LEB128Value(inStream, false);
			while (!(nameCodeLEB128.IsEmpty && formCodeLEB128.IsEmpty))
			{
				_attributes.Add(new AbbreviationAttribute(nameCodeLEB128, formCodeLEB128));
				nameCodeLEB128 = new LEB128Value(inStream, false);
				formCodeLEB128 = new LEB128Value(inStream, false);
			}
		}

		private TagCodeDelegate GetTagCodeDelegate(TagCodes tagCode)
		{
			switch (tagCode)
			{
				case TagCodes.DW_TAG_compile_unit:
					return CreateCompileUnitCompilationEntry;
				case TagCodes.DW_TAG_variable:
					return CreateVariableCompilationEntry;
				case TagCodes.DW_TAG_base_type:
					return CreateBaseTypeCompilationEntry;
				case TagCodes.DW_TAG_const_type:
				case TagCodes.DW_TAG_volatile_type:
					return CreateTypeModifierCompilationEntry;
				case TagCodes.DW_TAG_array_type:
					return CreateArrayTypeCompilationEntry;
				case TagCodes.DW_TAG_structure_type:
					return CreateStructureTypeCompilationEntry;
				case TagCodes.DW_TAG_member:
					return CreateMemberCompilationEntry;
				case TagCodes.DW_TAG_enumeration_type:
					return CreateEnumerationTypeCompilationEntry;
				case TagCodes.DW_TAG_typedef:
					return CreateTypedefCompilationEntry;
				case TagCodes.DW_TAG_enumerator:
					return CreateEnumeratorCompilationEntry;
				default:
					return CreateNotUsedCompilationEntry;
			}
		}

		public bool HasChild
		{
			get { return _hasChild == DW_CHILDREN_yes; }
		}

		public LEB128Value AbbreviationCode
		{
			get { return _abbreviationCode; }
		}

		public List<AbbreviationAttribute> Attributes
		{
			get { return _attributes; }
		}

		public bool IsNullEntry
		{
			get { return _abbreviationCode.IsEmpty; }
		}

		/// <summary>
		/// The stream must be positioned at this entry's attribute values. They are consumed in the
		/// order of the stored attributes, so that order must match the declaration.
		/// </summary>
		public CompilationEntry CreateCompilationEntry(ObjectFileStream inStream,
			long compilationOffset,
			StringSectionHeader stringHeader)
		{
			var compInStream = new CompilationStream(inStream);
			// With zero attributes, null is returned and the delegate is never called; this also
			// covers null entries.
			return _attributes.Count > 0 ? _tagCodeDelegate(compInStream, compilationOffset, stringHeader) : null;
		}
	}
}
