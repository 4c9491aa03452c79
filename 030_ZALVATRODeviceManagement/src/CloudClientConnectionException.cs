/*
 * Wraps a cloud connection failure together with its cause and, when that cause is an
 * HttpRequestException holding a WebException, keeps that WebException's status for callers to
 * inspect.
 */
using System;
using System.Net;
using System.Net.Http;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>Exception returned by <see cref="CloudClient"/> type</summary>
    public class CloudClientConnectionException : Exception
    {
        public CloudClientConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
            switch (innerException)
            {
                case HttpRequestException _:
                    // Any other cause, or an HTTP error with no WebException inside, leaves the
                    // status null.
                    if (innerException.InnerException is WebException webEx)
                    {
                        MaybeWebExceptionStatus = webEx.Status;
                    }
                    break;
            }
        }

        public WebExceptionStatus? MaybeWebExceptionStatus { get; }
    }
}
