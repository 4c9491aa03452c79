/*
 * Provider name and the three licence type strings, which match the JSON keys that
 * AdminCenterQuotas reads.
 */
namespace ZALVATRO.CloudClient
{
    public static class ZalvatroCloudConstants
    {
        public const string ProviderZalvatro = "ZALVATRO";

        public const string LicenseTypeAuthor = "AUTHOR";
        public const string LicenseTypeContributor = "CONTRIBUTOR";
        public const string LicenseTypeViewer = "VIEWER";
    }
}
