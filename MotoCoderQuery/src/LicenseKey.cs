namespace MotoCoderQuery
{
    /// <summary>
    /// The licence data handed to the licensing client with each feature request. It holds no key:
    /// the client reads the licence from its token and decides on its own.
    /// </summary>
    internal static class LicenseKey
    {
        public static readonly string LicenseFileData = string.Empty;
    }
}
