using System;
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Abbreviation
{
	/// <summary>
	/// One (name, form) pair of an abbreviation declaration. The Get methods read the value of
	/// this attribute at the stream position, in the way its form stores it (DWARF 2 to 4, 32-bit
	/// targets).
	/// </summary>
	internal class AbbreviationAttribute
	{
		public enum NameCodes
		{
			DW_AT_sibling = 0x01,
			DW_AT_location = 0x02,
			DW_AT_name = 0x03,
			DW_AT_byte_size = 0x0b,
			DW_AT_bit_offset = 0x0c,
			DW_AT_bit_size = 0x0d,
			DW_AT_stmt_list = 0x10,
			DW_AT_low_pc = 0x11,
			DW_AT_high_pc = 0x12,
			DW_AT_language = 0x13,
			DW_AT_comp_dir = 0x1b,
			DW_AT_const_value = 0x1c,
			DW_AT_producer = 0x25,
			DW_AT_stride_size = 0x2e,
			DW_AT_upper_bound = 0x2f,
			DW_AT_data_member_location = 0x38,
			DW_AT_decl_file = 0x3a,
			DW_AT_decl_line = 0x3b,
			DW_AT_declaration = 0x3c,
			DW_AT_encoding = 0x3e,
			DW_AT_external = 0x3f,
			DW_AT_specification = 0x47,
			DW_AT_type = 0x49,
		}

		public enum FormCodes
		{
			DW_FORM_addr = 0x01,
			DW_FORM_block2 = 0x03,
			DW_FORM_block4 = 0x04,
			DW_FORM_data2 = 0x05,
			DW_FORM_data4 = 0x06,
			DW_FORM_data8 = 0x07,
			DW_FORM_string = 0x08,
			DW_FORM_block = 0x09,
			DW_FORM_block1 = 0x0a,
			DW_FORM_data1 = 0x0b,
			DW_FORM_flag = 0x0c,
			DW_FORM_sdata = 0x0d,
			DW_FORM_strp = 0x0e,
			DW_FORM_udata = 0x0f,
			DW_FORM_ref_addr = 0x10,
			DW_FORM_ref1 = 0x11,
			DW_FORM_ref2 = 0x12,
			DW_FORM_ref4 = 0x13,
			DW_FORM_ref8 = 0x14,
			DW_FORM_ref_udata = 0x15,
			DW_FORM_indirect = 0x16,
			DW_FORM_sec_offset = 0x17,
			DW_FORM_exprloc = 0x18,
			DW_FORM_flag_present = 0x19,
			DW_FORM_ref_sig8 = 0x20,
		}

		public enum BaseTypeEncodings
		{
			DW_ATE_address = 0x1,
			DW_ATE_boolean = 0x2,
			DW_ATE_complex_float = 0x3,
			DW_ATE_float = 0x4,
			DW_ATE_signed = 0x5,
			DW_ATE_signed_char = 0x6,
			DW_ATE_unsigned = 0x7,
			DW_ATE_unsigned_char = 0x8,
		}

		private const byte DW_OP_addr = 0x03;
		private const byte DW_OP_plus_uconst = 0x23;

		private readonly NameCodes _nameCode;
		/// <summary>
		/// Not readonly, because ResolveIndirectForm replaces DW_FORM_indirect with the form read
		/// from the stream.
		/// </summary>
		private FormCodes _formCode;

		public AbbreviationAttribute(LEB128Value nameCode, LEB128Value formCode)
		{
			_nameCode = (NameCodes)nameCode.Value;
			_formCode = (FormCodes)formCode.Value;
		}

		public NameCodes NameCode
		{
			get { return _nameCode; }
		}

		public FormCodes FormCode
		{
			get { return _formCode; }
		}

		/// <summary>
		/// Reads past the value.
		/// </summary>
		public void ConsumeAttributeValue(ObjectFileStream inStream)
		{
			// Resolved first, so that the switch sees the real form.
			ResolveIndirectForm(inStream);
			switch (_formCode)
			{
				// This form stores no bytes.
				case FormCodes.DW_FORM_flag_present:
					break;
				case FormCodes.DW_FORM_string:
					inStream.ReadString();
					break;
				case FormCodes.DW_FORM_block:
				case FormCodes.DW_FORM_exprloc:
				case FormCodes.DW_FORM_block1:
				case FormCodes.DW_FORM_block2:
				case FormCodes.DW_FORM_block4:
					ReadBlock(inStream);
					break;
				case FormCodes.DW_FORM_sdata:
					new LEB128Value(inStream, true);
					break;
				case FormCodes.DW_FORM_udata:
				case FormCodes.DW_FORM_ref_udata:
					new LEB128Value(inStream, false);
					break;
				default:
					// FixedSize throws FormatException for any form it does not list.
					inStream.SkipBytes(FixedSize());
					break;
			}
		}

		/// <summary>
		/// A reference to another entry, as an offset from the start of the compilation unit.
		/// </summary>
		public int GetType(ObjectFileStream inStream)
		{
			return (int)GetConstant(inStream);
		}

		public string GetName(ObjectFileStream inStream)
		{
			ResolveIndirectForm(inStream);
			// A strp value is a 4-byte offset into the string section, not the string itself.
			if (_formCode == FormCodes.DW_FORM_strp)
			{
				throw new InvalidOperationException("A string pointer is read with GetStringPointer.");
			}

			return inStream.ReadString();
		}

		public uint GetStringPointer(ObjectFileStream inStream)
		{
			ResolveIndirectForm(inStream);
			// Always 4 bytes, whatever the form.
			return inStream.ReadUnsignedInteger32();
		}

		public int GetConstantValue(ObjectFileStream inStream)
		{
			return (int)GetConstant(inStream);
		}

		public int GetBitSize(ObjectFileStream inStream)
		{
			return (int)GetConstant(inStream);
		}

		/// <summary>
		/// A constant (DWARF 3 and later) or, in DWARF 2, a location block
		/// "DW_OP_plus_uconst offset".
		/// </summary>
		public uint GetMemberOffset(ObjectFileStream inStream)
		{
			ResolveIndirectForm(inStream);
			if (!IsBlock)
			{
				return (uint)GetConstant(inStream);
			}

			byte[] block = ReadBlock(inStream);
			// The block needs at least the opcode and one LEB128 byte.
			if (block.Length < 2 || block[0] != DW_OP_plus_uconst)
			{
				throw new FormatException("Unsupported member location expression.");
			}

			uint offset = 0;
			int shift = 0;
			// Unsigned LEB128, 7 bits per byte, low group first. For example 0x90 0x01 gives 0x10
			// + (1 << 7) = 144.
			for (int i = 1; i < block.Length; i++, shift += 7)
			{
				offset |= (uint)(block[i] & 0x7f) << shift;
				if ((block[i] & 0x80) == 0)
				{
					break;
				}
			}

			return offset;
		}

		/// <summary>
		/// The static address of a location "DW_OP_addr address"; null for any other location
		/// (registers, the stack, location lists).
		/// </summary>
		public uint? GetLocation(ObjectFileStream inStream)
		{
			ResolveIndirectForm(inStream);
			if (!IsBlock)
			{
				// A non-block location, such as a location list offset, is still read past so the
				// stream stays on the next attribute.
				ConsumeAttributeValue(inStream);
				return null;
			}

			byte[] block = ReadBlock(inStream);
			// Only an opcode plus a 4-byte address is accepted. Longer expressions give null.
			if (block.Length != 5 || block[0] != DW_OP_addr)
			{
				return null;
			}

			// BitConverter reads the four address bytes in the host's byte order.
			return BitConverter.ToUInt32(block, 1);
		}

		/// <summary>
		/// A flag value; DW_FORM_flag_present is true without reading anything.
		/// </summary>
		public bool GetFlag(ObjectFileStream inStream)
		{
			ResolveIndirectForm(inStream);
			// Short-circuits, so DW_FORM_flag_present reads nothing from the stream.
			return _formCode == FormCodes.DW_FORM_flag_present || GetConstant(inStream) != 0;
		}

		private bool IsBlock
		{
			get
			{
				return _formCode == FormCodes.DW_FORM_block || _formCode == FormCodes.DW_FORM_block1
					|| _formCode == FormCodes.DW_FORM_block2 || _formCode == FormCodes.DW_FORM_block4
					|| _formCode == FormCodes.DW_FORM_exprloc;
			}
		}

		/// <summary>
		/// A DW_FORM_indirect value starts with the form actually used.
		/// </summary>
		private void ResolveIndirectForm(ObjectFileStream inStream)
		{
			if (_formCode == FormCodes.DW_FORM_indirect)
			{
				// The form code itself is stored as unsigned LEB128.
				_formCode = (FormCodes)new LEB128Value(inStream, false).Value;
			}
		}

		private long GetConstant(ObjectFileStream inStream)
		{
			ResolveIndirectForm(inStream);
			switch (_formCode)
			{
				case FormCodes.DW_FORM_data1:
				case FormCodes.DW_FORM_ref1:
				case FormCodes.DW_FORM_flag:
					return inStream.ReadByte();
				case FormCodes.DW_FORM_data2:
				case FormCodes.DW_FORM_ref2:
					return inStream.ReadUnsignedInteger16();
				case FormCodes.DW_FORM_data4:
				case FormCodes.DW_FORM_ref4:
				// These offsets are 4 bytes, as in the 32-bit DWARF format.
				case FormCodes.DW_FORM_ref_addr:
				case FormCodes.DW_FORM_sec_offset:
				case FormCodes.DW_FORM_addr:
				case FormCodes.DW_FORM_strp:
					return inStream.ReadUnsignedInteger32();
				case FormCodes.DW_FORM_data8:
				case FormCodes.DW_FORM_ref8:
					// Values above long.MaxValue wrap to negative numbers.
					return (long)inStream.ReadUnsignedInteger64();
				case FormCodes.DW_FORM_sdata:
					return new LEB128Value(inStream, true).Value;
				case FormCodes.DW_FORM_udata:
				case FormCodes.DW_FORM_ref_udata:
					// The cast to uint keeps large values positive. For example, an int Value of
					// -1 becomes 4294967295.
					return (uint)new LEB128Value(inStream, false).Value;
				case FormCodes.DW_FORM_flag_present:
					return 1;
				default:
					throw new FormatException("Attribute " + _nameCode + " has no constant form (" + _formCode + ").");
			}
		}

		private byte[] ReadBlock(ObjectFileStream inStream)
		{
			int length;
			switch (_formCode)
			{
				case FormCodes.DW_FORM_block1:
					length = inStream.ReadByte();
					break;
				case FormCodes.DW_FORM_block2:
					length = inStream.ReadUnsignedInteger16();
					break;
				case FormCodes.DW_FORM_block4:
					length = (int)inStream.ReadUnsignedInteger32();
					break;
				default:
					// DW_FORM_block and DW_FORM_exprloc carry an unsigned LEB128 length.
					length = new LEB128Value(inStream, false).Value;
					break;
			}

			var block = new byte[length];
			inStream.Read(block);
			return block;
		}

		private int FixedSize()
		{
			switch (_formCode)
			{
				case FormCodes.DW_FORM_data1:
				case FormCodes.DW_FORM_ref1:
				case FormCodes.DW_FORM_flag:
					return 1;
				case FormCodes.DW_FORM_data2:
				case FormCodes.DW_FORM_ref2:
					return 2;
				case FormCodes.DW_FORM_addr:
				case FormCodes.DW_FORM_data4:
				case FormCodes.DW_FORM_ref4:
				case FormCodes.DW_FORM_ref_addr:
				case FormCodes.DW_FORM_strp:
				case FormCodes.DW_FORM_sec_offset:
					return 4;
				case FormCodes.DW_FORM_data8:
				case FormCodes.DW_FORM_ref8:
				// DW_FORM_ref_sig8 is only skipped; GetConstant does not read it.
				case FormCodes.DW_FORM_ref_sig8:
					return 8;
				default:
					throw new FormatException("Unsupported attribute form " + _formCode + ".");
			}
		}
	}
}
