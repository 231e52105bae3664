/*
 * Describes one compilation unit for XmlSerializer: its name, producer and path, an optional
 * address range, and arrays of the variables, type definitions, enumerations, structs, unions,
 * subroutine types and subprograms it contains. The numeric addresses are nullable UInt64 values
 * marked XmlIgnore, and they reach the XML only through string-typed companion properties that
 * format and parse them. An array property with no attribute is written as a wrapper element named
 * after the property, with one child per item.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class CompilationUnit
    {
        private string name;
        /// <summary>
        /// Written as an attribute of the CompilationUnit element, while Producer and Path become
        /// child elements.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string producer;
        public string Producer
        {
            get { return producer; }
            set { producer = value; }
        }

        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Null means no starting address is known; StartingAddressText then yields null and no
        /// StartingAddress element is written.
        /// </summary>
        private UInt64? startingAddress;
        [XmlIgnore]
        public UInt64? StartingAddress
        {
            get { return startingAddress; }
            set { startingAddress = value; }
        }

        private UInt64? endingAddress;
        [XmlIgnore]
        public UInt64? EndingAddress
        {
            get { return endingAddress; }
            set { endingAddress = value; }
        }

        /// <summary>
        /// Both text properties format as 0x followed by at least eight uppercase hex digits, so
        /// 0x1F00 becomes "0x00001F00". The setter runs only for elements present in the input and
        /// passes the text to Utilities.ParseNumber, so decimal text is also accepted.
        /// </summary>
        [XmlElement("StartingAddress")]
        public string StartingAddressText
        {
            get 
            {
                if (StartingAddress != null)
                    return String.Format("0x{0:X8}", StartingAddress);
                return null;
            }
            set { StartingAddress = Utilities.ParseNumber(value); }
        }

        [XmlElement("EndingAddress")]
        public string EndingAddressText
        {
            get 
            { 
                if (EndingAddress != null)
                    return String.Format("0x{0:X8}", EndingAddress);
                return null; 
            }
            set { EndingAddress = Utilities.ParseNumber(value); }
        }

        private Variable[] variables;
        public Variable[] Variables
        {
            get { return variables; }
            set { variables = value; }
        }

        private TypeDefinition[] typeDefs;
        public TypeDefinition[] TypeDefs
        {
            get { return typeDefs; }
            set { typeDefs = value; }
        }

        private Enumeration[] enums;
        public Enumeration[] Enums
        {
            get { return enums; }
            set { enums = value; }
        }

        private Struct[] structs;
        public Struct[] Structs
        {
            get { return structs; }
            set { structs = value; }
        }

        private Union[] unions;
        public Union[] Unions
        {
            get { return unions; }
            set { unions = value; }
        }

        private Subroutine[] subroutines;
        public Subroutine[] Subroutines
        {
            get { return subroutines; }
            set { subroutines = value; }
        }

        private Subprogram[] subprograms;
        public Subprogram[] Subprograms
        {
            get { return subprograms; }
            set { subprograms = value; }
        }
    }
}
