using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid
{
    /// <summary>
    /// Reads an item's Security element: &lt;Security ReadLevel="1" WriteLevel="2"/&gt;. Levels not
    /// given stay 0 (no protection); a later element overwrites only the levels it gives.
    /// </summary>
    internal class SecurityParser
    {
        private readonly string _context;

        public SecurityParser(string context)
        {
            _context = context;
        }

        public int ReadLevel { get; private set; }

        public int WriteLevel { get; private set; }

        public void Parse(XmlNode securityNode)
        {
            foreach (XmlAttribute attr in securityNode.Attributes)
            {
                if (attr.Name.Equals("ReadLevel"))
                {
                    ReadLevel = XmlConvert.ToInt32(attr.Value);
                }
                else if (attr.Name.Equals("WriteLevel"))
                {
                    WriteLevel = XmlConvert.ToInt32(attr.Value);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Security of {1} in SID file.", attr.Name, _context), "SID Parser");
                }
            }
        }
    }
}
