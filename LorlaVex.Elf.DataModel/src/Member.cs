/*
 * Describes one named member or parameter, with its type reference and an optional byte offset,
 * bit offset and bit count. Each optional number is a nullable field exposed as a plain UInt64
 * that reads 0 when unset. Each is paired with a Specified property, so XmlSerializer omits the
 * attribute when the value was never assigned.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Member
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private TypeReference typeReference;
        public TypeReference TypeReference
        {
            get { return typeReference; }
            set { typeReference = value; }
        }

        private UInt64? offset;
        [XmlAttribute]
        public UInt64 Offset
        {
            get { return offset == null ? 0 : offset.Value; }
            set { offset = value; }
        }
        /// <summary>
        /// When this is false, Offset reads 0, and that cannot be told apart from a real offset of
        /// 0 without checking here.
        /// </summary>
        [XmlIgnore]
        public bool OffsetSpecified
        {
            get { return offset != null; }
            set { }
        }

        private UInt64? bitOffset;
        [XmlAttribute]
        public UInt64 BitOffset
        {
            get { return bitOffset == null ? 0 : bitOffset.Value; }
            set { bitOffset = value; }
        }
        [XmlIgnore]
        public bool BitOffsetSpecified
        {
            get { return bitOffset != null; }
            set { }
        }

        private UInt64? bitCount = null;
        [XmlAttribute]
        public UInt64 BitCount
        {
            get { return bitCount == null ? 0 : bitCount.Value; }
            set { bitCount = value; }
        }
        [XmlIgnore]
        public bool BitCountSpecified
        {
            get { return bitCount != null; }
            set { }
        }
    }
}
