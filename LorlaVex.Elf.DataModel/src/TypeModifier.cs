/*
 * Provides the modifiers that TypeReference applies to a named type: pointer, reference, const,
 * volatile and array, each deriving from the empty TypeModifier base. The subclasses carry no type
 * marker of their own. TypeReference's XmlArrayItem attributes map each one to an element name,
 * and that element name is how a loaded modifier gets its class back. Array modifiers list their
 * dimensions as DimensionInfo items.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    /// <summary>
    /// Holds no data; it only lets modifiers of different kinds share one array.
    /// </summary>
    public class TypeModifier
    {

    }

    public class PointerModifier : TypeModifier
    {
        private UInt64? sizeInBytes;
        [XmlAttribute]
        public UInt64 SizeInBytes
        {
            get { return sizeInBytes == null ? 0 : sizeInBytes.Value; }
            set { sizeInBytes = value; }
        }
        [XmlIgnore]
        public bool SizeInBytesSpecified
        {
            get { return sizeInBytes != null; }
            set { }
        }
    }

    public class ReferenceModifier : TypeModifier
    {

    }

    public class ConstModifier : TypeModifier
    {
    }

    public class ArrayModifier : TypeModifier
    {
        private DimensionInfo[] dimensions;
        [XmlElement("Dimension")]
        public DimensionInfo[] Dimensions
        {
            get { return dimensions; }
            set { dimensions = value; }
        }

        private UInt64? sizeInBytes;
        [XmlAttribute]
        public UInt64 SizeInBytes
        {
            get { return sizeInBytes == null ? 0 : sizeInBytes.Value; }
            set { sizeInBytes = value; }
        }
        [XmlIgnore]
        public bool SizeInBytesSpecified
        {
            get { return sizeInBytes != null; }
            set { }
        }

        private UInt64? elementSizeInBits;
        [XmlAttribute]
        public UInt64 ElementSizeInBits
        {
            get { return elementSizeInBits == null ? 0 : elementSizeInBits.Value; }
            set { elementSizeInBits = value; }
        }
        [XmlIgnore]
        public bool ElementSizeInBitsSpecified
        {
            get { return elementSizeInBits != null; }
            set { }
        }
    }

    public class VolatileModifier : TypeModifier
    {
    }

    /// <summary>
    /// Missing bounds read differently: LowerBound falls back to 0, but UpperBound falls back to
    /// UInt64.MaxValue. Check UpperBoundSpecified before using the value in arithmetic, because
    /// adding 1 to the fallback wraps to 0 in unchecked code.
    /// </summary>
    public class DimensionInfo
    {
        private UInt64? lowerBound;
        [XmlAttribute]
        public UInt64 LowerBound
        {
            get { return lowerBound == null ? 0 : lowerBound.Value; }
            set { lowerBound = value; }
        }
        [XmlIgnore]
        public bool LowerBoundSpecified
        {
            get { return lowerBound != null; }
            set { }
        }
        private UInt64? upperBound;
        [XmlAttribute]
        public UInt64 UpperBound
        {
            get { return upperBound == null ? UInt64.MaxValue : upperBound.Value; }
            set { upperBound = value; }
        }
        [XmlIgnore]
        public bool UpperBoundSpecified
        {
            get { return upperBound != null; }
            set { }
        }
    }
}
