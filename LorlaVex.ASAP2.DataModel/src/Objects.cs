using System;
using System.Xml.Serialization;

namespace LorlaVex.ASAP2.DataModel
{
    /// <summary>
    /// An adjustable object (CHARACTERISTIC).
    /// </summary>
    public class Characteristic
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string LongIdentifier { get; set; }

        [XmlAttribute]
        public CharacteristicType Type { get; set; }

        [XmlIgnore]
        public int Address { get; set; }

        [XmlAttribute("Address")]
        public string AddressText
        {
            get { return DataModel.AddressText.Format(Address); }
            set { Address = DataModel.AddressText.Parse(value); }
        }

        /// <summary>
        /// Name of the RECORD_LAYOUT.
        /// </summary>
        [XmlAttribute]
        public string Deposit { get; set; }

        /// <summary>
        /// Name of the COMPU_METHOD.
        /// </summary>
        [XmlAttribute]
        public string Conversion { get; set; }

        [XmlAttribute]
        public double LowerLimit { get; set; }

        [XmlAttribute]
        public double UpperLimit { get; set; }

        public MaxRefresh MaxRefresh { get; set; }

        public ReadOnly ReadOnly { get; set; }

        public MatrixDim MatrixDim { get; set; }

        public Number Number { get; set; }

        public BitMask BitMask { get; set; }

        [XmlArrayItem(typeof(AxisDescr))]
        public AxisDescr[] AxisDescrs { get; set; }
    }

    /// <summary>
    /// A measured object (MEASUREMENT).
    /// </summary>
    public class Measurement
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string LongIdentifier { get; set; }

        [XmlAttribute]
        public DataType DataType { get; set; }

        [XmlAttribute]
        public string Conversion { get; set; }

        [XmlAttribute]
        public double LowerLimit { get; set; }

        [XmlAttribute]
        public double UpperLimit { get; set; }

        public EcuAddress EcuAddress { get; set; }

        public ReadWrite ReadWrite { get; set; }

        public MatrixDim MatrixDim { get; set; }

        public BitMask BitMask { get; set; }
    }

    /// <summary>
    /// Axis points shared by curves and maps (AXIS_PTS).
    /// </summary>
    public class AxisPts
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string LongIdentifier { get; set; }

        [XmlIgnore]
        public int Address { get; set; }

        [XmlAttribute("Address")]
        public string AddressText
        {
            get { return DataModel.AddressText.Format(Address); }
            set { Address = DataModel.AddressText.Parse(value); }
        }

        [XmlAttribute]
        public string InputQuantity { get; set; }

        [XmlAttribute]
        public string Deposit { get; set; }

        [XmlAttribute]
        public string Conversion { get; set; }

        [XmlAttribute]
        public short MaxAxisPoints { get; set; }

        [XmlAttribute]
        public double LowerLimit { get; set; }

        [XmlAttribute]
        public double UpperLimit { get; set; }

        public ReadOnly ReadOnly { get; set; }
    }

    /// <summary>
    /// One axis of a curve or map (AXIS_DESCR): a common axis referring to axis points, or a fixed
    /// axis with its list of values.
    /// </summary>
    public class AxisDescr
    {
        public AxisDescr()
        {
        }

        /// <summary>
        /// A common axis over the given axis points, with their input, conversion, size and limits.
        /// </summary>
        public AxisDescr(AxisPts axisPts)
        {
            Attribute = AxisAttribute.COM_AXIS;
            AxisPtsRef = axisPts.Name;
            InputQuantity = axisPts.InputQuantity;
            Conversion = axisPts.Conversion;
            MaxAxisPoints = axisPts.MaxAxisPoints;
            LowerLimit = axisPts.LowerLimit;
            UpperLimit = axisPts.UpperLimit;
        }

        [XmlAttribute]
        public AxisAttribute Attribute { get; set; }

        [XmlAttribute]
        public string InputQuantity { get; set; }

        [XmlAttribute]
        public string Conversion { get; set; }

        [XmlAttribute]
        public short MaxAxisPoints { get; set; }

        [XmlAttribute]
        public double LowerLimit { get; set; }

        [XmlAttribute]
        public double UpperLimit { get; set; }

        [XmlAttribute]
        public string AxisPtsRef { get; set; }

        public FixAxisParList FixAxisParList { get; set; }
    }

    /// <summary>
    /// Conversion from raw to physical values (COMPU_METHOD).
    /// </summary>
    public class CompuMethod
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ConversionType ConversionType { get; set; }

        /// <summary>
        /// printf-like display format, e.g. "%8.2".
        /// </summary>
        [XmlAttribute]
        public string Format { get; set; }

        [XmlAttribute]
        public string Unit { get; set; }

        public Coeffs Coeffs { get; set; }

        /// <summary>
        /// Name of the COMPU_VTAB of a TAB_VERB method.
        /// </summary>
        [XmlAttribute]
        public string CompuTabRef { get; set; }
    }

    /// <summary>
    /// Value table from raw values to texts (COMPU_VTAB).
    /// </summary>
    public class CompuVtab
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public short NumberValuePairs { get; set; }

        [XmlElement("Pair")]
        public CompuVtabPair[] Values { get; set; }
    }

    public class CompuVtabPair
    {
        [XmlAttribute]
        public double InVal { get; set; }

        [XmlAttribute]
        public string OutVal { get; set; }
    }

    /// <summary>
    /// Memory layout of a characteristic or axis points (RECORD_LAYOUT).
    /// </summary>
    public class RecordLayout
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("FncValues", typeof(FncValues))]
        [XmlElement("AxisPtsX", typeof(AxisPtsX))]
        public RecordLayoutItem[] Items { get; set; }

        public void AddAdjustableValue(RecordLayoutItem item)
        {
            RecordLayoutItem[] items = new RecordLayoutItem[Items == null ? 1 : Items.Length + 1];
            if (Items != null)
                Items.CopyTo(items, 0);
            items[items.Length - 1] = item;
            Items = items;
        }
    }

    /// <summary>
    /// One entry of a record layout: its position, data type and addressing.
    /// </summary>
    public abstract class RecordLayoutItem
    {
        [XmlAttribute]
        public short Position { get; set; }

        [XmlAttribute]
        public DataType DataType { get; set; }

        [XmlAttribute]
        public Addrtype Addressing { get; set; }
    }

    public class FncValues : RecordLayoutItem
    {
        [XmlAttribute]
        public IndexMode IndexMode { get; set; }
    }

    public class AxisPtsX : RecordLayoutItem
    {
        [XmlAttribute]
        public IndexOrder IndexIncr { get; set; }
    }

    /// <summary>
    /// A node of the function tree (FUNCTION) with the objects it defines or measures.
    /// </summary>
    public class Function
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlArrayItem("Name")]
        public string[] DefCharacteristics { get; set; }

        [XmlArrayItem("Name")]
        public string[] OutMeasurements { get; set; }

        [XmlArrayItem("Name")]
        public string[] SubFunctions { get; set; }
    }
}
