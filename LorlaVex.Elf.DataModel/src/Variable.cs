/*
 * Describes a variable by name, type reference, optional address and optional byte size; the
 * address reaches the XML only as hex text through AddressText.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Variable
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

        private UInt64? address;
        [XmlIgnore]
        public UInt64? Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Returns null when no address is set, so the Address attribute is omitted. On load, the
        /// setter writes the field directly from Utilities.ParseNumber.
        /// </summary>
        [XmlAttribute("Address")]
        public string AddressText
        {
            get
            {
                if (address != null)
                    return String.Format("0x{0:X8}", address.Value);
                return null;
            }
            set { address = Utilities.ParseNumber(value); }
        }

        /// <summary>
        /// Reads 0 when unset; SizeInBytesSpecified keeps an unset size out of the XML.
        /// </summary>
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
