/*
 * Compares license types by exact, case-sensitive string match, so "author" is not AUTHOR. Also
 * adds the device id header that the label client attaches to its requests.
 */
using System.Net.Http;

namespace ZALVATRO.CloudClient
{

    public static class ZalvatroCloudUtils
    {
        public static bool IsAuthor(string licenseType) => licenseType == "AUTHOR";
        public static bool IsContributor(string licenseType) => licenseType == "CONTRIBUTOR";
        public static bool IsViewer(string licenseType) => licenseType == "VIEWER";

        public static void AddDeviceIdHeader(string deviceId, HttpRequestMessage request) => request.Headers.Add("X-Device-Id", deviceId);
    }
}
