/*
 * Serves as the root of the XML model: Load reads a file into a Document tree with XmlSerializer
 * and Save writes one back, with compilation units, sections and symbols below it. Global symbols
 * live in a dictionary keyed by name for lookup, and the serializer sees them only as the Symbols
 * array that GlobalSymbols produces and consumes. XML that the model does not map is collected
 * into UnknownAttributes and UnknownElements, so it survives a load followed by a save.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace LorlaVex.Elf.DataModel
{
    public class Document
    {
        /// <summary>
        /// XmlSerializer calls this constructor during Load, so an input without a generatorVersion
        /// attribute keeps "0.0.1".
        /// </summary>
        public Document()
        {
            version = "0.0.1";
        }

        private Dictionary<string,Symbol> globalSymbolDictionary = new Dictionary<string,Symbol>();
        [XmlIgnore]
        public Dictionary<string,Symbol> GlobalSymbolDictionary
        {
            get
            {
                return globalSymbolDictionary;
            }
            set
            {
                globalSymbolDictionary = value;
            }
        }

        private string version;
        [XmlAttribute("generatorVersion")]
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        private bool isBigEndianTarget;
        [XmlAttribute("isBigEndianTarget")]
        public bool IsBigEndianTarget
        {
            get { return isBigEndianTarget; }
            set { isBigEndianTarget = value; }
        }

        /// <summary>
        /// The getter copies the dictionary values into a new array on every call, in dictionary
        /// enumeration order. The setter clears the dictionary first and then keys each symbol by
        /// Name. Two symbols with the same name make Dictionary.Add throw ArgumentException, and a
        /// null array leaves the dictionary empty.
        /// </summary>
        [XmlArray("Symbols")]
        [XmlArrayItem(typeof(Symbol))]
        public Symbol[] GlobalSymbols
        {
            get
            {
                Symbol[] symbolArray = new Symbol[globalSymbolDictionary.Values.Count];
                globalSymbolDictionary.Values.CopyTo(symbolArray, 0);
                return symbolArray;
            }
            set
            {
                globalSymbolDictionary.Clear();
                if (value != null)
                {
                    for (uint index = 0; index < value.Length; index++)
                    {
                        globalSymbolDictionary.Add(value[index].Name, value[index]);
                    }
                }
            }
        }

        public static Document Load(string filename)
        {
            using (TextReader reader = new StreamReader(filename))
            {
                // Because DTD processing is prohibited, an input containing a DTD makes reading
                // throw XmlException; the null resolver stops any external resource from being
                // fetched.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Document));
                    return (Document)serializer.Deserialize(xmlReader);
                }
            }
        }

        public void Save(string filename)
        {
            // Mapping an empty prefix to an empty namespace stops XmlSerializer from declaring the
            // xsi and xsd namespaces on the root element.
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");

            using (TextWriter writer = new StreamWriter(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Document));
                serializer.Serialize(writer, this, namespaces);
            }
        }

        private CompilationUnit[] compilationUnits;
        [XmlArrayItem(typeof(CompilationUnit))]
        public CompilationUnit[] CompilationUnits
        {
            get { return compilationUnits; }
            set { compilationUnits = value; }
        }

        private Section[] sections;
        public Section[] Sections
        {
            get { return sections; }
            set { sections = value; }
        }

        private Symbol[] nonGlobalSymbols;
        public Symbol[] NonGlobalSymbols
        {
            get { return nonGlobalSymbols; }
            set { nonGlobalSymbols = value; }
        }

        /// <summary>
        /// Root attributes that match no member are stored here on load and written back on Save;
        /// UnknownElements does the same for child elements.
        /// </summary>
        private System.Xml.XmlAttribute[] unknownAttributes;
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] UnknownAttributes
        {
            get { return unknownAttributes; }
            set { unknownAttributes = value; }
        }

        private System.Xml.XmlElement[] unknownElements;
        [XmlAnyElement]
        public System.Xml.XmlElement[] UnknownElements
        {
            get { return unknownElements; }
            set { unknownElements = value; }
        }
    }
}
