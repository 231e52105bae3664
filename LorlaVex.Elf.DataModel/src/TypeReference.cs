/*
 * Refers to a type by name, tags which kind of type that name denotes, and can carry an optional
 * byte size and an ordered list of modifiers.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class TypeReference
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Serialized by member name. Fundamental is the default value, which a new TypeReference
        /// keeps until Namespace is set.
        /// </summary>
        public enum TypeNamespace
        {
            Fundamental,
            Enumeration,
            TypeDefinition,
            Struct,
            Union,
            Subroutine
        };
        
        private TypeNamespace  nameSpace;
        [XmlAttribute]
        public TypeNamespace  Namespace
        {
            get { return nameSpace; }
            set { nameSpace = value; }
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

        private TypeModifier[] typeModifiers;
        /// <summary>
        /// Each XmlArrayItem binds one TypeModifier subclass to an element name inside the
        /// TypeModifiers wrapper, and the serializer uses the binding in both directions. A
        /// subclass without an entry here makes serialization throw InvalidOperationException, and
        /// array order is kept as element order.
        /// </summary>
        [XmlArray("TypeModifiers")]
        [XmlArrayItem(typeof(ConstModifier), ElementName = "Const")]
        [XmlArrayItem(typeof(VolatileModifier), ElementName = "Volatile")]
        [XmlArrayItem(typeof(ArrayModifier), ElementName = "Array")]
        [XmlArrayItem(typeof(PointerModifier), ElementName = "Pointer")]
        [XmlArrayItem(typeof(ReferenceModifier), ElementName = "Reference")]
        public TypeModifier[] TypeModifiers
        {
            get { return typeModifiers; }
            set { typeModifiers = value; }
        }
    }
}
