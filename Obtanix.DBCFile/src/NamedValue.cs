namespace Obtanix.DBCFile
{
    /// <summary>
    /// One entry of a signal's value table: the text that stands for a raw value.
    /// </summary>
    public class NamedValue
    {
        private string name;

        private int value;

        public NamedValue(string name, int value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public int Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
