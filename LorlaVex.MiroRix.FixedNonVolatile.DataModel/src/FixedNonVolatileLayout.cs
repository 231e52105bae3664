using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorlaVex.MiroRix.FixedNonVolatile.DataModel
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FixedNonVolatileLayout
    {        
        /// <summary>
        /// Starts as an empty list so a new layout can be saved before any entries are added.
        /// </summary>
        private List<FixedNonVolatileDataStore> dataStores = new List<FixedNonVolatileDataStore>();

        /// <summary>
        /// Each entry becomes its own DataStore element directly under the root instead of inside a
        /// wrapping list element.
        /// </summary>
        [XmlElement("DataStore")]        
        public List<FixedNonVolatileDataStore> DataStores
        {
            get { return dataStores; }
            set { dataStores = value; }
        }
	

        /// <summary>
        /// Constructor for FixedNonVolatileLayout.
        /// </summary>        
        public FixedNonVolatileLayout()
        {           
        }

        /// <summary>
        /// Loads a layout information file in the form of a FixedNonVolatileLayout
        /// object
        /// </summary>
        /// <param name="filename">
        /// A path to the layout information file.
        /// </param>
        /// <returns>
        /// The newly loaded FixedNonVolatileLayout object.
        /// </returns>
        public static FixedNonVolatileLayout Load(string filename)
        {
            using (System.IO.TextReader reader = new System.IO.StreamReader(filename))
            {
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the file cannot pull in outside
                // entities or documents.
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, settings))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(FixedNonVolatileLayout));                    
                    // Returns null if the root does not deserialize to this type; malformed XML
                    // throws instead.
                    return xs.Deserialize(xmlReader) as FixedNonVolatileLayout;
                }
            }                                
        }

        /// <summary>
        /// Saves the layout information.
        /// </summary>
        /// <param name="filename">
        /// A path to the file into which the layout information is serialized.
        /// </param>
        public void Save(string filename)
        {
            // store the configuration file
            using (System.IO.TextWriter writer = new System.IO.StreamWriter(filename))
            {                   
                // The StreamWriter overwrites any existing file and is closed by the using block
                // even if serialization fails.
                XmlSerializer xs = new XmlSerializer(typeof(FixedNonVolatileLayout));                    
                xs.Serialize(writer, this);                
            }                            
        }
    }
}
