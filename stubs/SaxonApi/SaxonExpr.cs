// STAND-IN for the Saxon for .NET engine types that an extension function sees (net.sf.saxon:
// XPathContext, Mode, StructuredQName, ValueRepresentation), which no registry serves. Only the
// members MotoCoderSaxon calls.
namespace net.sf.saxon.expr
{
    /// <summary>
    /// The dynamic context handed to an extension method whose first parameter has this type.
    /// </summary>
    public class XPathContext
    {
        private readonly Mode mode;

        public XPathContext(Mode mode)
        {
            this.mode = mode;
        }

        public Mode getCurrentMode()
        {
            return mode;
        }
    }

    /// <summary>
    /// A template mode. The default (unnamed) mode is named "#default".
    /// </summary>
    public class Mode
    {
        private readonly StructuredQName name;

        public Mode(StructuredQName name)
        {
            this.name = name;
        }

        public StructuredQName getModeName()
        {
            return name;
        }
    }

    public class StructuredQName
    {
        private readonly string lexicalName;

        public StructuredQName(string lexicalName)
        {
            this.lexicalName = lexicalName;
        }

        public override string ToString()
        {
            return lexicalName;
        }
    }

    /// <summary>
    /// The engine's own form of a value; only its string value is read.
    /// </summary>
    public class ValueRepresentation
    {
        private readonly string stringValue;

        public ValueRepresentation(string stringValue)
        {
            this.stringValue = stringValue;
        }

        public string getStringValue()
        {
            return stringValue;
        }
    }
}
