namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// It's the job of the Attribute Entry to define fields in 
    /// a structure of a given type.  It may describe a sequence of n contiguous
    /// bytes, or it may provide a location where the field can be located.
    /// </summary>
    public class AttributeEntry
    {
        /// <summary>
        /// Tells which field carries the payload: Value for Address, Scalar and Reference,
        /// BlockValue for Array, Text for Text.
        /// </summary>
        public enum Type
        {
            Address,
            Scalar,
            Array,
            Text,
            Reference
        }


        public AttributeEntry.Type ParsedType;
        public uint Attribute;
        /// <summary>
        /// The initializer runs for every constructor, so Text is empty rather than null unless the
        /// text constructor is given null.
        /// </summary>
        public string Text = string.Empty;
        public ulong Value;

        /// <summary>
        /// This stays null for every kind except Array.
        /// </summary>
        public byte[] BlockValue;

        public AttributeEntry()
        {
            ParsedType = Type.Scalar;
            Text = string.Empty;
        }

        /// <summary>
        /// A scalar entry keeps the field defaults: Text is empty and BlockValue is null.
        /// </summary>
        public AttributeEntry(uint attr, ulong scalar)
        {
            ParsedType = AttributeEntry.Type.Scalar;
            Value = scalar;
            Attribute = attr;
        }

        /// <summary>
        /// Address and Reference entries are built here because they share the numeric Value field
        /// with scalars.
        /// </summary>
        public AttributeEntry(uint attr, ulong scalar, AttributeEntry.Type asType)
        {
            ParsedType = asType;
            Value = scalar;
            Attribute = attr;
        }

        /// <summary>
        /// Value stays 0 for block entries.
        /// </summary>
        public AttributeEntry(uint attr, byte[] block)
        {
            ParsedType = Type.Array;
            Attribute = attr;
            BlockValue = block;
        }

        public AttributeEntry(uint attr, string text)
        {
            ParsedType = Type.Text;
            Attribute = attr;
            Text = text;
        }
    }
}
