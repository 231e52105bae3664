/*
 * Describes a symbol by name, address, section name and size, all written as attributes.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Symbol
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private UInt64 address;
        [XmlIgnore]
        public UInt64 Address
        {
            get { return address; }
            set { address = value; }
        }
        /// <summary>
        /// The address is always written, padded to at least eight hex digits, so 4096 becomes
        /// "0x00001000". The setter parses input through Utilities.ParseNumber, and Size is only 32
        /// bits wide while Address is 64.
        /// </summary>
        [XmlAttribute("Address")]
        public string AddressText
        {
            get { return String.Format("0x{0:X8}", Address); }
            set { Address = Utilities.ParseNumber(value); }
        }

        private string section;
        [XmlAttribute]
        public string Section
        {
            get { return section; }
            set { section = value; }
        }

        private UInt32  size;
        [XmlAttribute]
        public UInt32 Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}
