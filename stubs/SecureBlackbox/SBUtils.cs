// Stand-in for SecureBlackbox's SBUtils unit (not served by any registry): the licence-key registration the SFTP
// layer makes before first use. The key is kept as given; the stand-in has no licence scheme of its own.
namespace SBUtils
{
    public static class __Global
    {
        public static string LicenseKey { get; private set; }

        public static void SetLicenseKey(string key)
        {
            LicenseKey = key;
        }
    }
}
