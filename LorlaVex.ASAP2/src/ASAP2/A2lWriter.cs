/*
 * Serializes an A2l model to XML in memory and runs it through a compiled XSLT template to produce
 * the output text file. The constructor only records the destination, and Write does all the work:
 * serialize, rewind, load the template, then transform into the file. The ASAP1B_CCP path reaches
 * the stylesheet as the parameter asap1b_ccp in the empty namespace, so the template decides what
 * to do with it, including an empty value.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

using LorlaVex.ASAP2.DataModel;

namespace LorlaVex.ASAP2
{
    public class A2lWriter
    {
        #region Fields (1) 

        /// <summary>
        /// Destination file; the StreamWriter in Write creates it or overwrites an existing one.
        /// </summary>
        private string outputPath;

        #endregion Fields 

        #region Constructors (1) 

        public A2lWriter(string path)
        {
            this.outputPath = path;
        }

        #endregion Constructors 

        #region Public Methods (1) 

        public void Write(A2l source,
            string template,
            string asap1bCcpPath,
            IMessageCollector messageCollector)
        {
            if (null == source)
            {
                throw new ArgumentNullException("source");
            }
            if (string.IsNullOrEmpty(template))
            {
                throw new ArgumentNullException("template");
            }
            var serializer = new XmlSerializer(source.GetType());
            using (var xmlStream = new MemoryStream())
            {
                serializer.Serialize(xmlStream, source);

                // Rewinds to the start of what the serializer just wrote; without it the reader
                // would begin at the end of the stream and see no document.
                xmlStream.Position = 0;
                var xml = XmlReader.Create(xmlStream);

                var xslt = new XslCompiledTransform();

                var settings = new XmlReaderSettings();
                settings.Reset();
                // The template's DTD is parsed, but with no resolver on these settings external
                // DTDs and entities are not fetched.
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = null;

                if (messageCollector != null)
                {
                    messageCollector.Add(new Message(
                        MessageCategory.Detail,
                        string.Format("Loading transform: {0}",
                        System.IO.Path.GetFullPath(template))));
                }

                using (var templateReader = XmlReader.Create(template, settings))
                {
                    // XsltSettings(true, false) enables the document() function and disables
                    // embedded script, and the XmlUrlResolver resolves imports, includes and
                    // document() URIs relative to the template.
                    xslt.Load(
                        templateReader,
                        new XsltSettings(true, false),
                        new XmlUrlResolver());
                }

                var xsltArgs = new XsltArgumentList();
                xsltArgs.AddParam("asap1b_ccp", "", asap1bCcpPath);
                // The output file is opened only after the template has loaded, so a template that
                // fails to load leaves any existing output file untouched.
                using (var writer = new StreamWriter(this.outputPath))
                {
                    xslt.Transform(xml, xsltArgs, writer);
                }
            }
        }

        #endregion Public Methods 
    }
}
