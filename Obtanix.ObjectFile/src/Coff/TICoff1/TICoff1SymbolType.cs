/*
 * Decodes a raw 16-bit symbol type word: the low 4 bits are the basic type code, and bits 4–9 are
 * three 2-bit derived-type fields. For example, 0x0024 gives basic type 4 and derived fields 2, 0,
 * 0. A raw value of 0 is treated as basic type 1. The switches on the basic code give a type name,
 * a width, a supported flag and a way to read one value.
 */
using System;

namespace Obtanix.ObjectFile.Coff.TICoff1
{

	public class TICoff1SymbolType : SymbolType
	{
		// Constructors...

		public TICoff1SymbolType(short rawValue)
			: base(rawValue, (short)(rawValue != 0 ? rawValue & 15 : 1), new[] { (char)((rawValue >> 4) & 3), (char)((rawValue >> 6) & 3), (char)((rawValue >> 8) & 3) })
		{
		}

		// Properties...
		
		public override string BasicTypeAsString
		{
			get
			{
				switch (BasicType)
				{
					case 2:
					case 3:
					case 4:
					case 10:
						return "SignedInteger16";
					case 5:
						return "SignedInteger32";
					case 6:
					case 7:
						return "Float";
					case 12:
					case 13:
					case 14:
						return "UnsignedInteger16";
					case 15:
						return "UnsignedInteger32";
					default:
						return string.Empty;
				}
			}
		}

		public override int WidthInBytes
		{
			get
			{
				// Codes listed in neither case keep this default width of 2.
				var result = 2;
				switch (BasicType) 
				{
					case 2:
					case 3:
					case 4:
					case 10:
					case 13:
					case 14:
						result = 2;
						break;
					case 5:
					case 6:
					case 15:
						result = 4;
						break;
				}

				return result;
			}
		}

		public override bool SupportedType
		{
			get
			{
				switch (BasicType)
				{
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 13:
					case 14:
					case 15:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Builds a row-major element offset: each index is multiplied by the product of the sizes
		/// of all later dimensions. For indices [1,2] with dimensions [3,4], the offset is 2·1 +
		/// 1·4 = 6. With a width of 4, that gives 24 bytes, and integer division by 2 adds 12 to
		/// the address.
		/// </summary>
		public override uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
		{
			var offset = 0;
			for (var elementIndex = arrayElementIndices.Length - 1; elementIndex >= 0; elementIndex--) 
			{
				var product = 1;

				for (var dimensionIndex = elementIndex + 1; dimensionIndex < dimensionSizes.Length; dimensionIndex++)
				{
					product = product * dimensionSizes[dimensionIndex];
				}

				offset = offset + arrayElementIndices[elementIndex] * product;
			}

			return (uint)(arrayAddress + (this.WidthInBytes * offset) / 2);
		}

		/// <summary>
		/// Returns the value as decimal text. Cases 5, 6 and 15 read a signed 32-bit integer, the
		/// other listed codes read an unsigned 16-bit integer, and any other code returns null
		/// without reading.
		/// </summary>
		public override string ReadValue(CoffFileInputStream stream)
		{
			switch (BasicType)
			{
				case 2:
				case 3:
				case 4:
				case 10:
				case 12:
				case 13:
				case 14:
					return Convert.ToString(stream.ReadUnsignedInteger16());
				case 5:
				case 6:
				case 15:
					return Convert.ToString(stream.ReadInteger32());
				default:
					return null;
			}
		}
	}
}
