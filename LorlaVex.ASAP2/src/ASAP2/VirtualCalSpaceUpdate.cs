/*
 * Lays out ASAP2 objects in two virtual address spaces. It walks the variable declarations in
 * table-then-item order and gives each matching characteristic, measurement or axis the next free
 * address in its space. Writable declarations go to the calibration space and all others to the
 * measurement space, and each cursor then advances by the size CalculateSize derives, so objects
 * sit back to back. Enum arrays and bitfield bits are addressed by helper methods, and the final
 * cursor positions become the two memory segments of the first module. Callers set A2l and
 * VarDecs, and optionally MessageManager, before calling Update.
 */
using System;
using System.Collections.Generic;

using LorlaVex.ASAP2.DataModel;
using LorlaVex.TDB.DataModel;

namespace LorlaVex.ASAP2
{
	public class VirtualCalSpaceUpdate : IAddressUpdate
	{
		A2l a2l;
		IMessageCollector messageManager;
		TDB.DataModel.VarDec[] varDecs;
		/// <summary>
		/// Rebuilt at the start of every Update call, so repeated calls walk the same order.
		/// </summary>
		SortedDictionary<uint, VarDec> sortedVarDecs = new SortedDictionary<uint, VarDec>();

		public A2l A2l
		{
			get { return a2l; }
			set { a2l = value; }
		}

		public IMessageCollector MessageManager
		{
			get { return messageManager; }
			set { messageManager = value; }
		}

		public TDB.DataModel.VarDec[] VarDecs
		{
			get { return varDecs; }
			set { varDecs = value; }
		}

		public void Update()
		{
			// Index 0 is the calibration cursor and index 1 the measurement cursor. Both restart
			// from the fixed starts on each call, and segmentNames uses the same indices in
			// warnings.
			uint[] baseAddress = new uint[] { calSpaceStart, variableSpaceStart };
			string[] segmentNames = new string[] { "Adjustable", "Measurement" };

			if (VarDecs == null)
			{
				throw new Exception("No VarDecs available");
			}

			if ((A2l == null) || (A2l.Project == null) || (A2l.Project.Modules == null) || (A2l.Project.Modules.Length == 0))
			{
				throw new Exception("Invalid ASAP2 file");
			}

			sortedVarDecs.Clear();
			foreach (TDB.DataModel.VarDec v in VarDecs)
			{
				// Packs Table into the upper half and Item into the lower half, so for Item values
				// below 0x10000 the order is by Table, then by Item. For example, Table 2 and Item
				// 5 give 0x00020005.
				uint key = (uint) ((v.Table << 16) | v.Item);
				// SortedDictionary.Add throws ArgumentException when two declarations produce the
				// same key.
				sortedVarDecs.Add(key, v);
			}

			{
				// Only the first module is consulted, and names must be unique within each list,
				// because Dictionary.Add throws on a duplicate name.
				Dictionary<string, Characteristic> charLookup = new Dictionary<string, Characteristic>();
				if (A2l.Project.Modules[0].Characteristics != null)
				{
					foreach (Characteristic ch in A2l.Project.Modules[0].Characteristics)
					{
						charLookup.Add(ch.Name, ch);
					}
				}

				Dictionary<string, Measurement> measLookup = new Dictionary<string, Measurement>();
				if (A2l.Project.Modules[0].Measurements != null)
				{
					foreach (Measurement me in A2l.Project.Modules[0].Measurements)
					{
						measLookup.Add(me.Name, me);
					}
				}

				Dictionary<string, AxisPts> axisLookup = new Dictionary<string, AxisPts>();
				if (A2l.Project.Modules[0].AxisPts != null)
				{
					foreach (AxisPts ax in A2l.Project.Modules[0].AxisPts)
					{
						axisLookup.Add(ax.Name, ax);
					}
				}

				foreach (VarDec v in sortedVarDecs.Values)
				{
					// An access string containing w or W selects the calibration space: "RW" gives
					// 0 and "R" gives 1.
					int i = v.Access.ToLower().Contains("w") ? 0 : 1;

					// The lookup order settles overlaps: a name present both as a characteristic
					// and as a measurement is addressed only as the characteristic.
					if (charLookup.ContainsKey(v.Name))
					{
						// The unchecked cast keeps the bit pattern, so a calibration address such
						// as 0x80000000 is stored as -2147483648.
						charLookup[v.Name].Address = (int) baseAddress[i];
					}
					else if (measLookup.ContainsKey(v.Name))
					{
						measLookup[v.Name].EcuAddress = new EcuAddress((int) baseAddress[i]);
					}
					else if (axisLookup.ContainsKey(v.Name))
					{
						axisLookup[v.Name].Address = (int) baseAddress[i];
					}
					else if (v.Class == ClassID.ENUM)
					{
						AddressForEnumFields(v, baseAddress[i], charLookup, measLookup);
					}
					else if (v.Class == ClassID.RECORD || v.Class == ClassID.RECORD_LAYOUT)
					{
						AddressForRecordFields(v, baseAddress[i], charLookup, measLookup, axisLookup);
					}
					else
					{
						LogWarning(String.Format("{0} object '{1}' could not be found in ASAP2 file", segmentNames[i], v.Name));
					}

					// if the corresponding object is a bitfield then address its associated bits, too
					if (v.Class == ClassID.BITFLD)
					{
						AddressForAllBits(v, baseAddress[i], charLookup, measLookup);
					}

					// A size of 0, which CalculateSize returns after logging an error, leaves the
					// cursor in place, so the next object shares this address. For example, if the
					// type is 4 bytes, a value at 0x80000000 moves the calibration cursor to
					// 0x80000004.
					baseAddress[i] += CalculateSize(v);

				}

				// set memory segment information in A2l module
				if (A2l.Project.Modules[0].ModPar == null)
				{
					A2l.Project.Modules[0].ModPar = new ModPar();
				}

				// Replaces any existing segments. Each length is the number of bytes laid out in
				// that space during this call; for example, a calibration cursor ending at
				// 0x80000010 gives a CAL length of 16.
				A2l.Project.Modules[0].ModPar.MemorySegments = new MemorySegment[]
					{
						new MemorySegment("CAL", PrgType.CODE, MemoryType.CALIBRATION_EEPROM, (int)calSpaceStart, (int)(baseAddress[0] - calSpaceStart)),
						new MemorySegment("MeasRAM", PrgType.DATA, MemoryType.RAM, (int)variableSpaceStart, (int)(baseAddress[1] - variableSpaceStart))
					};

				// Set alignment to 1
				A2l.Project.Modules[0].ModCommon.AlignmentByte = new AlignmentDefinition(1);
				// Alignment 1 matches the layout above, which places each object at the exact end
				// of the previous one with no padding.
				A2l.Project.Modules[0].ModCommon.AlignmentFloat32 = new AlignmentDefinition(1);
				A2l.Project.Modules[0].ModCommon.AlignmentFloat64 = new AlignmentDefinition(1);
				A2l.Project.Modules[0].ModCommon.AlignmentLong = new AlignmentDefinition(1);
				A2l.Project.Modules[0].ModCommon.AlignmentWord = new AlignmentDefinition(1);
			}
		}

		/// <summary>
		/// assign address to Bits associated with a Bitfield
		/// </summary>
		void AddressForAllBits(VarDec varDec, uint baseAddress, Dictionary<string, Characteristic> charLookup, Dictionary<string, Measurement> measLookup)
		{
			// A null Bits list addresses nothing. Each bit is looked up under the name
			// Rules.BitfieldBitName builds from the bitfield name and the bit name.
			if (varDec.Bits != null)
			{
				foreach (Bit bt in varDec.Bits)
				{
					string bitName = Rules.BitfieldBitName(varDec.Name, bt.Name);

					if (charLookup.ContainsKey(bitName))
					{
						// assume address fits into int32!
						charLookup[bitName].Address = (int) baseAddress;
					}
					else if (measLookup.ContainsKey(bitName))
					{
						// assume address fits into int32!
						measLookup[bitName].EcuAddress = new EcuAddress((int) baseAddress);
					}
					else
					{
						LogWarning(String.Format("Bitfield bit '{0}' could not be found in ASAP2 file", bitName));
					}
				}
			}
		}

		/// <summary>
		/// Gives each element of an enum array its own address, stepping column by column within
		/// each row by the element size. With RowLen 2, ColLen 3 and 2-byte elements, element (0,2)
		/// gets base+4 and element (1,0) gets base+6. Elements missing from the lookups are warned
		/// about but still take up their space.
		/// </summary>
		void AddressForEnumFields(VarDec varDec, uint baseAddress, Dictionary<string, Characteristic> charLookup, Dictionary<string, Measurement> measLookup)
		{
			// special addressing for EnumArray
			int a = (int) baseAddress;
			int sizeOfElement = (int) Utilities.SizeOfTypeID(varDec.Type);

			for (int r = 0; r < varDec.RowLen; r++)
			{
				for (int c = 0; c < varDec.ColLen; c++)
				{
					string name = Rules.EnumArrayElementName(varDec, r, c);

					if (charLookup.ContainsKey(name))
					{
						charLookup[name].Address = a;
					}
					else if (measLookup.ContainsKey(name))
					{
						measLookup[name].EcuAddress = new EcuAddress(a);
					}
					else
					{
						LogWarning(String.Format("EnumArray element '{0}' could not be found in ASAP2 file", name));
					}

					a += sizeOfElement;
				}
			}
		}

		void AddressForRecordFields(VarDec varDec, uint baseAddress, Dictionary<string, Characteristic> charLookup, Dictionary<string, Measurement> measLookup, Dictionary<string, AxisPts> axisLookup)
		{
			LogWarning(String.Format("Record element '{0}' could not be found in ASAP2 file", varDec.Name));
		}

		/// <summary>
		/// Returns the byte size of one declaration, or logs an error and returns 0 when the size
		/// cannot be derived. For example, a MAP_SCANNER whose row and column prelookups have
		/// OrdArrayLen 4 and 5, with a 2-byte type, gives 4 × 5 × 2 = 40 bytes.
		/// </summary>
		private uint CalculateSize(TDB.DataModel.VarDec v)
		{
			switch (v.Class)
			{
				case ClassID.RECORD:
				case ClassID.RECORD_LAYOUT:
					return v.ByteLen;
				case ClassID.VALUE_BLOCK:
				case ClassID.ENUM:
					return (uint)(v.ColLen * v.RowLen * Utilities.SizeOfTypeID(v.Type));
				case ClassID.BITFLD:
				case ClassID.CURVE:
				case ClassID.VALUE:
					return LorlaVex.TDB.DataModel.Utilities.SizeOfTypeID(v.Type);
				case ClassID.MAP:
					// The first declaration whose name equals Prelookup supplies the count: the
					// size is that prelookup's OrdArrayLen times this table's element size.
					foreach (TDB.DataModel.VarDec p in VarDecs)
					{
						if (p.Name == v.Prelookup)
						{
							return p.OrdArrayLen * Utilities.SizeOfTypeID(v.Type);
						}
					}

					LogError(String.Format("Could not follow prelookup '{0}' of table {1}", v.Prelookup, v.Name));
					break;
				case ClassID.MAP_SCANNER:
					TDB.DataModel.VarDec rowVarDec = null, colVarDec = null;
					// The loop does not stop at a match, so when names repeat, the last match wins
					// for the row and for the column.
					foreach (TDB.DataModel.VarDec p in VarDecs)
					{
						if (p.Name == v.RowPrelookup)
						{
							rowVarDec = p;
						}
						// Row and column may use the same prelookup.
						if (p.Name == v.ColPrelookup)
						{
							colVarDec = p;
						}
					}

					if (rowVarDec == null)
					{
						LogError(String.Format("Could not follow row prelookup '{0}' of table {1}", v.RowPrelookup, v.Name));
					}
					else if (colVarDec == null)
					{
						LogError(String.Format("Could not follow column prelookup '{0}' of table {1}", v.ColPrelookup, v.Name));
					}
					else
					{
						return (uint)(rowVarDec.OrdArrayLen * colVarDec.OrdArrayLen * Utilities.SizeOfTypeID(v.Type));
					}
					break;
				case ClassID.VALUE_ARRAY:
					return v.OrdArrayLen * Utilities.SizeOfTypeID(v.Type);
				case ClassID.VALUE_STRING:
					// Strings use TextLen directly, with no element-size factor.
					return v.TextLen;
				default:
					LogError(String.Format("Unable to determine size of {0} with class {1}", v.Name, v.Class));
					break;
			}

			return 0;
		}

		/// <summary>
		/// The message is dropped when no MessageManager is set; the same holds for the other log
		/// methods.
		/// </summary>
		void LogError(string src)
		{
			if (MessageManager != null)
				MessageManager.Add(new Message(MessageCategory.Error, src));
		}

		void LogWarning(string src)
		{
			if (MessageManager != null)
				MessageManager.Add(new Message(MessageCategory.Warning, src));
		}

		void LogDetail(string src)
		{
			if (MessageManager != null)
				MessageManager.Add(new Message(MessageCategory.Detail, src));
		}

		uint calSpaceStart = 0x80000000;
		uint variableSpaceStart = 0x40000000;
	}
}
