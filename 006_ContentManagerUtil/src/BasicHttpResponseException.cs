/*
 * Exception that carries an HTTP status code and an SsoRequired flag; both are set only by the
 * constructors and are read-only afterwards.
 */
using System;
using System.Net;

namespace ContentManager.Util
{
    public class BasicHttpResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public bool SsoRequired{ get; }

        public BasicHttpResponseException(HttpStatusCode statusCode, bool ssoRequired, string message)
            : base(message)
        {
            StatusCode = statusCode;
            SsoRequired = ssoRequired;
        }

        /// <summary>
        /// This form always leaves SsoRequired false.
        /// </summary>
        public BasicHttpResponseException(HttpStatusCode statusCode, string message)
            : this(statusCode, false, message) { }

        /// <summary>
        /// The constructors without a status code leave StatusCode at its default of 0 and
        /// SsoRequired false.
        /// </summary>
        public BasicHttpResponseException() : base() { }

        public BasicHttpResponseException(string message) : base(message) { }
        public BasicHttpResponseException(string message, Exception innerException) : base(message, innerException) { }
    }
}
