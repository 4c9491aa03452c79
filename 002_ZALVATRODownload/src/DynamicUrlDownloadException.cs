/*
 * Holds the failure details of one download attempt, namely the last-modified date, MIME type and
 * HTTP status code when known, next to the underlying exception, and reads the user state live
 * from the downloader.
 */
using System;
using System.Net;
using ZalvaTro.Download.Context;
using System.Collections.Concurrent;
using ContentManager.DataModel;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Provides exception state for iteration of a <see cref="ZalvaTro.Download.DynamicUrlDownloader"/>.
    /// </summary>
    public class DynamicUrlDownloadException : Exception
    {
        private readonly DynamicUrlDownloader _downloader;

        public DateTime? LastModifiedDate { get; }
        public string MimeType { get; }
        public HttpStatusCode? ResponseStatusCode { get; }

        public object UserState
        {
            get { return _downloader.UserState; }
        }

        /// <summary>
        /// When message is null, the inner exception's message is used instead; if both are null,
        /// the base Exception supplies its default text.
        /// </summary>
        internal DynamicUrlDownloadException(DynamicUrlDownloader downloader, string message, Exception innerException = null, DateTime? lastModifiedDate = null, string mimeType = null, HttpStatusCode? responseStatusCode = null) : base(message ?? innerException?.Message, innerException)
        {
            _downloader = downloader;
            LastModifiedDate = lastModifiedDate;
            MimeType = mimeType;
            ResponseStatusCode = responseStatusCode;
        }
    }
}
