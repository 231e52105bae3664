/*
 * Models a struct type as a name, an optional byte size that is left out of the XML when unset,
 * and its members.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Struct
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private Member[] members;
        /// <summary>
        /// Because the array carries XmlElement, the members appear as repeated Member children
        /// with no wrapper element.
        /// </summary>
        [XmlElement("Member")]
        public Member[] Members
        {
            get { return members; }
            set { members = value; }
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
    }
}
