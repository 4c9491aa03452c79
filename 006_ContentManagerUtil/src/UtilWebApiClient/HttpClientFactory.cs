using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;

namespace ZALVATRO.UtilWebApiClient;

/// <summary>
/// Keeps one handler per server, credentials and certificate check, and wraps it in a new
/// HttpClient for every call, so each client can have its own timeout while connections are pooled.
/// </summary>
public class HttpClientFactory : IHttpClientFactory
{
    private readonly ConcurrentDictionary<string, HttpClientHandler> _handlers = new ConcurrentDictionary<string, HttpClientHandler>();

    public HttpClient GetHttpClient(string url, CredentialInfo? credentialInfo = null, TimeSpan? timeout = null, bool verifySsl = true)
    {
        var key = ServerKey(url) + "|" + (credentialInfo?.Key ?? string.Empty) + "|" + verifySsl;
        var handler = _handlers.GetOrAdd(key, _ => CreateHandler(credentialInfo, verifySsl));
        var client = new HttpClient(handler, disposeHandler: false);
        if (timeout.HasValue)
        {
            client.Timeout = timeout.Value;
        }
        return client;
    }

    private static HttpClientHandler CreateHandler(CredentialInfo? credentialInfo, bool verifySsl)
    {
        var handler = new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
        };
        if (credentialInfo != null)
        {
            handler.Credentials = credentialInfo.ToNetworkCredential();
            handler.PreAuthenticate = true;
        }
        if (!verifySsl)
        {
            handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
        }
        return handler;
    }

    /// <summary>
    /// Scheme, host and port of the URL; the whole text when it is not an absolute URL.
    /// </summary>
    private static string ServerKey(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant() : url ?? string.Empty;
    }
}
