/*
 * Builds an array type from its DWARF attributes, then expands a variable of that type into one
 * variable per element, plus an optional string and event-status definition. The element count and
 * element addresses come from the array's byte size and an element size. That element size is the
 * stride when one is given, and the element type's size otherwise.
 */
using System.Collections.Generic;
using System.Text;
using Obtanix.ObjectFile.ELF.Dwarf.Abbreviation;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation
{
	internal class ArrayTypeCompilationEntry : CompilationEntry, ITypeCompilationEntry
	{
		private ITypeCompilationEntry _typeEntry;
		private int _sizeInBytes = -1;
		private int _elementSizeInBits = -1;

		public ArrayTypeCompilationEntry(CompilationStream inStream,
			ICompilationEntryProvider compEntryProvider,
			List<AbbreviationAttribute> attributes,
			long compilationOffset,
			StringSectionHeader stringHeader)
		{
			int typeOffset = -1;
			// Every attribute must be read or consumed in declaration order, even when unused, so
			// the stream stays aligned with the next attribute.
			foreach (AbbreviationAttribute attribute in attributes)
			{
				switch (attribute.NameCode)
				{
					case AbbreviationAttribute.NameCodes.DW_AT_name:
						attribute.ConsumeAttributeValue(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_type:
						typeOffset = attribute.GetType(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_byte_size:
						_sizeInBytes = attribute.GetConstantValue(inStream);
						break;
					case AbbreviationAttribute.NameCodes.DW_AT_stride_size:
						_elementSizeInBits = attribute.GetConstantValue(inStream);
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
			// With no type attribute this step is skipped, _typeEntry stays null and
			// IsTypeEntryPresent is false, so the factory drops this entry.
			_typeEntry = (ITypeCompilationEntry) GetReferenceEntry(inStream, compEntryProvider, compilationOffset, typeOffset, stringHeader);
		}

		public bool IsTypeEntryPresent
		{
			get { return _typeEntry != null; }
		}

		public void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			// Arrays without a byte size are skipped entirely, because the element count cannot be
			// derived; without a stride the element size is the element type's size.
			if (_sizeInBytes < 1)
			{
				return;
			}

			if (_typeEntry == null)
			{
				return;
			}

			if (ElementSizeInBytes < 1)
			{
				return;
			}

			// For byte size 12 and an element size of 4, this builds name[0], name[1] and name[2]
			// at address, address+4 and address+8.
			for (int i = 0; i < ElementCount; i++)
			{
				string elementName = name + '[' + i + ']';
				_typeEntry.BuildVariable(elementName, GetElementAddress(address, i), listener, elfHeader);
			}

			BuildString(name, address, listener, elfHeader);

			// The event-status descriptor comes from the element type and, when present, is named
			// after the whole array.
			Sid.Descriptors.EventStatusDescriptor descriptor = BuildEventStatusDescriptor();
			if (descriptor != null)
			{
				descriptor.Name = new Sid.Descriptors.ParameterName(name);
				listener.OnEventsStatusDefinition(descriptor, address);
			}
		}

		public Sid.Descriptors.EventStatusDescriptor BuildEventStatusDescriptor()
		{
			return _typeEntry.BuildEventStatusDescriptor();
		}

		public Sid.Descriptors.IDataTypeDescriptor BuildDataTypeDescriptor()
		{
			// A string descriptor is produced only when the element type yields an
			// IntegerDescriptor, with one ASCII character per element.
			var typeDescriptor = _typeEntry.BuildDataTypeDescriptor() as Sid.Descriptors.IntegerDescriptor;
			return typeDescriptor == null
				? null
				: new Sid.Descriptors.StringDescriptor(Encoding.ASCII, ElementCount);
		}

		public int SizeInBytes
		{
			get { return _sizeInBytes; }
		}

		public void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			
		}

		private bool BuildStatusEvent(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			return false;
		}

		private int ElementSizeInBytes
		{
			get
			{
				// The stride is given in bits. With a 16-bit stride and an element type of 4
				// bytes, the sizes differ, so the element size is 2 and a 12-byte array has 6
				// elements.
				return _elementSizeInBits != -1 && (_typeEntry.SizeInBytes != _elementSizeInBits / 8)
						? _elementSizeInBits / 8
						: _typeEntry.SizeInBytes;
			}
		}

		private int ElementCount
		{
			get
			{
				var elementSize = ElementSizeInBytes;
				// An element size below 1 gives 0 elements instead of dividing by zero.
				return elementSize < 1 ? 0 : _sizeInBytes / elementSize;
			}
		}

		private uint GetElementAddress(uint baseAddress, int index)
		{
			return (uint) (baseAddress + index * ElementSizeInBytes);
		}

		/// <summary>
		/// Collects every element address and lets the element type decide whether the array forms
		/// a string.
		/// </summary>
		private void BuildString(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader)
		{
			var charAddresses = new uint[ElementCount];
			for (int i = 0; i < charAddresses.Length; i++)
			{
				charAddresses[i] = GetElementAddress(address, i);
			}

			_typeEntry.BuildString(name, charAddresses, listener, elfHeader);
		}
	}
}
