/*
 * Models an enumerated type as a name, an optional byte size and a list of named UInt64 constants,
 * each written as an Enumerator child element with no wrapper.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Enumerator
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// The field has the same name as the setter's implicit parameter, so the accessors qualify
        /// it with this.
        /// </summary>
        private UInt64 value;
        [XmlAttribute]
        public UInt64 Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }

    public class Enumeration
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private Enumerator[] enumerators;
        [XmlElement("Enumerator")]
        public Enumerator[] Enumerators
        {
            get { return enumerators; }
            set { enumerators = value; }
        }

        private UInt64? sizeInBytes;
        [XmlAttribute]
        public UInt64 SizeInBytes
        {
            get { return sizeInBytes == null ? 0 : sizeInBytes.Value; }
            set { sizeInBytes = value; }
        }
        /// <summary>
        /// XmlSerializer reads this to decide whether to write SizeInBytes, so an unset size is
        /// omitted rather than written as 0. The empty setter ignores the serializer's assignment,
        /// because setting SizeInBytes already marks the value present.
        /// </summary>
        [XmlIgnore]
        public bool SizeInBytesSpecified
        {
            get { return sizeInBytes != null; }
            set { }
        }
    }
}
