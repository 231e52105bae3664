namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// Marks a data item as derived: its value is worked out from other parameters.
    /// XML: &lt;Expression Formula="Speed * Ratio"&gt;&lt;Input Ref="Speed"/&gt;&lt;Input Ref="Ratio"/&gt;&lt;/Expression&gt;
    /// </summary>
    [Serializable]
    public class ExpressionDescriptor
    {
        /// <summary>
        /// A missing Formula attribute leaves an empty string, never null.
        /// </summary>
        private readonly string _formula = string.Empty;
        private readonly List<ParameterName> _inputs = new List<ParameterName>();

        public ExpressionDescriptor(XmlNode expressionNode)
        {
            XmlAttribute formula = expressionNode.Attributes["Formula"];
            if (formula != null)
            {
                _formula = formula.Value;
            }

            foreach (XmlNode child in expressionNode.ChildNodes)
            {
                XmlAttribute reference = child.Attributes == null ? null : child.Attributes["Ref"];
                if (child.Name.Equals("Input") && reference != null)
                {
                    // Input order is kept and duplicates are allowed; both count in Equals.
                    _inputs.Add(new ParameterName(reference.Value));
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected node ({0}) in Expression in SID file.", child.Name), "SID Parser");
                }
            }
        }

        public string Formula
        {
            get { return _formula; }
        }

        public IList<ParameterName> Inputs
        {
            get { return _inputs.AsReadOnly(); }
        }

        /// <summary>
        /// Every input must be a parameter of the document.
        /// </summary>
        internal bool ValidateDependencies(IDictionary parameterDescriptors)
        {
            // An expression with no inputs always passes. Keys are checked with
            // IDictionary.Contains.
            return _inputs.TrueForAll(parameterDescriptors.Contains);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ExpressionDescriptor;
            // Inputs are compared through their joined text, in order.
            return other != null && other._formula == _formula && string.Join(" ", _inputs) == string.Join(" ", other._inputs);
        }

        public override int GetHashCode()
        {
            // Inputs are left out of the hash, so equal objects still hash alike.
            return _formula.GetHashCode();
        }
    }
}
