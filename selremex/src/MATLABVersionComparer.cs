/*
 * Orders version strings by comparing their dot-separated parts as integers, and falls back to
 * plain string comparison when the parts are not numeric or compare equal.
 */
using System;
using System.Collections.Generic;

namespace selremex
{
    class MATLABVersionComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            char[] Delims = new char[] {'.'};
            string X = x;
            string Y = y;
            string[] XPieces = X.Split(Delims);
            string[] YPieces = Y.Split(Delims);
            // Pads the shorter string with ".0" parts, so "7.1" is compared against "7.1.2" as
            // "7.1.0".
            while (XPieces.Length < YPieces.Length)
            {
                X = String.Concat(X, ".0");
                XPieces = X.Split(Delims);
            }
            while (YPieces.Length < XPieces.Length)
            {
                Y = String.Concat(Y, ".0");
                YPieces = Y.Split(Delims);
            }
            if (XPieces.Length == YPieces.Length)
            {
                try
                {
                    for (int i = 0; i < XPieces.Length; i++)
                    {
                        // Numeric comparison puts "7.10" after "7.9", since 10 > 9, where an
                        // ordinal string comparison would order them the other way.
                        int XPiece = Convert.ToInt32(XPieces[i]);
                        int YPiece = Convert.ToInt32(YPieces[i]);

                        if (XPiece > YPiece)
                            return 1;
                        else if (XPiece < YPiece)
                            return -1;
                    }
                    // Numerically equal strings such as "7.01" and "7.1" are still told apart by
                    // String.Compare on the originals, so distinct keys never compare as equal.
                    return String.Compare(x, y);
                }
                catch
                {
                    // Convert.ToInt32 throws on a non-numeric part such as "7.x", and the whole
                    // comparison then falls back to String.Compare.
                    return String.Compare(x, y);
                }
            }
            return String.Compare(x, y);
        }
    }
}
