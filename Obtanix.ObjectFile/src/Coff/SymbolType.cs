using System;

namespace Obtanix.ObjectFile.Coff
{
	/// <summary>
	/// The 16-bit COFF symbol type: a basic type in the low four bits (T_CHAR 2 ... T_ULONG 15)
	/// and up to three derived types of two bits each above it (1 pointer, 2 function, 3 array).
	/// This class reads byte-addressed targets (PIC: char 8, int 16, long 32 bits); the TI targets
	/// use TICoff1SymbolType.
	/// </summary>
	public class SymbolType : IDataType
	{
		private const short T_CHAR = 2;
		private const short T_STRUCT = 8;
		private const short T_ENUM = 10;
		private const short T_UCHAR = 12;
		private const char DT_PTR = (char)1;
		private const char DT_FCN = (char)2;
		private const char DT_ARY = (char)3;

		private readonly short _rawValue;
		private readonly short _basicType;
		private readonly char[] _derivedTypes;

		public SymbolType(short rawValue, short basicType, char[] derivedTypes)
		{
			_rawValue = rawValue;
			_basicType = basicType;
			_derivedTypes = derivedTypes;
		}

		public static SymbolType Create(CoffFileHeader header, short rawValue)
		{
			if (header.VersionId == CoffFileHeader.TI_COFF_1_TYPE || header.VersionId == CoffFileHeader.TI_COFF_2_TYPE)
			{
				return new TICoff1.TICoff1SymbolType(rawValue);
			}

			return new SymbolType(rawValue, (short)(rawValue & 15), new[] { (char)((rawValue >> 4) & 3), (char)((rawValue >> 6) & 3), (char)((rawValue >> 8) & 3) });
		}

		public short BasicType
		{
			get { return _basicType; }
		}

		/// <summary>
		/// The symbol itself is an array (its outermost derived type).
		/// </summary>
		public bool Array
		{
			get { return _derivedTypes[0] == DT_ARY; }
		}

		public bool Pointer
		{
			get { return System.Array.IndexOf(_derivedTypes, DT_PTR) >= 0; }
		}

		public bool Function
		{
			get { return System.Array.IndexOf(_derivedTypes, DT_FCN) >= 0; }
		}

		/// <summary>
		/// A structure that is not an array of structures.
		/// </summary>
		public bool Struct
		{
			get { return _basicType == T_STRUCT && !Array; }
		}

		public bool Enum
		{
			get { return _basicType == T_ENUM && !Array; }
		}

		public bool Character
		{
			get { return _basicType == T_CHAR || _basicType == T_UCHAR; }
		}

		public virtual string BasicTypeAsString
		{
			get
			{
				switch (_basicType)
				{
					case 2:
						return "SignedInteger8";
					case 3:
					case 4:
					case 10:
						return "SignedInteger16";
					case 5:
						return "SignedInteger32";
					case 12:
						return "UnsignedInteger8";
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

		public virtual int WidthInBytes
		{
			get
			{
				switch (_basicType)
				{
					case 2:
					case 12:
						return 1;
					case 5:
					case 6:
					case 7:
					case 15:
						return 4;
					default:
						return 2;
				}
			}
		}

		public virtual bool SupportedType
		{
			get
			{
				switch (_basicType)
				{
					case 2:
					case 3:
					case 4:
					case 5:
					case 12:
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
		/// Row-major element address in bytes.
		/// </summary>
		public virtual uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes)
		{
			int offset = 0;
			for (int index = arrayElementIndices.Length - 1; index >= 0; index--)
			{
				int product = 1;
				for (int dimension = index + 1; dimension < dimensionSizes.Length; dimension++)
				{
					product *= dimensionSizes[dimension];
				}

				offset += arrayElementIndices[index] * product;
			}

			return (uint)(arrayAddress + WidthInBytes * offset);
		}

		/// <summary>
		/// One value of the basic type as decimal text; null for an unsupported type.
		/// </summary>
		public virtual string ReadValue(CoffFileInputStream stream)
		{
			switch (_basicType)
			{
				case 2:
					return Convert.ToString((sbyte)stream.ReadInteger8());
				case 12:
					return Convert.ToString((byte)stream.ReadInteger8());
				case 3:
				case 4:
				case 10:
					return Convert.ToString(stream.ReadInteger16());
				case 13:
				case 14:
					return Convert.ToString((ushort)stream.ReadUnsignedInteger16());
				case 5:
					return Convert.ToString(stream.ReadInteger32());
				case 15:
					return Convert.ToString((uint)stream.ReadUnsignedInteger32());
				default:
					return null;
			}
		}

		public override string ToString()
		{
			return string.Format("0x{0:X4}", _rawValue);
		}
	}
}
