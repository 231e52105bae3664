/*
 * Shared string constants: the MOTOCODER_DIR key, a modules folder name, a default XPath selecting
 * the root's child elements, and an ignore attribute name.
 */
namespace MotoCoderQuery
{
    public static class Constants
    {
        public const string MOTOCODER_DIR = "MOTOCODER_DIR";
        public const string ModuleDirName = "Modules";
        public const string IncludeXMLDefaultXpath = "/*/*";
        public const string MotoCoderQueryIgnoreAttribute = "MotoCoderQueryIgnore";
    }
}
