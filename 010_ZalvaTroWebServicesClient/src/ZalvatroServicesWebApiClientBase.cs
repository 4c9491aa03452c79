/*
 * Adds per-request Accept, gzip and custom headers, plus JSON or XML conversion, on top of
 * WebApiClientBase. Each helper first records in AsyncLocal fields which Accept type and extra
 * headers it wants, then calls a base GET or POST; the SetRequestHeaders override reads those
 * fields. JSON replies are read with case-insensitive property names, and XML bodies and replies
 * use XmlMediaTypeFormatter and XmlSerializer<T>. The synchronous variants block on the async
 * calls with GetAwaiter().GetResult().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.Util;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.Base;

namespace ZalvaTro.WebServicesClient
{
    /// <summary>
    /// Provides common base functionality for all ZalvaTro.Service clients.
    /// </summary>
    public class ZalvatroServicesWebApiClientBase : WebApiClientBase
    {
        /// <summary>
        /// None adds no Accept header; Xml and Json each add one media type.
        /// </summary>
        private enum AcceptHeaders
        {
            None,
            Xml,
            Json
        }
        /// <summary>
        /// Request settings are kept per asynchronous flow in fields that SetRequestHeaders reads,
        /// so concurrent requests on one instance keep their own headers.
        /// </summary>
        private readonly AsyncLocal<AcceptHeaders> _acceptHeaders = new();
        /// <summary>
        /// Extra headers for the current flow. Each helper replaces the dictionary, so headers
        /// never carry over from an earlier request in the same flow.
        /// </summary>
        private readonly AsyncLocal<Dictionary<string, string>> _headers = new();

        /// <summary>
        /// Authenticates through an access token container; the other constructor uses a user name
        /// and password instead. port may be null.
        /// </summary>
        public ZalvatroServicesWebApiClientBase(string zalvatroServicesUrl, int? port, IAccessTokenContainer accessTokenContainer, IHttpClientFactory clientFactory)
            : base(zalvatroServicesUrl, accessTokenContainer, port, clientFactory)
        { }

        public ZalvatroServicesWebApiClientBase(string zalvatroServicesUrl, int? port, string username, string password, IHttpClientFactory clientFactory)
            : base(zalvatroServicesUrl, username, password, port, clientFactory)
        { }

        /// <summary>
        /// Blocks until the response arrives. The response content stream is returned to the
        /// caller, who owns it.
        /// </summary>
        protected Stream GetAsStreamWithLastModified(string endpoint, string queryString, CancellationToken cancelToken, out DateTime? lastModified)
        {
            _acceptHeaders.Value = AcceptHeaders.None;
            _headers.Value = new Dictionary<string, string>();
            HttpResponseMessage response = base.GetAsync(endpoint, queryString, cancelToken).GetAwaiter().GetResult();
            // Null when the server sends no Last-Modified header. DateTime takes the clock time
            // and drops the offset.
            lastModified = response.Content.Headers.LastModified?.DateTime;
            return response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends caller-built content with no Accept header; the response is not read.
        /// </summary>
        protected async Task PostContentAsync(string endpoint, HttpContent content, IDictionary<string, string> headers, CancellationToken cancelToken = default)
        {
            _acceptHeaders.Value = AcceptHeaders.None;
            _headers.Value = new Dictionary<string, string>();
            // These headers apply to this request only.
            CollectionsUtil.SetRange(_headers.Value, headers);
            await base.PostObjectAsync(endpoint, string.Empty, content, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets a JSON Accept header, runs the GET, then reads the reply with case-insensitive
        /// property names.
        /// </summary>
        protected async Task<T> GetObjectJsonAsync<T>(string endpoint, string queryString = null, CancellationToken cancelToken = default)
        {
            HttpResponseMessage resp = await GetObjectInternalAsync<T>(endpoint, queryString, true, cancelToken).ConfigureAwait(false);
            return await DeserializeJsonAsync<T>(resp, SerializerOptions, cancelToken).ConfigureAwait(false);
        }

        protected async Task<T> GetObjectXmlAsync<T>(string endpoint, string queryString = null, CancellationToken cancelToken = default)
        {
            HttpResponseMessage resp = await GetObjectInternalAsync<T>(endpoint, queryString, false, cancelToken).ConfigureAwait(false);
            return await DeserializeXmlAsync<T>(resp, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Blocking form of PostJsonAsync. It waits on the post and on the read of the reply.
        /// </summary>
        protected TRet PostObjectJson<TParam, TRet>(string endpoint, string queryString, TParam data, CancellationToken cancelToken = default)
        {
            InitializeHeaderProperties(true);
            HttpResponseMessage response = base.PostObjectJsonAsync(endpoint, queryString, data, cancelToken).GetAwaiter().GetResult();
            return DeserializeJsonAsync<TRet>(response, SerializerOptions, cancelToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends data as JSON with a JSON Accept header and reads the reply as TRet.
        /// DownloadChunkAsync and ProcessLogArchiveAsync use it.
        /// </summary>
        protected async Task<TRet> PostJsonAsync<TParam, TRet>(string endpoint, string queryString, TParam data, CancellationToken cancelToken = default)
        {
            InitializeHeaderProperties(true);
            HttpResponseMessage response = await PostObjectJsonAsync(endpoint, queryString, data, cancelToken).ConfigureAwait(false);
            return await DeserializeJsonAsync<TRet>(response, SerializerOptions, cancelToken).ConfigureAwait(false);
        }

        protected TRet PostObjectXml<TParam, TRet>(string endpoint, string queryString, TParam data, CancellationToken cancelToken = default)
        {
            HttpResponseMessage response = PostObjectXmlInternal(endpoint, queryString, data, cancelToken);
            return DeserializeXml<TRet>(response);
        }

        protected async Task<TRet> PostObjectXmlAsync<TParam, TRet>(string endpoint, string queryString, TParam data, CancellationToken cancelToken = default)
        {
            HttpResponseMessage response = await PostObjectXmlInternalAsync(endpoint, queryString, data, cancelToken).ConfigureAwait(false);
            return await DeserializeXmlAsync<TRet>(response, cancelToken).ConfigureAwait(false);
        }

        protected async Task PostXmlAsync<TParam>(string endpoint, string queryString, TParam data, CancellationToken cancelToken = default)
        {
            // The response is discarded, so callers learn only whether the post completed.
            _ = await PostObjectXmlInternalAsync(endpoint, queryString, data, cancelToken).ConfigureAwait(false);
        }

        private async Task<HttpResponseMessage> GetObjectInternalAsync<T>(string endpoint, string queryString, bool useJson, CancellationToken cancelToken)
        {
            InitializeHeaderProperties(useJson);
            return await GetAsync(endpoint, queryString, cancelToken).ConfigureAwait(false);
        }

        private HttpResponseMessage PostObjectXmlInternal<T>(string endpoint, string queryString, T data, CancellationToken cancelToken)
        {
            return PostObjectXmlInternalAsync(endpoint, queryString, data, cancelToken).GetAwaiter().GetResult();
        }
        private async Task<HttpResponseMessage> PostObjectXmlInternalAsync<T>(string endpoint, string queryString, T data, CancellationToken cancelToken)
        {
            MediaTypeFormatter formatter = new XmlMediaTypeFormatter();
            InitializeHeaderProperties(false);
            // ObjectContent serializes data as XML through the formatter when the request body is
            // written.
            HttpContent content = new ObjectContent(typeof(T), data, formatter);
            return await PostObjectAsync(endpoint, queryString, content, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears any custom headers, so none are sent with this request.
        /// </summary>
        private void InitializeHeaderProperties(bool useJson)
        {
            _acceptHeaders.Value = useJson ? AcceptHeaders.Json : AcceptHeaders.Xml;
            _headers.Value = new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads the values the current flow's helper stored, so two requests running at once on
        /// one instance each get their own Accept type and headers.
        /// </summary>
        protected override void SetRequestHeaders(HttpRequestMessage request)
        {
            base.SetRequestHeaders(request);

            // Asks for a gzip-compressed response on every request, whatever the Accept setting.
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

            switch (_acceptHeaders.Value)
            {
                case AcceptHeaders.Xml:
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
                    break;
                case AcceptHeaders.Json:
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    break;
            }

            // The null check covers a flow in which no helper has set headers.
            if (_headers.Value?.Count > 0)
                foreach (KeyValuePair<string, string> kvp in _headers.Value)
                    request.Headers.Add(kvp.Key, kvp.Value);
        }

        private static async Task<TRet> DeserializeXmlAsync<TRet>(HttpResponseMessage response, CancellationToken cancelToken)
        {
            XmlSerializer<TRet> ser = new();
            using Stream strm = await response.Content.ReadAsStreamAsync(cancelToken).ConfigureAwait(false);
            // The stream is disposed when the method returns, after the object has been read.
            return ser.FromStream(strm);
        }

        private static TRet DeserializeXml<TRet>(HttpResponseMessage response)
        {
            XmlSerializer<TRet> ser = new();
            using Stream strm = response.Content.ReadAsStream();
            return ser.FromStream(strm);
        }

        /// <summary>
        /// Returns a new options object on each access. Case-insensitive matching lets a JSON
        /// "name" fill a Name property.
        /// </summary>
        private static JsonSerializerOptions SerializerOptions
        {
            get
            {
                return new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
            }
        }
    }
}
