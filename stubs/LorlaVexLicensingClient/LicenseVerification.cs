// STAND-IN for the maker's licensing client (LorlaVex.Licensing.Client.Verification), which talks to
// a licence token and a licence server that cannot be had here. It ALWAYS REFUSES: it reports no
// licences, no features, no maintenance-free token. Nothing in it grants a licence.
using System;

namespace LorlaVex.Licensing.Client.Verification
{
    /// <summary>
    /// Refusing stand-in: no licence is ever found.
    /// </summary>
    public class LicenseVerification
    {
        /// <summary>
        /// The licences found on the token: always none.
        /// </summary>
        public LorlaVex.Interfaces.Developer.ILorlaVexLicense[] GetAllLicenses()
        {
            return new LorlaVex.Interfaces.Developer.ILorlaVexLicense[0];
        }

        /// <summary>
        /// The features licensed for a product and version: always none, whatever data is given.
        /// </summary>
        public string[] GetAllFeatures(string product, string version, string licenseData)
        {
            return new string[0];
        }

        /// <summary>
        /// Whether the token carries a maintenance-free licence: never.
        /// </summary>
        public bool IsTokenMaintenanceFree
        {
            get { return false; }
        }
    }
}
