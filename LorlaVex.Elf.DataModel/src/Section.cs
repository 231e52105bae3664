/*
 * Describes a section by name, address, size, type and raw contents for XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Section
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
        /// Address is not nullable, so this attribute is always written and an address of 0 appears
        /// as "0x00000000". Input text goes through Utilities.ParseNumber.
        /// </summary>
        [XmlAttribute("Address")]
        public string AddressText
        {
            get { return String.Format("0x{0:X8}", Address); }
            set { Address = Utilities.ParseNumber(value); }
        }

        private UInt64  size;
        [XmlAttribute]
        public UInt64 Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// XmlSerializer writes these members by name, so renaming one changes the XML and makes
        /// files that use the old name fail to load.
        /// </summary>
        public enum EType
        {
            NULL,
            PROGBITS,
            SYMTAB,
            STRTAB,
            RELA,
            HASH,
            DYNAMIC,
            NOTE,
            NOBITS,
            REL,
            SHLIB,
            DYNSYM,
            INIT_ARRAY,
            FINI_ARRAY,
            PREINIT_ARRAY,
            OS,
            PROC,
            USER,
        };

        private EType  type;
        [XmlAttribute]
        public EType  Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text.
        /// </summary>
        private Byte[]  contents;
        public Byte[]  Contents
        {
            get { return contents; }
            set { contents = value; }
        }
    }
}
