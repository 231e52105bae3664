using System;
using System.Xml.Serialization;

namespace LorlaVex.TDB.DataModel
{
    /// <summary>
    /// Class of a VarDec. The tools name the classes in different vocabularies; a name that means
    /// the same class as an earlier one shares its value, so a file may use any of the names. On
    /// save the first name of a value is written. The ASAP2 generator's two vocabularies pair up by
    /// the size each gives (e.g. its one-element CURVE is the State of its other switch).
    /// </summary>
    public enum ClassID
    {
        Var,
        EnumVar,
        BitVar,
        Text,
        Array,
        EnumArray,
        OrdArray,
        Table,
        Map,
        Virtual,
        VirtualArray,

        // ASAP2 generator vocabulary
        Fixed = Var,
        State = EnumVar,
        Bitfield = BitVar,
        Fixed1DArr = Array,
        EnumArr = EnumArray,
        Prelookup = OrdArray,
        Curve = Table,
        VALUE = Var,
        BITFLD = BitVar,
        VALUE_STRING = Text,
        VALUE_BLOCK = Array,
        ENUM = EnumArray,
        CURVE = EnumVar,
        VALUE_ARRAY = OrdArray,
        MAP = Table,
        MAP_SCANNER = Map,
        Record = Virtual,
        RecordArr = VirtualArray,
        RECORD = Virtual,
        RECORD_LAYOUT = VirtualArray,

        // parameter-access vocabulary
        Matrix = Array,
        Enum = EnumArray,
        LookupTable = Table,
        NDArray = Map,
    }

    /// <summary>
    /// Element type of a VarDec; equal names of the other vocabularies share a value.
    /// </summary>
    public enum TypeID
    {
        UInt8,
        Int8,
        UInt16,
        Int16,
        UInt32,
        Int32,
        Float,
        Double,
        Text,
        WordHex,
        Bool,
        Uint24,
        Fixed16,
        Fixed,
        Bitfield,
        TextArray,
        IntegerArray,
        Enum,
        EnumArr,

        Uint8 = UInt8,
        U8 = UInt8,
        S8 = Int8,
        Uint16 = UInt16,
        U16 = UInt16,
        S16 = Int16,
        Uint32 = UInt32,
        U32 = UInt32,
        S32 = Int32,
        Float64 = Double,
        Character = Text,
    }

    /// <summary>
    /// Where the value lives on the target.
    /// </summary>
    public enum Storage
    {
        Temp,
        Context,
        Flash,
    }

    /// <summary>
    /// Rate at which the target refreshes the value.
    /// </summary>
    public enum UpdateID
    {
        VehicleStartup,
        Transform,
        [XmlEnum("10ms")]
        _10ms,
        [XmlEnum("50ms")]
        _50ms,
        [XmlEnum("100ms")]
        _100ms,
        [XmlEnum("125ms")]
        _125ms,
        [XmlEnum("250ms")]
        _250ms,
        [XmlEnum("500ms")]
        _500ms,
    }
}
