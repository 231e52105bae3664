/*
 * Describes a subprogram with an optional address range, a return value, parameters and local
 * variables. As in CompilationUnit, the nullable addresses reach the XML only as hex text through
 * StartingAddressText and EndingAddressText, and null text suppresses the element.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Subprogram
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private UInt64? startingAddress;
        [XmlIgnore]
        public UInt64? StartingAddress
        {
            get { return startingAddress; }
            set { startingAddress = value; }
        }
        /// <summary>
        /// Returns null when StartingAddress is unset, so no element is written. A present element
        /// is parsed by Utilities.ParseNumber, and malformed text makes it throw, which fails the
        /// whole Deserialize call.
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

        private UInt64? endingAddress;
        [XmlIgnore]
        public UInt64? EndingAddress
        {
            get { return endingAddress; }
            set { endingAddress = value; }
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

        private ReturnValue returnValue;
        public ReturnValue ReturnValue
        {
            get { return returnValue; }
            set { returnValue = value; }
        }

        /// <summary>
        /// Parameters are written inside a Parameters wrapper as Parameter elements, while
        /// Variables uses the default Variable item name.
        /// </summary>
        private Member[] parameters;
        [XmlArrayItem("Parameter")]
        public Member[] Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        private Variable[] variables;
        public Variable[] Variables
        {
            get { return variables; }
            set { variables = value; }
        }
    }
}
