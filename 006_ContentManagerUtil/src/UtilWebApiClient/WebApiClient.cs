using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ZALVATRO.UtilWebApiClient;

/// <summary>
/// Client of the hosted data service. Every request names the remote connection and the client
/// version, and is signed with the connection's key: the signature is the Base64 HMAC-MD5, keyed
/// with the connection key, of the time stamp, the random number and the connection name.
/// </summary>
public class WebApiClient : WebApiClientBase
{
    private const string VersionNumberHeader = "X-VersionNumber";
    private const string RandomNumberHeader = "X-Random";
    private const string RemoteConnectionStringHeader = "X-RemoteConnectionString";
    private const string SignatureHeader = "X-Signature";
    private const string StampHeader = "X-Stamp";
    private const string OperationIdHeader = "X-OperationId";

    private readonly string _remoteConnectionName;
    private readonly string? _version;
    private readonly string? _remoteConnectionKey;

    public WebApiClient(string baseUrlString, string remoteConnectionName, IHttpClientFactory clientFactory,
        IAccessTokenContainer? accessTokenContainer, string? version, string? remoteConnectionKey)
        : base(baseUrlString, accessTokenContainer, null, clientFactory)
    {
        _remoteConnectionName = remoteConnectionName;
        _version = version;
        _remoteConnectionKey = remoteConnectionKey;
    }

    /// <summary>
    /// Sent with every request as the operation id, so the service's progress for this client's
    /// calls can be polled under it.
    /// </summary>
    public Guid UniqueId { get; } = Guid.NewGuid();

    public async Task<T> GetObjectAsync<T>(string endpoint, string? queryString = null, CancellationToken cancelToken = default)
    {
        var response = await GetAsync(endpoint, queryString, cancelToken).ConfigureAwait(false);
        return await DeserializeJsonAsync<T>(response, cancelToken).ConfigureAwait(false);
    }

    public async Task<TRet> PostObjectAsync<TParam, TRet>(string endpoint, TParam data, CancellationToken cancelToken = default)
    {
        var response = await PostObjectJsonAsync(endpoint, null, data, cancelToken).ConfigureAwait(false);
        return await DeserializeJsonAsync<TRet>(response, cancelToken).ConfigureAwait(false);
    }

    public async Task PostObjectAsync<TParam>(string endpoint, TParam data, CancellationToken cancelToken = default)
    {
        using var response = await PostObjectJsonAsync(endpoint, null, data, cancelToken).ConfigureAwait(false);
    }

    protected override void SetRequestHeaders(HttpRequestMessage request)
    {
        base.SetRequestHeaders(request);

        request.Headers.Add(RemoteConnectionStringHeader, _remoteConnectionName);
        request.Headers.Add(OperationIdHeader, UniqueId.ToString());
        if (!string.IsNullOrEmpty(_version))
        {
            request.Headers.Add(VersionNumberHeader, _version);
        }
        if (!string.IsNullOrEmpty(_remoteConnectionKey))
        {
            var stamp = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            var random = ThreadSafeRandom.Next().ToString(CultureInfo.InvariantCulture);
            var signature = HashUtil.HMACMD5(Encoding.UTF8.GetBytes(stamp + random + _remoteConnectionName), Encoding.UTF8.GetBytes(_remoteConnectionKey));
            request.Headers.Add(StampHeader, stamp);
            request.Headers.Add(RandomNumberHeader, random);
            request.Headers.Add(SignatureHeader, Convert.ToBase64String(signature));
        }
    }
}
