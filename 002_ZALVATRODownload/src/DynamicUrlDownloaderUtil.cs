/*
 * Probes remote assets over HTTP and reads response headers for downloads. The MIME type probe
 * sends HEAD requests in a loop, retrying once with a bearer token when cloud content rejects the
 * first attempt. It records the ETag, an unexpected status code and whether a token was needed on
 * the AssetInfo it is given. Header parsing for Content-Type and Content-Disposition is shared
 * between the probe and other callers, and the stream-length helper reports -1 when a length
 * cannot be read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ZALVATRO.UtilWebApiClient;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Helper methods for downloading assets referenced by DynamicUrl values.
    /// </summary>
    public class DynamicUrlDownloaderUtil
    {
        /// <summary>
        /// net48's HttpRequestException carries no status code; the failed HEAD below keeps it here.
        /// </summary>
        private sealed class HttpRequestException : System.Net.Http.HttpRequestException
        {
            /// <summary>
            /// This nested type shares the name of System.Net.Http.HttpRequestException, so
            /// unqualified uses in this class resolve to it; the catch's type test therefore
            /// matches only the exception thrown for a non-success status, not exceptions raised by
            /// Send itself.
            /// </summary>
            public HttpRequestException(string message, Exception inner, HttpStatusCode? statusCode) : base(message, inner)
            {
                StatusCode = statusCode;
            }

            public HttpStatusCode? StatusCode { get; }
        }

        public static TimeSpan Timeout
        {
            // A new 30-minute span is created on each read and handed to the client factory for
            // HEAD requests.
            get { return TimeSpan.FromMinutes(30); }
        }

        public static long ContentLengthFromStream(Stream stream)
        {
            long contentLength = -1;

            // Null and non-seekable streams give -1, the sentinel callers treat as an unknown
            // length.
            if (stream != null && stream.CanSeek)
            {
                contentLength = stream.Length;
            }

            return contentLength;
        }

        /// <summary>
        /// Returns true early in two cases: an image sequence seen with a cloud token, and a
        /// rejected HEAD when clientCacheEnabled is false. Otherwise it returns false after the
        /// loop, with mimeType possibly still null.
        /// </summary>
        public static bool DetermineMimeType(DynamicUrl resolvedLocation, string cloudAccessToken, AssetInfo assetInfo, bool clientCacheEnabled, IHttpClientFactory clientFactory, out string mimeType)
        {
            mimeType = null;
            var tempUri = DynamicUrlUtil.ToUri(resolvedLocation, null);
            // Set once the first HEAD against a cloud URI was rejected while a token is available;
            // it switches the next attempt to bearer auth and is finally stored as
            // RequiresAccessToken.
            bool servedCloudTokenAlreadyTried = false;
            bool stop;
            do
            {
                stop = true;
                var request = new HttpRequestMessage(HttpMethod.Head, tempUri);
                // The retry sends only the bearer token; the first attempt sends Basic credentials
                // when the location carries a username.
                if (servedCloudTokenAlreadyTried)
                {
                    ContentManager.Util.Net.AddBearerToken(cloudAccessToken, request);
                }
                else if (!string.IsNullOrEmpty(resolvedLocation.Username))
                {
                    // Encodes "username:password" as UTF-8 and then Base64, so user "a" with
                    // password "b" gives "YTpi".
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(resolvedLocation.Username + ":" + resolvedLocation.GetPasswordAsClearText())));
                }

                HttpResponseMessage response = null;
                HttpClient httpClient = clientFactory.GetHttpClient(resolvedLocation.Path, null, Timeout, false);
                try
                {
                    response = httpClient.Send(request);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException("Unsuccessful status code returned: " + response.StatusCode, null, response.StatusCode);
                    }

                    mimeType = MimeTypeFromResponse(response);
                    // With no usable Content-Type, the extension of the content-disposition file
                    // name supplies the MIME type.
                    if (mimeType == null)
                    {
                        var fileName = FileNameFromContentDisposition(response);
                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                            mimeType = ContentManager.Util.MimeType.GetMimeType(Path.GetExtension(fileName));
                        }
                    }
                    // This exit happens before the ETag is recorded and before RequiresAccessToken
                    // is assigned.
                    if (!string.IsNullOrWhiteSpace(cloudAccessToken) && mimeType != null && mimeType.Contains("imgseq"))
                    {
                        // Each file in an image sequence would need to be checked,
                        // so just treat it as private content (it is not)
                        return true;
                    }
                    var etag = response.Headers.ETag;
                    var eTagString = etag?.ToString();
                    if (!string.IsNullOrWhiteSpace(eTagString))
                    {
                        assetInfo.ETag = eTagString;
                    }
                }
                catch (Exception ex)
                {
                    if (ex is HttpRequestException requestEx)
                    {
                        var statusCode = requestEx.StatusCode.HasValue ? (int) requestEx.StatusCode : 0;
                        switch (statusCode)
                        {
                            case (int)HttpStatusCode.MethodNotAllowed:
                            case (int)HttpStatusCode.Unauthorized:
                            case (int)HttpStatusCode.Forbidden:
                            case (int)HttpStatusCode.NotFound:
                            {
                                if (Logging.IsDebugEnabled)
                                {
                                    if (string.IsNullOrEmpty(cloudAccessToken) && CloudServerWhitelist.IsZalvatroCloudUri(DynamicUrlUtil.ToUri(resolvedLocation, new BasicContext())))
                                    {
                                        Logging.Logger.Debug($"Error while trying to determine MIME type for Cloud asset at \"{resolvedLocation}\". Content may be private, so sending access token in next attempt. HEAD response code: {requestEx.StatusCode}.", ex);
                                    }
                                    else
                                    {
                                        Logging.Logger.Debug($"Error while trying to determine MIME type for \"{resolvedLocation}\". HEAD response code: {requestEx.StatusCode}.", ex);
                                    }
                                }

                                // With client caching off, a rejected HEAD ends the probe at once
                                // with true.
                                if (!clientCacheEnabled)
                                {
                                    // It's not from the cloud, so it doesn't support this approach. If there was an access token, it's not relevant.
                                    return true;
                                }

                                // Trace: a first 403 on a cloud URI with a token sets stop to
                                // false and the flag to true, so the loop repeats with a bearer
                                // token. A second rejection sets stop to true, leaving
                                // RequiresAccessToken true. Without a token, or for other hosts,
                                // one attempt is made.
                                if (!string.IsNullOrEmpty(cloudAccessToken) && CloudServerWhitelist.IsZalvatroCloudUri(DynamicUrlUtil.ToUri(resolvedLocation, new BasicContext())))
                                {
                                    stop = servedCloudTokenAlreadyTried;
                                    servedCloudTokenAlreadyTried = true;
                                }
                                else
                                {
                                    stop = true;
                                }

                                break;
                            }
                            default:
                                // Any other status is logged and stored in assetInfo.StatusCode;
                                // stop is still true, so no retry happens.
                                Logging.Logger.Warn($"Unexpected error while trying to determine MIME type for \"{resolvedLocation}\".", ex);
                                assetInfo.StatusCode = statusCode;
                                break;
                        }
                    }
                    else
                    {
                        // Failures raised by Send itself, such as connection errors, land here and
                        // are only logged, which ends the loop.
                        Logging.Logger.Warn($"Unexpected error while trying to determine MIME type for \"{resolvedLocation}\".", ex);
                    }
                }
                finally
                {
                    // The response is disposed on every path, including the early returns inside
                    // try.
                    response?.Dispose();
                }
            } while (!stop);

            // Records that a bearer retry was made, even when that retry also failed.
            assetInfo.RequiresAccessToken = servedCloudTokenAlreadyTried;
            return false;
        }

        public static string MimeTypeFromResponse(HttpResponseMessage response)
        {
            string contentType = null;
            if (response != null)
            {
                try
                {
                    if (response.Content.Headers.TryGetValues("Content-Type", out var contentTypeValues) && contentTypeValues.Any())
                    {
                        // Only the first value is used. Blank values, or values containing "octet"
                        // such as "application/octet-stream", count as no type, so callers fall
                        // back to the file extension.
                        contentType = contentTypeValues.FirstOrDefault();
                        // "binary/octet-stream" should be treated like none returned, since it does not convey any particular MIME type
                        if (string.IsNullOrWhiteSpace(contentType) || contentType.Contains("octet"))
                        {
                            contentType = null;
                        }
                    }
                }
                catch (System.NotImplementedException ex)
                {
                    // Response types whose header access throws NotImplementedException are
                    // treated as having no content type rather than failing.
                    Logging.Logger.Debug("The response type \"" + response.GetType() + "\" does not support getting the content type.", ex);
                    contentType = null;
                }
            }
            return contentType;
        }

        /// <summary>
        /// Either an unquoted value after filename=, up to a semicolon or quote, becomes fname1, or
        /// any double-quoted value becomes fname2. For attachment; filename=a.pdf the result is
        /// fname1 "a.pdf". For attachment; filename="a.pdf" the first branch fails at the quote and
        /// fname2 gives "a.pdf".
        /// </summary>
        private static readonly Regex ContentDispositionFileNameMatcher = new Regex("filename=((?<fname1>[^;\"]+);?)|(\"(?<fname2>[^;\"]+)\")", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static string FileNameFromContentDisposition(HttpResponseMessage response)
        {
            string fileName = null;
            if (response != null)
            {
                try
                {
                    // TryGetValues leaves the out value null when the header is absent, which the
                    // following check handles; only the first header value is matched.
                    response.Content.Headers.TryGetValues("Content-Disposition", out var contentDispositionValues);
                    if (contentDispositionValues != null && contentDispositionValues.Any())
                    {
                        var match = ContentDispositionFileNameMatcher.Match(contentDispositionValues.FirstOrDefault());
                        if (match.Success)
                        {
                            if (match.Groups["fname1"].Success)
                            {
                                fileName = match.Groups["fname1"].Value;
                            }
                            else if (match.Groups["fname2"].Success)
                            {
                                fileName = match.Groups["fname2"].Value;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged with the request URI instead of being thrown, and whatever
                    // name was found so far, normally null, is returned.
                    Logging.Logger.Error("Error processing content disposition for \"" + response.RequestMessage.RequestUri + "\".", e);
                }
            }
            return fileName;
        }
    }
}
