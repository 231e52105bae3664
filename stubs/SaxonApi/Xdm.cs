// STAND-IN for the Saxon for .NET data model (Saxon.Api XdmValue, XdmItem, XdmNode, XdmAtomicValue,
// QName), which no registry serves. Only the members MotoCoderSaxon calls. A node wraps a
// System.Xml.XPath.XPathNavigator; an atomic value wraps a string, boolean or integer.
using System;
using System.Xml;
using System.Xml.XPath;
using net.sf.saxon.expr;

namespace Saxon.Api
{
    /// <summary>
    /// A qualified name: prefix, namespace URI and local name.
    /// </summary>
    public class QName
    {
        public QName(string prefix, string uri, string local)
        {
            Prefix = prefix ?? string.Empty;
            Uri = uri ?? string.Empty;
            LocalName = local;
        }

        public QName(XmlQualifiedName name)
            : this(string.Empty, name.Namespace, name.Name)
        {
        }

        public string Prefix { get; private set; }
        public string Uri { get; private set; }
        public string LocalName { get; private set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Prefix) ? LocalName : Prefix + ":" + LocalName;
        }
    }

    /// <summary>
    /// A value handed to or returned from a transform or an XPath expression.
    /// </summary>
    public abstract class XdmValue
    {
        /// <summary>
        /// The value as System.Xml.Xsl takes it: a navigator for a node, else a string, boolean or
        /// double.
        /// </summary>
        internal abstract object XsltValue { get; }

        public ValueRepresentation Unwrap()
        {
            return new ValueRepresentation(StringValue);
        }

        internal abstract string StringValue { get; }
    }

    public abstract class XdmItem : XdmValue
    {
    }

    /// <summary>
    /// A node of a document, held as a navigator positioned on it.
    /// </summary>
    public class XdmNode : XdmItem
    {
        internal XdmNode(XPathNavigator navigator)
        {
            Navigator = navigator.Clone();
        }

        internal XPathNavigator Navigator { get; private set; }

        internal override object XsltValue
        {
            get { return Navigator.Clone(); }
        }

        internal override string StringValue
        {
            get { return Navigator.Value; }
        }

        public override string ToString()
        {
            return Navigator.OuterXml;
        }
    }

    /// <summary>
    /// A string, boolean or integer value.
    /// </summary>
    public class XdmAtomicValue : XdmItem
    {
        private readonly object value;

        public XdmAtomicValue(string value)
        {
            this.value = value;
        }

        public XdmAtomicValue(bool value)
        {
            this.value = value;
        }

        public XdmAtomicValue(long value)
        {
            this.value = value;
        }

        internal XdmAtomicValue(object value)
        {
            this.value = value;
        }

        internal override object XsltValue
        {
            // XPath 1.0 has one number type.
            get { return value is long ? (object)Convert.ToDouble(value) : value; }
        }

        internal override string StringValue
        {
            get
            {
                if (value is bool)
                {
                    return (bool)value ? "true" : "false";
                }
                if (value is double)
                {
                    return XmlConvert.ToString((double)value);
                }
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
