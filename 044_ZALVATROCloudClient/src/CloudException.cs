/*
 * An exception built from a JSON error body that carries the request URI, the HTTP status and an
 * optional errorType, and whose Message combines them.
 */
using System;
using System.Net;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.CloudClient
{
    public class CloudException : Exception
    {
        private readonly string _message;

        /// <summary>
        /// The string is parsed first, so invalid JSON throws JsonException from the deserializer
        /// before this exception exists.
        /// </summary>
        public CloudException(string json, Uri requestUri, HttpStatusCode statusCode) :
            this(JsonSerializer.Deserialize<JsonElement>(json), requestUri, statusCode)
        {
        }

        public CloudException(JsonElement jerror, Uri requestUri, HttpStatusCode statusCode)
        {
            // Precondition: the error body must be a JSON object. Arrays, strings and other kinds
            // are rejected with ArgumentNullException.
            if (jerror.ValueKind != JsonValueKind.Object) throw new ArgumentNullException(nameof(jerror));
            
            RequestUri = requestUri;
            // A missing errorType leaves ErrorType null, while a missing message becomes an empty
            // string, so Message never shows "null".
            ErrorType = jerror.TryGetString("errorType", out string errorType) ? errorType : null;
            _message = jerror.TryGetString("message", out string message) ? message : string.Empty;
            StatusCode = statusCode;
        }

        public Uri RequestUri { get; }
        public string? ErrorType { get; }
        public HttpStatusCode StatusCode { get; }

        public override string Message =>
            $"Request URI: {RequestUri}. Status code: {StatusCode} ({(int)StatusCode}). Message: {_message}";
    }
}
