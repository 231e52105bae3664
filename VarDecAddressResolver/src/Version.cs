using System.Reflection;

namespace LorlaVex
{
    /// <summary>
    /// Version label shown after the program name in the help text.
    /// </summary>
    internal static class Version
    {
        /// <summary>
        /// The assembly's informational version followed by a space, e.g. "1.0.0 ".
        /// </summary>
        public static string Text
        {
            get
            {
                AssemblyInformationalVersionAttribute attribute = (AssemblyInformationalVersionAttribute)System.Attribute.GetCustomAttribute(
                    Assembly.GetExecutingAssembly(), typeof(AssemblyInformationalVersionAttribute));
                if (attribute == null)
                {
                    return string.Empty;
                }
                // The build appends "+<source revision>"; only the version itself is shown
                return attribute.InformationalVersion.Split('+')[0] + " ";
            }
        }
    }
}
