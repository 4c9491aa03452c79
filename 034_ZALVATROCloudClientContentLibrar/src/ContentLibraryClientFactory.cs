/*
 * Creates content-library and app clients that share one HTTP client factory. Each client gets a
 * port parsed from its base URL.
 */
using System;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public static class ContentLibraryClientFactory
    {
        private static IHttpClientFactory ClientFactory => CloudClientFactory.ClientFactory;

        public static IContentLibraryClient CreateContentLibraryClient(string baseUrlString, ZalvaTro.Base.IAccessTokenContainer accessTokenContainer, Guid companyId)
        {
            // A null or blank URL yields a null port. A malformed URL throws UriFormatException
            // from the Uri constructor.
            return new ContentLibraryClient(baseUrlString, GetUri(baseUrlString)?.Port, accessTokenContainer, companyId, ClientFactory);
        }

        public static IAppClient CreateAppClient(string baseUrlString, ZalvaTro.Base.IAccessTokenContainer accessTokenContainer, Guid companyId)
        {
            return new AppClient(baseUrlString, GetUri(baseUrlString)?.Port, accessTokenContainer, companyId, ClientFactory);
        }
        private static Uri GetUri(string baseUrlString)
        {
            // Blank input is treated as absent rather than parsed.
            if (!String.IsNullOrWhiteSpace(baseUrlString))
                return new Uri(baseUrlString);
            return null;
        }
    }
}
