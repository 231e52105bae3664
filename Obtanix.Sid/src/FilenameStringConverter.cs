using System;
using System.Globalization;
using System.Text;

namespace Obtanix.Sid
{
    /// <summary>
    /// Turns any text into a name that is valid as a file name on every system and back: control
    /// characters, the characters a file name may not hold, and '%' itself become "%XX" (the
    /// character code in hex).
    /// </summary>
    public static class FilenameStringConverter
    {
        private const string ReservedCharacters = "<>:\"/\\|?*%";

        public static string Encode(string text)
        {
            var encoded = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c < 0x20 || ReservedCharacters.IndexOf(c) >= 0)
                {
                    encoded.AppendFormat("%{0:X2}", (int)c);
                }
                else
                {
                    encoded.Append(c);
                }
            }

            return encoded.ToString();
        }

        /// <summary>
        /// A '%' without two characters after it is kept as it is.
        /// </summary>
        public static string Decode(string encodedText)
        {
            var decoded = new StringBuilder(encodedText.Length);
            for (int i = 0; i < encodedText.Length; i++)
            {
                char c = encodedText[i];
                if (c == '%' && i + 2 < encodedText.Length)
                {
                    decoded.Append((char)Int32.Parse(encodedText.Substring(i + 1, 2), NumberStyles.HexNumber));
                    i += 2;
                }
                else
                {
                    decoded.Append(c);
                }
            }

            return decoded.ToString();
        }
    }
}
