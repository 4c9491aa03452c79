using System;
using System.Net.Http;

namespace ZALVATRO.UtilWebApiClient;

/// <summary>
/// Hands out HttpClients that share connection handlers, so sockets are reused across requests.
/// </summary>
public interface IHttpClientFactory
{
    /// <summary>
    /// A new client for requests to the given (absolute) URL. The caller may dispose it; the shared
    /// handler stays open. A null timeout keeps HttpClient's default; verifySsl false accepts any
    /// server certificate.
    /// </summary>
    HttpClient GetHttpClient(string url, CredentialInfo? credentialInfo = null, TimeSpan? timeout = null, bool verifySsl = true);
}
