// STAND-IN for the parts of Saxon for .NET that System.Xml.Xsl lacks, as MotoCoderSaxon uses them:
// starting a transform in a given mode, and extension functions in "clitype:Type.Name?asm=Assembly"
// namespaces (a public static method; a first parameter of type XPathContext gets the current mode).
// Before System.Xml.Xsl compiles a stylesheet (and each stylesheet it includes or imports) it is
// rewritten: templates and apply-templates of the default mode move to an own mode, so that one entry
// template can start the chosen mode, and each extension call becomes a call to Extensions.call with
// the type, the method, and the mode of the template that holds the call.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using net.sf.saxon.expr;

namespace Saxon.Api
{
    internal static class StylesheetRewriter
    {
        public const string XslNamespace = "http://www.w3.org/1999/XSL/Transform";
        public const string ExtensionNamespace = "urn:saxon-stand-in:extensions";
        private const string ExtensionPrefix = "sxs-ext";
        private const string CliType = "clitype:";
        /// <summary>
        /// The mode that the stylesheet's default-mode templates are moved to.
        /// </summary>
        public const string DefaultMode = "sxs-default";

        private static readonly Regex FunctionCall = new Regex(@"(?<![\w.:-])([A-Za-z_][\w.-]*):([A-Za-z_][\w.-]*)\s*\(");

        /// <summary>
        /// Reads root() (XPath 2.0) as the root of the context node.
        /// </summary>
        public static string ToXPath1(string expression)
        {
            return expression.Replace("root()/", "/").Replace("root()", "/");
        }

        public static void Rewrite(XmlDocument stylesheet)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(stylesheet.NameTable);
            ns.AddNamespace("xsl", XslNamespace);
            foreach (XmlElement template in stylesheet.SelectNodes("//xsl:template[@match and not(@mode)] | //xsl:apply-templates[not(@mode)]", ns))
            {
                template.SetAttribute("mode", DefaultMode);
            }
            foreach (XmlElement element in stylesheet.SelectNodes("//*", ns))
            {
                XmlElement template = (XmlElement)element.SelectSingleNode("ancestor-or-self::xsl:template[1]", ns);
                string mode = template == null || !template.HasAttribute("mode") ? DefaultMode : template.GetAttribute("mode");
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                    {
                        attribute.Value = RewriteCalls(attribute.Value, element, mode);
                    }
                }
            }
            XmlElement root = stylesheet.DocumentElement;
            root.SetAttribute("xmlns:" + ExtensionPrefix, ExtensionNamespace);
            root.SetAttribute("exclude-result-prefixes", (root.GetAttribute("exclude-result-prefixes") + " " + ExtensionPrefix).Trim());
        }

        private static string RewriteCalls(string text, XmlElement scope, string mode)
        {
            return FunctionCall.Replace(text, delegate(Match match)
            {
                string uri = scope.GetNamespaceOfPrefix(match.Groups[1].Value);
                if (!uri.StartsWith(CliType))
                {
                    return match.Value;
                }
                int next = match.Index + match.Length;
                while (next < text.Length && char.IsWhiteSpace(text[next]))
                {
                    next++;
                }
                bool noArguments = next < text.Length && text[next] == ')';
                return string.Format("{0}:call('{1}','{2}','{3}'{4}", ExtensionPrefix, uri.Substring(CliType.Length),
                    match.Groups[2].Value, mode, noArguments ? "" : ",");
            });
        }

        /// <summary>
        /// Adds the one default-mode template: it applies the chosen mode to the node the transform
        /// starts at.
        /// </summary>
        public static void AddEntry(XmlDocument stylesheet, string mode)
        {
            XmlElement template = stylesheet.CreateElement("xsl", "template", XslNamespace);
            template.SetAttribute("match", "/|node()|@*");
            XmlElement apply = stylesheet.CreateElement("xsl", "apply-templates", XslNamespace);
            apply.SetAttribute("select", ".");
            apply.SetAttribute("mode", mode);
            template.AppendChild(apply);
            stylesheet.DocumentElement.AppendChild(template);
        }

        /// <summary>
        /// Hands URIs to the compiler's resolver and rewrites each stylesheet it loads.
        /// </summary>
        public class Resolver : XmlResolver
        {
            private readonly XmlResolver inner;

            public Resolver(XmlResolver inner)
            {
                this.inner = inner;
            }

            public override Uri ResolveUri(Uri baseUri, string relativeUri)
            {
                return inner.ResolveUri(baseUri, relativeUri);
            }

            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                object entity = inner.GetEntity(absoluteUri, role, typeof(Stream));
                MemoryStream content = new MemoryStream();
                using (Stream stream = (Stream)entity)
                {
                    stream.CopyTo(content);
                }
                content.Position = 0;
                XmlDocument document = new XmlDocument();
                document.PreserveWhitespace = true;
                document.XmlResolver = null;
                document.Load(content);
                if (document.DocumentElement.NamespaceURI != XslNamespace)
                {
                    content.Position = 0;
                    return content;
                }
                Rewrite(document);
                return new MemoryStream(Encoding.UTF8.GetBytes(document.OuterXml));
            }
        }

        /// <summary>
        /// The extension object every rewritten call goes to.
        /// </summary>
        public class Extensions
        {
            /// <summary>
            /// There are overloads for up to four arguments only. Saxon passes any number of
            /// arguments to an extension method.
            /// </summary>
            public object call(string type, string name, string mode)
            {
                return Invoke(type, name, mode);
            }

            public object call(string type, string name, string mode, object a)
            {
                return Invoke(type, name, mode, a);
            }

            public object call(string type, string name, string mode, object a, object b)
            {
                return Invoke(type, name, mode, a, b);
            }

            public object call(string type, string name, string mode, object a, object b, object c)
            {
                return Invoke(type, name, mode, a, b, c);
            }

            public object call(string type, string name, string mode, object a, object b, object c, object d)
            {
                return Invoke(type, name, mode, a, b, c, d);
            }

            private static object Invoke(string typeSpec, string name, string mode, params object[] arguments)
            {
                Type type = FindType(typeSpec);
                // The first public static method with that name and argument count is taken,
                // whatever its parameter types. Saxon chooses among overloads by argument type.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    bool takesContext = parameters.Length > 0 && parameters[0].ParameterType == typeof(XPathContext);
                    int offset = takesContext ? 1 : 0;
                    if (method.Name != name || parameters.Length - offset != arguments.Length)
                    {
                        continue;
                    }
                    object[] values = new object[parameters.Length];
                    if (takesContext)
                    {
                        string modeName = mode == DefaultMode ? "#default" : mode;
                        values[0] = new XPathContext(new Mode(new StructuredQName(modeName)));
                    }
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        values[i + offset] = ToParameter(arguments[i], parameters[i + offset].ParameterType);
                    }
                    try
                    {
                        return ToXslt(method.Invoke(null, values));
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        throw;
                    }
                }
                throw new MissingMethodException(type.FullName, name);
            }

            private static Type FindType(string typeSpec)
            {
                // Only an asm= part after '?' is read, and a type it does not find is sought by
                // name in every loaded assembly. Saxon also honours its other qualifiers, such as
                // ver=.
                string[] parts = typeSpec.Split('?');
                string assembly = parts.Length > 1 && parts[1].StartsWith("asm=") ? parts[1].Substring(4) : null;
                Type type = assembly == null ? null : Type.GetType(parts[0] + ", " + assembly);
                if (type == null)
                {
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(parts[0])).FirstOrDefault(t => t != null);
                }
                if (type == null)
                {
                    throw new TypeLoadException("Extension type not found: " + typeSpec);
                }
                return type;
            }

            private static object ToParameter(object argument, Type target)
            {
                XPathNavigator node = argument as XPathNavigator;
                XPathNodeIterator nodes = argument as XPathNodeIterator;
                if (nodes != null)
                {
                    nodes = nodes.Clone();
                    node = nodes.MoveNext() ? nodes.Current.Clone() : null;
                }
                if (typeof(XdmValue).IsAssignableFrom(target))
                {
                    if (node != null)
                    {
                        return new XdmNode(node);
                    }
                    return nodes != null ? null : new XdmAtomicValue(argument);
                }
                object value = node != null ? node.Value : nodes != null ? string.Empty : argument;
                if (target == typeof(string))
                {
                    return value is double ? XmlConvert.ToString((double)value) : value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }

            private static object ToXslt(object result)
            {
                XdmNode node = result as XdmNode;
                if (node != null)
                {
                    return node.Navigator.Clone().Select(".");
                }
                XdmValue value = result as XdmValue;
                if (value != null)
                {
                    return value.XsltValue;
                }
                if (result == null)
                {
                    return string.Empty;
                }
                if (result is string || result is bool || result is double)
                {
                    return result;
                }
                // Other results, integers among them, become doubles. Saxon keeps the integer and
                // other atomic types.
                return Convert.ToDouble(result, CultureInfo.InvariantCulture);
            }
        }
    }
}
