namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Text;

    /// <summary>
    /// The encoding names a SID String element may give: ASCII, UTF-8, UTF-16 (little-endian) and
    /// UTF-16BE.
    /// </summary>
    public static class EncodingMap
    {
        /// <summary>
        /// Both arrays are matched by index, so a new entry must go into both at the same position.
        /// </summary>
        private static readonly string[] Names = { "ASCII", "UTF-8", "UTF-16", "UTF-16BE" };
        private static readonly Encoding[] Encodings = { Encoding.ASCII, Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode };

        public static Encoding GetEncoding(string encodingString)
        {
            // The match is case-sensitive: "utf-8" is not accepted.
            int index = Array.IndexOf(Names, encodingString);
            if (index < 0)
            {
                throw new FormatException(string.Format("Unsupported string encoding ({0})", encodingString));
            }

            return Encodings[index];
        }

        public static string GetEncodingString(Encoding encoding)
        {
            int index = Array.IndexOf(Encodings, encoding);
            if (index < 0)
            {
                throw new ArgumentException(string.Format("Unsupported string encoding ({0})", encoding.WebName));
            }

            return Names[index];
        }
    }
}
