using System;
using System.Xml.Serialization;

namespace LorlaVex.TDB.DataModel
{
    /// <summary>
    /// One parameter of the database: where it lives, how it is scaled and shown, and who may
    /// read or write it.
    /// </summary>
    public class VarDec
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// C expression of the value when it is a struct member or array element, e.g.
        /// "cal.rpm[2]"; null for a plain variable.
        /// </summary>
        [XmlAttribute]
        public string Struct { get; set; }

        [XmlAttribute]
        public string CType { get; set; }

        [XmlAttribute]
        public ClassID Class { get; set; }

        [XmlAttribute]
        public TypeID Type { get; set; }

        [XmlAttribute]
        public Storage Storage { get; set; }

        [XmlAttribute]
        public UpdateID Update { get; set; }

        [XmlAttribute]
        public int Table { get; set; }

        [XmlAttribute]
        public int Item { get; set; }

        /// <summary>
        /// Space-separated levels, one token a level, e.g. "NA RO RW RW".
        /// </summary>
        [XmlAttribute]
        public string Access { get; set; }

        [XmlAttribute]
        public string Group { get; set; }

        [XmlAttribute]
        public string Units { get; set; }

        [XmlAttribute]
        public string Format { get; set; }

        [XmlAttribute]
        public double Gain { get; set; } = 1;

        [XmlAttribute]
        public double Offset { get; set; }

        [XmlAttribute]
        public double Exp { get; set; } = 1;

        [XmlAttribute]
        public double Min { get; set; }

        [XmlAttribute]
        public double Max { get; set; }

        [XmlIgnore]
        public uint Mask { get; set; }

        [XmlAttribute("Mask")]
        public string FormattedMask
        {
            get { return String.Format("0x{0:X8}", Mask); }
            set { Mask = Utilities.ParseNumber(value); }
        }

        [XmlIgnore]
        public uint OnlineAddress { get; set; }

        /// <summary>
        /// Written as eight uppercase hex digits, e.g. 4096 becomes "0x00001000".
        /// </summary>
        [XmlAttribute("OnlineAddress")]
        public string FormattedOnlineAddress
        {
            get { return String.Format("0x{0:X8}", OnlineAddress); }
            set { OnlineAddress = Utilities.ParseNumber(value); }
        }

        [XmlIgnore]
        public uint OfflineAddress { get; set; }

        [XmlAttribute("OfflineAddress")]
        public string FormattedOfflineAddress
        {
            get { return String.Format("0x{0:X8}", OfflineAddress); }
            set { OfflineAddress = Utilities.ParseNumber(value); }
        }

        [XmlAttribute]
        public bool IsDereferenced { get; set; }

        [XmlAttribute]
        public int RowLen { get; set; }

        [XmlAttribute]
        public int ColLen { get; set; }

        /// <summary>
        /// Characters of a text item; ushort so that it reads as both int and uint.
        /// </summary>
        [XmlAttribute]
        public ushort TextLen { get; set; }

        /// <summary>
        /// Entries of an ordinal (breakpoint) array; ushort so that it reads as both int and uint.
        /// </summary>
        [XmlAttribute]
        public ushort OrdArrayLen { get; set; }

        /// <summary>
        /// Size in bytes of a virtual or record item.
        /// </summary>
        [XmlAttribute]
        public uint ByteLen { get; set; }

        /// <summary>
        /// Name of the ordinal array that indexes a one-dimensional table.
        /// </summary>
        [XmlAttribute]
        public string Prelookup { get; set; }

        [XmlAttribute]
        public string RowPrelookup { get; set; }

        [XmlAttribute]
        public string ColPrelookup { get; set; }

        /// <summary>
        /// Input quantity, index output and result output of breakpoint arrays and tables.
        /// </summary>
        [XmlAttribute]
        public string Input { get; set; }

        [XmlAttribute]
        public string Index { get; set; }

        [XmlAttribute]
        public string Output { get; set; }

        public string Help { get; set; }

        public EnumDef Enum { get; set; }

        [XmlArrayItem("Bit")]
        public Bit[] Bits { get; set; }

        public Header ColHeader { get; set; }

        public Header RowHeader { get; set; }

        [XmlElement("ColEnum")]
        public ColumnEnum[] ColEnum { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares Enum, Bits and the headers with this VarDec until they
        /// are replaced.
        /// </summary>
        public VarDec Clone()
        {
            return (VarDec)MemberwiseClone();
        }
    }
}
