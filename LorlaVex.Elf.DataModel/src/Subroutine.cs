/*
 * Describes a subroutine type by name, return value, parameters and an optional byte size that is
 * left out of the XML when unset.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class Subroutine
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private ReturnValue returnValue;
        public ReturnValue ReturnValue
        {
            get { return returnValue; }
            set { returnValue = value; }
        }

        private Member[] parameters;
        [XmlArrayItem("Parameter")]
        public Member[] Parameters
        {
            get { return parameters; }
            set { parameters = value; }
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

    public class ReturnValue
    {
        /// <summary>
        /// Every new ReturnValue starts with an empty TypeReference. On load it stays empty when
        /// the XML has no TypeReference child, and on save it is written with Namespace set to
        /// Fundamental, the enum's first member.
        /// </summary>
        private TypeReference typeReference = new TypeReference();
        public TypeReference TypeReference
        {
            get { return typeReference; }
            set { typeReference = value; }
        }
    }
}
