using Saxon.Api;
using net.sf.saxon.expr;

namespace MotoCoderSaxon
{
    public class TransformExtension
    {
        /// <summary>
        /// Returns the name of the mode the calling stylesheet is running in, as text.
        /// </summary>
        public static string get_mode(XPathContext context)
        {
            return context.getCurrentMode().getModeName().ToString();
        }

        /// <summary>
        /// Method called to transform the specified data the specified style sheet
        /// </summary>
        /// <param name="stylesheetWindowsPath">the windows path to the style sheet to execute</param>
        /// <param name="mode">the mode for the style sheet</param>
        /// <param name="current">the current node for the style sheet execution</param>
        /// <returns>An XdmNode representing the transform results</returns>
        public static XdmNode transform(string stylesheetWindowsPath, string mode, XdmNode current)
        {
            return Program.ExtensionTransform(stylesheetWindowsPath, mode, current);
        }
    }
}
