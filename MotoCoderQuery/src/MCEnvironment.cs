/*
 * Exposes the process-wide settings of MotoCoderEnvironment to COM clients as instance properties.
 * Every instance reads and writes the same static state, so setting a value here changes it for
 * all query objects.
 */
using System.Runtime.InteropServices;

namespace MotoCoderQuery
{
    [ClassInterface(ClassInterfaceType.None)]
    public class MCEnvironment : IEnvironment
    {
        public string MOTOCODER_DIR
        {
            get
            {
                return MotoCoderEnvironment.MOTOCODER_DIR;
            }
            set
            {
                MotoCoderEnvironment.MOTOCODER_DIR = value;
            }
        }

        public string LicensedProduct
        {
            get
            {
                return MotoCoderEnvironment.LicensedProduct;
            }
            set
            {
                MotoCoderEnvironment.LicensedProduct = value;
            }
        }

        /// <summary>
        /// A string that Version cannot parse leaves the previous version in place and raises no
        /// error.
        /// </summary>
        public string LicensedVersion
        {
            get
            {
                return MotoCoderEnvironment.LicensedVersion;
            }
            set
            {
                MotoCoderEnvironment.LicensedVersion = value;
            }
        }
    }
}
