using System;
using System.Net.Http;

namespace ZalvaTro.Download
{
    /// <summary>
    /// The response headers a download result keeps: last-modified time, entity tag, MIME type,
    /// length and the file name of a Content-Disposition header. A header the response lacks stays
    /// null.
    /// </summary>
    public class HttpResponseHeadersData
    {
        public DateTime? LastModifiedDate { get; private set; }
        public string ETag { get; private set; }
        public string MimeType { get; private set; }
        public long? ContentLength { get; private set; }
        public string FileNameFromContentDisposition { get; private set; }

        /// <summary>
        /// A null response gives an object whose values are all null.
        /// </summary>
        public static HttpResponseHeadersData Create(HttpResponseMessage response)
        {
            var data = new HttpResponseHeadersData();
            if (response == null)
            {
                return data;
            }

            data.ETag = response.Headers.ETag?.ToString();

            var content = response.Content;
            if (content != null)
            {
                var headers = content.Headers;
                data.LastModifiedDate = headers.LastModified?.UtcDateTime;
                data.MimeType = headers.ContentType?.MediaType;
                data.ContentLength = headers.ContentLength;

                var disposition = headers.ContentDisposition;
                if (disposition != null)
                {
                    // The RFC 5987 form (filename*=) wins over the plain one; quotes are dropped.
                    string fileName = disposition.FileNameStar;
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        fileName = disposition.FileName;
                    }
                    data.FileNameFromContentDisposition = fileName?.Trim('"');
                }
            }

            return data;
        }
    }
}
