/*
 * Shared names for the data web service: HTTP header names, each starting with the X- prefix,
 * together with a service version string and an application id string.
 */
using System;

namespace ContentManager.Services.WebApiDataService
{
    public static class DataServiceConstants
    {
        public const string VersionNumberHeader = "X-VersionNumber";

        public const string OperationIdHeader = "X-OperationId";

        public const string RandomNumberHeader = "X-Random";

        public const string RemoteConnectionStringHeader = "X-RemoteConnectionString";

        /// <summary>
        /// A dotted four-part version string, kept apart from the header names.
        /// </summary>
        public const string ServiceVersion = "6.0.0.0";

        public const string SignatureHeader = "X-Signature";

        public const string SingleSignOnHeader = "X-SingleSignOn";

        public const string StampHeader = "X-Stamp";

        public const string ResultHashHeader = "X-ResultHash-V1";

        public const string AppId = "00000000-0000-0000-0000-000000000000";

    }
}
