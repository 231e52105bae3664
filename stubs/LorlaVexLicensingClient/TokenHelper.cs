// STAND-IN for the maker's licensing client (LorlaVex.Licensing.Client.Verification.Helpers): there
// is no licence token here, so reading its serial number always fails.
using System;

namespace LorlaVex.Licensing.Client.Verification.Helpers
{
    /// <summary>
    /// Refusing stand-in: no token is ever present.
    /// </summary>
    public class TokenHelper
    {
        public string GetTokenSerialNumber()
        {
            throw new InvalidOperationException("No licence token found.");
        }
    }
}
