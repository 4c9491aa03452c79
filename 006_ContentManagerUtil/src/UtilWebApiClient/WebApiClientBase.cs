using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ZALVATRO.UtilWebApiClient;

/// <summary>
/// Base of the REST clients: builds request URLs from a base URL, an endpoint and a query string,
/// adds the sign-in header (a bearer token from the container, else Basic credentials), sends
/// JSON bodies and turns unsuccessful responses into <see cref="BasicHttpResponseException"/>.
/// </summary>
public abstract class WebApiClientBase
{
    /// <summary>
    /// Sent with a 401 answer when the service wants single sign-on instead of a password.
    /// </summary>
    private const string SingleSignOnHeader = "X-SingleSignOn";

    private static readonly JsonSerializerOptions DefaultSerializerOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly IAccessTokenContainer? _accessTokenContainer;
    private readonly string? _username;
    private readonly string? _password;
    private readonly Uri? _baseUri;

    protected WebApiClientBase(string baseUrlString, IAccessTokenContainer? accessTokenContainer, int? port, IHttpClientFactory clientFactory)
    {
        BaseUrlString = baseUrlString;
        _accessTokenContainer = accessTokenContainer;
        ClientFactory = clientFactory;
        _baseUri = CreateBaseUri(baseUrlString, port);
    }

    protected WebApiClientBase(string baseUrlString, string username, string password, int? port, IHttpClientFactory clientFactory)
        : this(baseUrlString, (IAccessTokenContainer?)null, port, clientFactory)
    {
        _username = username;
        _password = password;
    }

    public string BaseUrlString { get; }

    protected IHttpClientFactory ClientFactory { get; }

    /// <summary>
    /// How long one request may take; 100 seconds unless changed.
    /// </summary>
    public virtual TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);

    /// <summary>
    /// Adds the Authorization header: the container's token when it has one, else Basic
    /// credentials when a user name was given, else nothing.
    /// </summary>
    protected virtual void SetRequestHeaders(HttpRequestMessage request)
    {
        var token = _accessTokenContainer?.AccessToken;
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        else if (!string.IsNullOrEmpty(_username))
        {
            request.Headers.Authorization = AuthenticationHeaderValue.Parse(HttpAuthenticator.CreateAuthHeader(_username, _password));
        }
    }

    /// <summary>
    /// The absolute URL of an endpoint (relative to the base URL) with an optional query string
    /// (with or without its leading '?').
    /// </summary>
    protected Uri GenerateRestUri(string endpoint, string? queryString = null)
    {
        if (_baseUri == null)
        {
            throw new InvalidOperationException($"\"{BaseUrlString}\" is not an absolute URL.");
        }
        var builder = new UriBuilder(new Uri(_baseUri, (endpoint ?? string.Empty).TrimStart('/')));
        if (!string.IsNullOrEmpty(queryString))
        {
            builder.Query = queryString!.TrimStart('?');
        }
        return builder.Uri;
    }

    protected Task<HttpResponseMessage> GetAsync(string endpoint, string? queryString, CancellationToken cancelToken)
    {
        return SendAsync(HttpMethod.Get, endpoint, queryString, null, cancelToken);
    }

    /// <summary>
    /// A POST without a body.
    /// </summary>
    protected Task<HttpResponseMessage> PostAsync(string endpoint, string? queryString, CancellationToken cancelToken)
    {
        return SendAsync(HttpMethod.Post, endpoint, queryString, null, cancelToken);
    }

    protected Task<HttpResponseMessage> PostObjectAsync(string endpoint, string? queryString, HttpContent content, CancellationToken cancelToken)
    {
        return SendAsync(HttpMethod.Post, endpoint, queryString, content, cancelToken);
    }

    protected Task<HttpResponseMessage> PostObjectJsonAsync<TParam>(string endpoint, string? queryString, TParam data, CancellationToken cancelToken = default)
    {
        return SendAsync(HttpMethod.Post, endpoint, queryString, JsonContent(data), cancelToken);
    }

    protected Task<HttpResponseMessage> PutObjectJsonAsync<TParam>(string endpoint, string? queryString, TParam data, CancellationToken cancelToken)
    {
        return SendAsync(HttpMethod.Put, endpoint, queryString, JsonContent(data), cancelToken);
    }

    protected Task<HttpResponseMessage> PatchObjectJsonAsync<TParam>(string endpoint, string? queryString, TParam data, CancellationToken cancelToken)
    {
        return SendAsync(new HttpMethod("PATCH"), endpoint, queryString, JsonContent(data), cancelToken);
    }

    protected Task<HttpResponseMessage> DeleteObjectAsync(string endpoint, string? queryString, CancellationToken cancelToken)
    {
        return SendAsync(HttpMethod.Delete, endpoint, queryString, null, cancelToken);
    }

    /// <summary>A DELETE that carries a JSON body (the content library's bulk delete).</summary>
    protected Task<HttpResponseMessage> DeleteObjectJsonAsync<TParam>(string endpoint, string? queryString, TParam data, CancellationToken cancelToken)
    {
        return SendAsync(HttpMethod.Delete, endpoint, queryString, JsonContent(data), cancelToken);
    }

    protected static Task<T> DeserializeJsonAsync<T>(HttpResponseMessage response, CancellationToken cancelToken)
    {
        return DeserializeJsonAsync<T>(response, DefaultSerializerOptions, cancelToken);
    }

    /// <summary>
    /// An empty body gives default(T).
    /// </summary>
    protected static async Task<T> DeserializeJsonAsync<T>(HttpResponseMessage response, JsonSerializerOptions options, CancellationToken cancelToken)
    {
        cancelToken.ThrowIfCancellationRequested();
        using Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        if (stream.CanSeek && stream.Length == 0)
        {
            return default!;
        }
        return (await JsonSerializer.DeserializeAsync<T>(stream, options, cancelToken).ConfigureAwait(false))!;
    }

    /// <summary>
    /// Sends one request with the headers of <see cref="SetRequestHeaders"/> and the client's
    /// <see cref="Timeout"/>; an unsuccessful status throws <see cref="BasicHttpResponseException"/>.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string endpoint, string? queryString, HttpContent? content, CancellationToken cancelToken)
    {
        var uri = GenerateRestUri(endpoint, queryString);
        using var request = new HttpRequestMessage(method, uri) { Content = content };
        SetRequestHeaders(request);

        using var client = ClientFactory.GetHttpClient(uri.AbsoluteUri, null, Timeout);
        var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancelToken).ConfigureAwait(false);
        try
        {
            CheckHttpResponse(response);
        }
        catch
        {
            response.Dispose();
            throw;
        }
        return response;
    }

    /// <summary>
    /// Throws <see cref="BasicHttpResponseException"/> with the status, the request and the body
    /// text when the status is not a success; SsoRequired is set for a 401 that asks for single
    /// sign-on.
    /// </summary>
    protected static void CheckHttpResponse(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }
        var body = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        var ssoRequired = response.StatusCode == HttpStatusCode.Unauthorized && response.Headers.Contains(SingleSignOnHeader);
        var request = response.RequestMessage;
        throw new BasicHttpResponseException(response.StatusCode, ssoRequired,
            $"{request?.Method} {request?.RequestUri} returned {(int)response.StatusCode} ({response.ReasonPhrase}). {body}".TrimEnd());
    }

    private static HttpContent JsonContent<TParam>(TParam data)
    {
        return new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
    }

    private static Uri? CreateBaseUri(string baseUrlString, int? port)
    {
        if (!Uri.TryCreate(baseUrlString, UriKind.Absolute, out var uri))
        {
            return null;
        }
        var builder = new UriBuilder(uri);
        if (port.HasValue && port.Value > 0)
        {
            builder.Port = port.Value;
        }
        // Endpoints are relative to the base, so the base path must end with '/'.
        if (!builder.Path.EndsWith("/", StringComparison.Ordinal))
        {
            builder.Path += "/";
        }
        return builder.Uri;
    }
}
