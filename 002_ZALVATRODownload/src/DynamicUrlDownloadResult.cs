/*
 * Wraps the outcome of one download, which is either a content stream (optionally backed by a temp
 * file) or a data reader, along with response metadata. Every public constructor funnels into one
 * private constructor. Context, UserState and DynamicUrl are read live from the downloader that
 * created the result. File name, MIME type and length are derived on demand, each falling back to
 * weaker sources: content-disposition before URL path, header type before file extension, seekable
 * stream before header length.
 */
using System;
using System.Data;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ContentManager.Util;

namespace ZalvaTro.Download
{
    public class DynamicUrlDownloadResult
    {
        private readonly DynamicUrlDownloader _downloader;

        public ZalvaTro.Download.Context.IPlayerContext Context
        {
            get { return _downloader.Context; }
        }

        public Stream Stream { get; }
        public IDataReader Reader { get; }

        public string TempPath { get; }

        public DateTime? LastModifiedDate { get; }
        public string ETag { get; }

        public string MimeType { get; }

        private readonly long? _contentLength;

        private readonly string _fileNameFromDisposition;

        public bool NotModified { get; }

        public object UserState
        {
            get { return _downloader.UserState; }
        }

        internal DynamicUrlDownloadResult(DynamicUrlDownloader downloader, IDataReader reader) : this(downloader, null, reader, null, null, null, null, null, null, false)
        {
        }

        internal DynamicUrlDownloadResult(DynamicUrlDownloader downloader, Stream stream, string tempPath = null) : this(downloader, stream, tempPath, null, false)
        {
        }

        internal DynamicUrlDownloadResult(DynamicUrlDownloader downloader, Stream stream, DateTime? lastModifiedDate, bool notModified) : this(downloader, stream, null, null, lastModifiedDate, null, null, null, null, notModified)
        {
        }

        internal DynamicUrlDownloadResult(DynamicUrlDownloader downloader, Stream stream, string tempPath, DateTime? lastModifiedDate, string eTag, string mimeType) : this(downloader, stream, null, tempPath, lastModifiedDate, eTag, mimeType, null, null, false)
        {
        }

        /// <summary>
        /// Chains with all metadata null, then overwrites it from the header data when present; a
        /// null data leaves the metadata empty, which the stream-and-temp-path constructor relies
        /// on by passing null.
        /// </summary>
        internal DynamicUrlDownloadResult(DynamicUrlDownloader downloader, Stream stream, string tempPath, HttpResponseHeadersData data, bool notModified = false) : this(downloader, stream, null, tempPath, null, null, null, null, null, notModified)
        {
            if (data != null)
            {
                LastModifiedDate = data.LastModifiedDate;
                ETag = data.ETag;
                MimeType = data.MimeType;
                _contentLength = data.ContentLength;
                _fileNameFromDisposition = data.FileNameFromContentDisposition;
            }
        }

        private DynamicUrlDownloadResult(DynamicUrlDownloader downloader, Stream stream, IDataReader reader, string tempPath, DateTime? lastModifiedDate, string eTag, string mimeType, long? contentLength, string fileNameFromDisposition, bool notModified)
        {
            _downloader = downloader;

            Stream = stream;
            Reader = reader;
            TempPath = tempPath;

            LastModifiedDate = lastModifiedDate;

            ETag = eTag;

            MimeType = mimeType;
            _contentLength = contentLength;

            _fileNameFromDisposition = fileNameFromDisposition;

            NotModified = notModified;
        }

        public DynamicUrl DynamicUrl
        {
            get { return _downloader.DynamicUrl; }
        }

        /// <summary>
        /// Closes Stream before asking the downloader to keep its temp file, so Stream must be
        /// non-null, which results built from a data reader do not satisfy.
        /// </summary>
        public void RetainTempFile()
        {
            Stream.Close();
            _downloader.RetainTempFile();
        }

        public string FileNameFromContentDisposition()
        {
            return _fileNameFromDisposition;
        }

        public string LocalFileName()
        {
            return this.LocalFileName(null);
        }

        public string LocalFileName(string localDirectory)
        {
            // Create a value for newFileName based on the request's DynamicUrl.
            // First parse the response URI for a file name with any suffix...if none is found generate a file name.
            var fileName = FileNameFromContentDisposition();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                var path = _downloader.DynamicUrl.Path;
                // Clean the URL to form an appropriate server file name...
                var url = path;
                int slash = path.LastIndexOfAny(new[] {'\\', '/'}) + 1;
                path = url.Substring(slash, url.Length - slash);
                fileName = ContentManager.Util.IO.CleanFileName(path);

                // If the cleaned segment's extension is not accepted, a name built from the
                // DynamicUrl, context and MIME type replaces it.
                if (!ContentManager.Util.IO.IsValidExtension(Path.GetExtension(fileName)))
                {
                    fileName = GetDescriptiveFileName(localDirectory);
                }
            }

            // The directory is null when called from the parameterless overload; the chosen name
            // always goes through this final valid-name check.
            return ContentManager.Util.IO.DetermineValidFileName(localDirectory, fileName);
        }

        public string GetDescriptiveFileName(string localDirectory)
        {
            return DynamicUrlUtil.GetDescriptiveFileName(_downloader.DynamicUrl, _downloader.Context, GetMimeType(), localDirectory);
        }

        /// <returns>
        /// The mime type, as determined from the <see cref="ZalvaTro.Download.DynamicUrlDownloadResult.MimeType"/> property
        /// or (if that value is null) by determining the file extension for the DynamicUrl, including that obtained
        /// from the content disposition rather than the path of the <see cref="ZalvaTro.Download.DynamicUrlDownloadResult.DynamicUrl"/> property (which may not reflect
        /// the true file extension).
        /// </returns>
        public string GetMimeType()
        {
            var mimeType = MimeType;
            // The fallback runs only when MimeType is missing. The URL is resolved against
            // Context, and the content-disposition name takes precedence over the resolved path,
            // so the extension reflects the server-supplied name.
            if (mimeType == null && !DynamicUrl.IsNullOrEmpty(DynamicUrl))
            {
                var resolved = DynamicUrlUtil.GetResolved(DynamicUrl, Context);
                string fileName = FileNameFromContentDisposition() ?? resolved.Path;
                if (fileName != null)
                {
                    mimeType = ContentManager.Util.MimeType.GetMimeType(Path.GetExtension(fileName));
                }
            }

            // If there is a semi-colon-delimited character set appended to the end, remove that
            int semi = mimeType?.IndexOf(';') ?? -1;
            // Stripping applies to both the header value and the derived one, so "text/html;
            // charset=utf-8" becomes "text/html"; a null mimeType gives -1 and is returned
            // unchanged.
            if (semi >= 0)
            {
                mimeType = mimeType?.Substring(0, semi);
            }
            

            return mimeType;
        }

        /// <summary>
        /// Prefers the length of a seekable Stream, then the Content-Length header value, and
        /// returns -1 when neither is known, for example a non-seekable stream with no header.
        /// </summary>
        public long ContentLength()
        {
            var contentLength = DynamicUrlDownloaderUtil.ContentLengthFromStream(Stream);
            if (contentLength == -1 && _contentLength.HasValue)
            {
                contentLength = _contentLength.Value;
            }
            return contentLength;
        }
    }
}
