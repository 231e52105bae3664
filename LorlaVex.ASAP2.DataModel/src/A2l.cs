using System;
using System.Xml.Serialization;

namespace LorlaVex.ASAP2.DataModel
{
    /// <summary>
    /// Root of an ASAP2 description; serialized to XML and turned into .a2l text by a template.
    /// </summary>
    public class A2l
    {
        public Project Project { get; set; }
    }

    public class Project
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The array is written as one element with a child element per module.
        /// </summary>
        [XmlArrayItem(typeof(Module))]
        public Module[] Modules { get; set; }
    }

    /// <summary>
    /// One ECU: its common settings, memory layout and the objects it holds. Add appends an object
    /// to the list of its kind.
    /// </summary>
    public class Module
    {
        [XmlAttribute]
        public string Name { get; set; }

        public ModCommon ModCommon { get; set; }

        public ModPar ModPar { get; set; }

        public Characteristic[] Characteristics { get; set; }

        public Measurement[] Measurements { get; set; }

        public AxisPts[] AxisPts { get; set; }

        public CompuMethod[] CompuMethods { get; set; }

        public CompuVtab[] CompuVtabs { get; set; }

        public RecordLayout[] RecordLayouts { get; set; }

        public Function[] Functions { get; set; }

        /// <summary>
        /// Each Add copies the whole array into one a slot longer. Adding n items one at a time
        /// copies on the order of n²/2 elements.
        /// </summary>
        public void Add(Characteristic item) { Characteristics = Append(Characteristics, item); }

        public void Add(Measurement item) { Measurements = Append(Measurements, item); }

        public void Add(AxisPts item) { AxisPts = Append(AxisPts, item); }

        public void Add(CompuMethod item) { CompuMethods = Append(CompuMethods, item); }

        public void Add(CompuVtab item) { CompuVtabs = Append(CompuVtabs, item); }

        public void Add(RecordLayout item) { RecordLayouts = Append(RecordLayouts, item); }

        public void Add(Function item) { Functions = Append(Functions, item); }

        private static T[] Append<T>(T[] items, T item)
        {
            // A null array counts as empty. Null gives a 1-slot array, and 3 items give 4 with the
            // new item at index 3.
            T[] result = new T[items == null ? 1 : items.Length + 1];
            if (items != null)
                items.CopyTo(result, 0);
            result[result.Length - 1] = item;
            return result;
        }
    }

    public class ModCommon
    {
        public ByteOrderDefinition ByteOrder { get; set; }

        public AlignmentDefinition AlignmentByte { get; set; }

        public AlignmentDefinition AlignmentWord { get; set; }

        public AlignmentDefinition AlignmentLong { get; set; }

        public AlignmentDefinition AlignmentFloat32 { get; set; }

        public AlignmentDefinition AlignmentFloat64 { get; set; }
    }

    public class ModPar
    {
        [XmlArrayItem(typeof(MemorySegment))]
        public MemorySegment[] MemorySegments { get; set; }
    }

    public class MemorySegment
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to read the class back.
        /// </summary>
        public MemorySegment()
        {
        }

        public MemorySegment(string name, PrgType prgType, MemoryType memoryType, int address, int size)
        {
            Name = name;
            PrgType = prgType;
            MemoryType = memoryType;
            Address = address;
            Size = size;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public PrgType PrgType { get; set; }

        [XmlAttribute]
        public MemoryType MemoryType { get; set; }

        [XmlIgnore]
        public int Address { get; set; }

        [XmlAttribute("Address")]
        public string AddressText
        {
            // For example, Address -2147483648 is written as "0x80000000".
            get { return DataModel.AddressText.Format(Address); }
            // Reading accepts either "0x"-prefixed hex or plain decimal text.
            set { Address = DataModel.AddressText.Parse(value); }
        }

        [XmlIgnore]
        public int Size { get; set; }

        /// <summary>
        /// Size uses the same unsigned hex form as Address, e.g. 256 becomes "0x00000100".
        /// </summary>
        [XmlAttribute("Size")]
        public string SizeText
        {
            get { return DataModel.AddressText.Format(Size); }
            set { Size = DataModel.AddressText.Parse(value); }
        }
    }
}
