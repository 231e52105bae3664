/*
 * Pairs a type definition name, written as an attribute, with the TypeReference it is defined by.
 */
using System.Xml.Serialization;

namespace LorlaVex.Elf.DataModel
{
    public class TypeDefinition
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
    }
}
