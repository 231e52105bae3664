using System;
using System.Xml.Serialization;

namespace LorlaVex.ASAP2.DataModel
{
    /// <summary>
    /// Byte order of the ECU (MOD_COMMON BYTE_ORDER).
    /// </summary>
    public enum ByteOrder
    {
        LITTLE_ENDIAN,
        MSB_LAST,
    }

    /// <summary>
    /// ASAP2 data types; the names are the ASAP2 keywords.
    /// </summary>
    public enum DataType
    {
        UBYTE,
        SBYTE,
        UWORD,
        SWORD,
        ULONG,
        SLONG,
        A_UINT64,
        A_INT64,
    }

    /// <summary>
    /// Kind of a CHARACTERISTIC; serialized as its ASAP2 keyword.
    /// </summary>
    public enum CharacteristicType
    {
        [XmlEnum("VALUE")]
        Value,
        [XmlEnum("VAL_BLK")]
        Value_Block,
        [XmlEnum("CURVE")]
        Curve,
        [XmlEnum("MAP")]
        Map,
        [XmlEnum("ASCII")]
        Ascii,
    }

    public enum AxisAttribute
    {
        COM_AXIS,
        FIX_AXIS,
    }

    public enum ConversionType
    {
        LINEAR,
        TAB_VERB,
    }

    public enum PrgType
    {
        CODE,
        DATA,
    }

    /// <summary>
    /// Memory of a segment; the calibration EEPROM is written as the ASAP2 keyword EEPROM.
    /// </summary>
    public enum MemoryType
    {
        [XmlEnum("EEPROM")]
        CALIBRATION_EEPROM,
        RAM,
    }

    public enum Addrtype
    {
        DIRECT,
    }

    public enum IndexOrder
    {
        INDEX_INCR,
    }

    public enum IndexMode
    {
        ALTERNATE_WITH_X,
    }
}
