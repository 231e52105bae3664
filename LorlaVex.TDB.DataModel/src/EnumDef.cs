using System;
using System.Xml.Serialization;

namespace LorlaVex.TDB.DataModel
{
    /// <summary>
    /// One name of an enumeration and the raw value it stands for.
    /// </summary>
    public class NamedValue
    {
        public NamedValue()
        {
        }

        public NamedValue(string name, short value)
        {
            this.name = name;
            this.value = value;
        }

        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private short value;
        [XmlAttribute]
        public short Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }

    /// <summary>
    /// The names of an enumerated VarDec and the name shown for an unlisted value.
    /// </summary>
    public class EnumDef
    {
        public EnumDef()
        {
        }

        /// <summary>
        /// Deep copy: the items are new objects, so renaming them leaves the source untouched.
        /// </summary>
        public EnumDef(EnumDef source)
        {
            defaultName = source.defaultName;
            if (source.items != null)
            {
                items = new NamedValue[source.items.Length];
                for (int index = 0; index < items.Length; index++)
                {
                    items[index] = new NamedValue(source.items[index].Name, source.items[index].Value);
                }
            }
        }

        private string defaultName;
        [XmlAttribute]
        public string Default
        {
            get { return defaultName; }
            set { defaultName = value; }
        }

        private NamedValue[] items;
        [XmlElement("Item")]
        public NamedValue[] Items
        {
            get { return items; }
            set { items = value; }
        }
    }

    /// <summary>
    /// Row or column header of an enumeration array.
    /// </summary>
    public class Header
    {
        private EnumDef enumDef;
        public EnumDef EnumDef
        {
            get { return enumDef; }
            set { enumDef = value; }
        }
    }

    /// <summary>
    /// The enumeration of one zero-based column of an enumeration array.
    /// </summary>
    public class ColumnEnum
    {
        private int column;
        [XmlAttribute]
        public int Column
        {
            get { return column; }
            set { column = value; }
        }

        private EnumDef enumDef;
        public EnumDef EnumDef
        {
            get { return enumDef; }
            set { enumDef = value; }
        }
    }

    /// <summary>
    /// One named bit of a bit-field VarDec.
    /// </summary>
    public class Bit
    {
        private string name;
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private int bitNumber;
        [XmlAttribute]
        public int BitNumber
        {
            get { return bitNumber; }
            set { bitNumber = value; }
        }

        private string group;
        [XmlAttribute]
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        private string trueText;
        [XmlAttribute]
        public string TrueText
        {
            get { return trueText; }
            set { trueText = value; }
        }

        private string falseText;
        [XmlAttribute]
        public string FalseText
        {
            get { return falseText; }
            set { falseText = value; }
        }

        private string help;
        [XmlAttribute]
        public string Help
        {
            get { return help; }
            set { help = value; }
        }
    }
}
