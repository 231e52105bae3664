using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LorlaVex.TDB.DataModel
{
    /// <summary>
    /// Root of a VarDec database file.
    /// </summary>
    public class MotoTuneDll
    {
        private string dllName;
        [XmlAttribute]
        public string DllName
        {
            get { return dllName; }
            set { dllName = value; }
        }

        private VarDec[] varDecs;
        [XmlArray("VarDecs")]
        [XmlArrayItem(typeof(VarDec))]
        public VarDec[] VarDecs
        {
            get { return varDecs; }
            set { varDecs = value; }
        }

        /// <summary>
        /// Attributes and elements the model does not know (e.g. Table0Revision) are kept here so
        /// a load and save keeps them. A file without any reads as an empty array.
        /// </summary>
        private XmlAttribute[] unknownAttributes;
        [XmlAnyAttribute]
        public XmlAttribute[] UnknownAttributes
        {
            get { return unknownAttributes; }
            set { unknownAttributes = value; }
        }

        private XmlElement[] unknownElements;
        [XmlAnyElement]
        public XmlElement[] UnknownElements
        {
            get { return unknownElements ?? new XmlElement[0]; }
            set { unknownElements = value; }
        }

        /// <summary>
        /// DTDs are prohibited and no resolver is set, so the file cannot pull in external entities
        /// while loading.
        /// </summary>
        public static MotoTuneDll Load(string filename)
        {
            using (TextReader quickReader = new StreamReader(filename))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(quickReader, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MotoTuneDll));
                    return (MotoTuneDll)serializer.Deserialize(xmlReader);
                }
            }
        }

        public void Save(string filename)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");

            // StreamWriter overwrites an existing file at this path.
            using (TextWriter quickWriter = new StreamWriter(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MotoTuneDll));
                serializer.Serialize(quickWriter, this, namespaces);
            }
        }
    }
}
