/*
 * Adds to a web API client base a fixed five-minute timeout, a JSON Accept header with optional
 * gzip, and typed helpers for GET, POST, PUT and PATCH. Each helper calls a base-class method that
 * returns the response body as a JSON string, then deserializes that string into the requested
 * type. Subclasses set CompressResponse before a call. The header override reads it on every
 * request, so once it is set it keeps applying to later requests on the same instance.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.CloudClient
{
    public abstract class CloudClientBase : WebApiClientBase
    {
        /// <summary>
        /// Shared by every instance, and the Timeout override returns it no matter what the base
        /// class would choose.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);

        public CloudClientBase(
            string baseUrlString,
            IAccessTokenContainer? accessTokenContainer,
            int? port,
            IHttpClientFactory httpClientFactory
        ) : base(baseUrlString, accessTokenContainer, port, httpClientFactory)
        {
        }

        public override TimeSpan Timeout => DefaultTimeout;

        /// <summary>
        /// Read on every request in SetRequestHeaders and never reset here, so after a subclass
        /// sets it to true, all later requests from that instance also ask for gzip.
        /// </summary>
        protected bool CompressResponse { get; set; } = false;

        protected async Task<T> GetObjectJsonAsync<T>(
            string endpoint,
            string? queryString = null,
            CancellationToken cancelToken = default
        )
        {
            return await GetObjectInternalAsync<T>(endpoint, queryString, cancelToken).ConfigureAwait(false);
        }

        private async Task<T> GetObjectInternalAsync<T>(
            string endpoint,
            string? queryString,
            CancellationToken cancelToken
        )
        {
            // Two steps: fetch the raw JSON text, then deserialize it. The same token is passed to
            // both, so cancellation can stop either the request or the parsing.
            var jsonString = await GetAsync(endpoint, queryString, cancelToken).ConfigureAwait(false);
            return await DeserializeJsonAsync<T>(jsonString, cancelToken);
        }

        protected override void SetRequestHeaders(HttpRequestMessage request)
        {
            // Runs the base headers first, then adds Accept and, if asked, Accept-Encoding on top
            // of them.
            base.SetRequestHeaders(request);
            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            if (CompressResponse)
            {
                request.Headers.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));
            }
        }

        protected async Task<TRet> PostObjectAsync<TParam, TRet>(
            string endpoint,
            string queryString,
            TParam data,
            CancellationToken cancelToken
        )
        {
            // The parameter object goes out through the base JSON POST helper, and the returned
            // text is deserialized into TRet.
            var jsonString = await PostObjectJsonAsync<TParam>(endpoint, queryString, data, cancelToken);
            return await DeserializeJsonAsync<TRet>(jsonString, cancelToken);
        }

        protected async Task<TRet> PostObjectAsync<TParam, TRet>(
            string endpoint,
            TParam data,
            CancellationToken cancelToken
        )
        {
            // Forwards with an empty query string, so callers without query parameters need not
            // pass one.
            return await PostObjectAsync<TParam, TRet>(endpoint, string.Empty, data, cancelToken);
        }

        protected async Task<TRet> PutObjectAsync<TParam, TRet>(
            string endpoint,
            TParam data,
            CancellationToken cancelToken
        )
        {
            // PUT always sends an empty query string; there is no overload that takes one.
            var jsonString = await PutObjectJsonAsync<TParam>(endpoint, string.Empty, data, cancelToken);
            return await DeserializeJsonAsync<TRet>(jsonString, cancelToken);
        }

        protected async Task<TRet> PatchObjectAsync<TParam, TRet>(
            string endpoint,
            TParam data,
            CancellationToken cancelToken
        )
        {
            // PATCH follows the same pattern as PUT: empty query string, then deserialize the
            // returned text into TRet.
            var jsonString = await PatchObjectJsonAsync<TParam>(endpoint, string.Empty, data, cancelToken);
            return await DeserializeJsonAsync<TRet>(jsonString, cancelToken);
        }

    }
}
