using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	/// <summary>
	/// A base type (char, int, float ...): its encoding and byte size decide how values are read.
	/// </summary>
	internal class BaseTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		/// <summary>
		/// Stays empty when there is no DW_AT_name.
		/// </summary>
		private readonly string _name = string.Empty;
		private readonly AbbreviationAttribute.BaseTypeEncodings _encoding;
		private readonly int _sizeInBytes;

		public BaseTypeCompilationEntry(CompilationStream inStream, List<AbbreviationAttribute> attributes, StringSectionHeader stringHeader)
		{
			// Values sit back to back in the stream, so each attribute must be read or consumed
			// exactly once, in declaration order.
			foreach (AbbreviationAttribute attribute in attributes)
			{
				switch (attribute.NameCode)
				{
					case AbbreviationAttribute.NameCodes.DW_AT_name:
						// DW_FORM_string is stored inline. Any other form is read as a
						// string-section pointer.
						_name = attribute.FormCode == AbbreviationAttribute.FormCodes.DW_FORM_string
							? attribute.GetName(inStream)
							: stringHeader.GetStringFromPointer(attribute.GetStringPointer(inStream));
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_encoding:
						_encoding = (AbbreviationAttribute.BaseTypeEncodings)attribute.GetConstantValue(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_byte_size:
						_sizeInBytes = attribute.GetConstantValue(inStream);
						break;
					default:
						attribute.ConsumeAttributeValue(inStream);
						break;
				}
			}
		}

		public int SizeInBytes
		{
			get { return _sizeInBytes; }
		}

		/// <summary>
		/// The data type, or null for an encoding and size that cannot be read (e.g. double).
		/// </summary>
		private DataType CreateDataType()
		{
			try
			{
				// The DataType constructor throws NotImplementedException for combinations it
				// cannot read.
				return new DataType(_encoding, _sizeInBytes, _name);
			}
			catch (NotImplementedException)
			{
				return null;
			}
		}

		/// <summary>
		/// The value at the address, or null where the file holds none.
		/// </summary>
		private static string ValueAt(uint address, DataType dataType, IElfHeader elfHeader)
		{
			try
			{
				return elfHeader.ValueAt(address, dataType);
			}
			catch (ArgumentException)
			{
				// The data item is still reported, with a null value.
				return null;
			}
		}

		public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			DataType dataType = CreateDataType();
			if (dataType == null)
			{
				return;
			}

			listener.OnDataItem(name, address, dataType, ValueAt(address, dataType, elfHeader));
		}

		/// <summary>
		/// Only one-byte types hold characters.
		/// </summary>
		public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			DataType dataType = CreateDataType();
			// An empty array has no first address to report.
			if (dataType == null || _sizeInBytes != 1 || charAddresses.Length == 0)
			{
				return;
			}

			string[] values = charAddresses.Select(address => ValueAt(address, dataType, elfHeader)).ToArray();
			listener.OnPotentialString(name, charAddresses[0], dataType, values, charAddresses.Length);
		}

		public IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			bool isSigned = _encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed
				|| _encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_signed_char;
			bool isUnsigned = _encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned
				|| _encoding == AbbreviationAttribute.BaseTypeEncodings.DW_ATE_unsigned_char;
			// Only 1-, 2- and 4-byte integers are described. For example, a 2-byte unsigned type
			// gives IntegerDescriptor(16, false); booleans, floats and 8-byte types give null.
			if ((!isSigned && !isUnsigned) || (_sizeInBytes != 1 && _sizeInBytes != 2 && _sizeInBytes != 4))
			{
				return null;
			}

			return new IntegerDescriptor(_sizeInBytes * 8, isSigned);
		}

		public EventStatusDescriptor BuildEventStatusDescriptor()
		{
			return null;
		}
	}
}
