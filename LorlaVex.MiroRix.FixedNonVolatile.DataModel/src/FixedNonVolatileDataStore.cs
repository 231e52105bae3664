/*
 * Holds the description of one data store: its data type, init flag, name and a two-number
 * dimension array, with the icon and tag kept out of XML. The dimensions are written to XML only
 * as the "Dimensions" element string from SerializedDimensions, while FormattedDimensions gives
 * read-only "AxB" display text.
 */
using System;
using System.Xml.Serialization;

namespace LorlaVex.MiroRix.FixedNonVolatile.DataModel
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FixedNonVolatileDataStore
    {   
        private DataType datatype;
        private bool init;
        private System.Drawing.Image icon = null;
        private string name;        
        private object tag = null;
        /// <summary>
        /// SerializedDimensions reads and writes elements 0 and 1 of this array in place, so it
        /// must hold at least two entries.
        /// </summary>
        private uint[] dimensions = { 1, 1 };        
	
        /// <summary>
        /// Constructs an instance of a FixedNonVolatileDataStore
        /// </summary>
        public FixedNonVolatileDataStore()
        {           
        }

        public DataType Datatype
        {
            get { return datatype; }
            set { datatype = value; }
        }    
    
        [XmlIgnore]
        public System.Drawing.Image Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        public bool Init
        {
            get { return init; }
            set { init = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlIgnore]
        public Object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Kept out of XML so the values are written once, through SerializedDimensions.
        /// </summary>
        [XmlIgnore]
        public uint[] Dimensions
        {
            get 
            { 
                return dimensions; 
            }
            set 
            { 
                dimensions = value; 
            }
        }

        [XmlIgnore]
        public string FormattedDimensions
        {
            get
            {
                // Any null array or one without exactly two entries yields "1x1"; {3,4} yields
                // "3x4".
                string formattedDims = "1x1";
                if(dimensions != null && dimensions.Length == 2)
                {
                    formattedDims = string.Format("{0}x{1}", dimensions[0], dimensions[1]);
                }
                return formattedDims;
            }
            // Assignments are discarded.
            set { }
        }
        
        [XmlElement("Dimensions")]
        public string SerializedDimensions
        {
            get 
            {
                // {3,4} is written as "3 4".
                return dimensions[0].ToString() + " " + dimensions[1].ToString(); 
            }
            set
            {
                // Replace every run of non-digits with a single space so the two values can be split apart.
                string[] dims = System.Text.RegularExpressions.Regex.Replace(value, @"\D+", " ").Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);

                // "3x4" becomes ["3","4"], and "-5,4" becomes ["5","4"] because the minus sign is
                // a non-digit; one or three numbers leave the dimensions unchanged, and a number
                // above uint.MaxValue makes uint.Parse throw.
                if (dims != null && dims.Length == 2)
                {
                    dimensions[0] = uint.Parse( dims[0]);
                    dimensions[1] = uint.Parse( dims[1]);
                }
            }
        }
    }
}
