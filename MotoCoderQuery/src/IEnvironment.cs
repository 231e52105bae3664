/*
 * Contract exposing three settable strings: MOTOCODER_DIR, a licensed product and a licensed
 * version.
 */
namespace MotoCoderQuery
{
    public interface IEnvironment
    {
        string MOTOCODER_DIR { get; set; }
        string LicensedProduct { get; set; }
        string LicensedVersion { get; set; }
    }
}
