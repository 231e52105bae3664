// STAND-IN for Saxon for .NET (Saxon.Api: Processor, XsltCompiler, XsltExecutable, XsltTransformer,
// DocumentBuilder, XPathCompiler/Executable/Selector, Serializer, XdmDestination), which no registry
// serves. Only the members MotoCoderSaxon calls. The work is handed to System.Xml.Xsl
// (XslCompiledTransform, so XSLT 1.0 with the msxsl/exsl node-set functions and document()) and
// System.Xml.XPath (XPath 1.0; root() is read as the root of the context node). Stylesheets are
// rewritten as they are compiled (see StylesheetRewriter) for an initial mode and for extension
// functions in "clitype:" namespaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Saxon.Api
{
    public class Processor
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Kept only; no property changes how this stand-in works.
        /// </summary>
        public void SetProperty(string name, string value)
        {
            properties[name] = value;
        }

        public XsltCompiler NewXsltCompiler()
        {
            return new XsltCompiler();
        }

        public DocumentBuilder NewDocumentBuilder()
        {
            return new DocumentBuilder();
        }

        public XPathCompiler NewXPathCompiler()
        {
            return new XPathCompiler();
        }
    }

    public class DocumentBuilder
    {
        public XdmNode Build(XmlReader reader)
        {
            XPathDocument document = new XPathDocument(reader, XmlSpace.Preserve);
            return new XdmNode(document.CreateNavigator());
        }
    }

    public class XsltCompiler
    {
        private XmlResolver xmlResolver = new XmlUrlResolver();

        /// <summary>
        /// Resolves xsl:include and xsl:import hrefs and loads the included stylesheets.
        /// </summary>
        public XmlResolver XmlResolver
        {
            get { return xmlResolver; }
            set { xmlResolver = value; }
        }

        public XsltExecutable Compile(XmlReader reader)
        {
            XmlDocument stylesheet = new XmlDocument();
            stylesheet.PreserveWhitespace = true;
            stylesheet.Load(reader);
            StylesheetRewriter.Rewrite(stylesheet);
            XsltExecutable executable = new XsltExecutable(stylesheet, reader.BaseURI, xmlResolver);
            // Compile errors show here rather than at the first run.
            executable.ForMode(null);
            return executable;
        }
    }

    /// <summary>
    /// A compiled stylesheet; one XslCompiledTransform is built for each initial mode asked for.
    /// </summary>
    public class XsltExecutable
    {
        private readonly XmlDocument stylesheet;
        private readonly string baseUri;
        private readonly XmlResolver resolver;
        private readonly Dictionary<string, XslCompiledTransform> byMode = new Dictionary<string, XslCompiledTransform>();

        internal XsltExecutable(XmlDocument stylesheet, string baseUri, XmlResolver resolver)
        {
            this.stylesheet = stylesheet;
            this.baseUri = baseUri;
            this.resolver = resolver;
        }

        public XsltTransformer Load()
        {
            return new XsltTransformer(this);
        }

        internal XslCompiledTransform ForMode(QName mode)
        {
            string modeName = mode == null ? StylesheetRewriter.DefaultMode : mode.ToString();
            XslCompiledTransform transform;
            if (!byMode.TryGetValue(modeName, out transform))
            {
                XmlDocument entry = (XmlDocument)stylesheet.Clone();
                StylesheetRewriter.AddEntry(entry, modeName);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                transform = new XslCompiledTransform();
                using (XmlReader reader = XmlReader.Create(new StringReader(entry.OuterXml), settings, baseUri))
                {
                    transform.Load(reader, new XsltSettings(true, true), new StylesheetRewriter.Resolver(resolver));
                }
                byMode[modeName] = transform;
            }
            return transform;
        }
    }

    public class XsltTransformer
    {
        private readonly XsltExecutable executable;
        private readonly Dictionary<string, XdmValue> parameters = new Dictionary<string, XdmValue>();
        private readonly Dictionary<string, string> parameterUris = new Dictionary<string, string>();

        internal XsltTransformer(XsltExecutable executable)
        {
            this.executable = executable;
        }

        /// <summary>
        /// The node the transform starts at, in the initial mode.
        /// </summary>
        public XdmNode InitialContextNode { get; set; }

        /// <summary>
        /// The mode the transform starts in; null for the default mode.
        /// </summary>
        public QName InitialMode { get; set; }

        public void SetParameter(QName name, XdmValue value)
        {
            parameters[name.LocalName] = value;
            parameterUris[name.LocalName] = name.Uri;
        }

        public void Run(XmlDestination destination)
        {
            if (InitialContextNode == null)
            {
                throw new InvalidOperationException("No initial context node has been set.");
            }
            XslCompiledTransform transform = executable.ForMode(InitialMode);
            XsltArgumentList arguments = new XsltArgumentList();
            foreach (KeyValuePair<string, XdmValue> parameter in parameters)
            {
                arguments.AddParam(parameter.Key, parameterUris[parameter.Key], parameter.Value.XsltValue);
            }
            arguments.AddExtensionObject(StylesheetRewriter.ExtensionNamespace, new StylesheetRewriter.Extensions());
            destination.Receive(transform, InitialContextNode.Navigator.Clone(), arguments);
        }
    }

    /// <summary>
    /// Where a transform's result goes.
    /// </summary>
    public abstract class XmlDestination
    {
        internal abstract void Receive(XslCompiledTransform transform, XPathNavigator input, XsltArgumentList arguments);
    }

    /// <summary>
    /// Writes the result as the stylesheet's xsl:output asks, to a writer or a stream.
    /// </summary>
    public class Serializer : XmlDestination
    {
        private TextWriter writer;
        private Stream stream;

        public void SetOutputWriter(TextWriter writer)
        {
            this.writer = writer;
            this.stream = null;
        }

        /// <summary>
        /// The stream is closed when the transform has been written.
        /// </summary>
        public void SetOutputStream(Stream stream)
        {
            this.stream = stream;
            this.writer = null;
        }

        internal override void Receive(XslCompiledTransform transform, XPathNavigator input, XsltArgumentList arguments)
        {
            if (stream != null)
            {
                using (stream)
                {
                    transform.Transform(input, arguments, stream);
                }
            }
            else
            {
                transform.Transform(input, arguments, writer ?? Console.Out);
                (writer ?? Console.Out).Flush();
            }
        }
    }

    /// <summary>
    /// Keeps the result in memory as a document node.
    /// </summary>
    public class XdmDestination : XmlDestination
    {
        public XdmNode XdmNode { get; private set; }

        internal override void Receive(XslCompiledTransform transform, XPathNavigator input, XsltArgumentList arguments)
        {
            StringWriter text = new StringWriter();
            XmlWriterSettings writerSettings = transform.OutputSettings.Clone();
            writerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            writerSettings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(text, writerSettings))
            {
                transform.Transform(input, arguments, writer);
            }
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString()), readerSettings))
            {
                XdmNode = new XdmNode(new XPathDocument(reader, XmlSpace.Preserve).CreateNavigator());
            }
        }
    }

    public class XPathCompiler
    {
        public XPathExecutable Compile(string expression)
        {
            return new XPathExecutable(XPathExpression.Compile(StylesheetRewriter.ToXPath1(expression)));
        }
    }

    public class XPathExecutable
    {
        private readonly XPathExpression expression;

        internal XPathExecutable(XPathExpression expression)
        {
            this.expression = expression;
        }

        public XPathSelector Load()
        {
            return new XPathSelector(expression);
        }
    }

    public class XPathSelector
    {
        private readonly XPathExpression expression;

        internal XPathSelector(XPathExpression expression)
        {
            this.expression = expression;
        }

        public XdmItem ContextItem { get; set; }

        /// <summary>
        /// The first item of the result, or null when it is empty.
        /// </summary>
        public XdmItem EvaluateSingle()
        {
            XdmNode context = ContextItem as XdmNode;
            if (context == null)
            {
                throw new InvalidOperationException("The context item must be a node.");
            }
            object result = context.Navigator.Clone().Evaluate(expression);
            XPathNodeIterator nodes = result as XPathNodeIterator;
            if (nodes != null)
            {
                return nodes.MoveNext() ? new XdmNode(nodes.Current) : null;
            }
            return new XdmAtomicValue(result);
        }
    }
}
