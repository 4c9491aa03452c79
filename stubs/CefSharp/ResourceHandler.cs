// Stand-in for CefSharp's ResourceHandler (not served by any registry): answers one request with a stream, status
// code and MIME type that a subclass may fill in later before calling the callback.
using System.IO;

namespace CefSharp
{
    public class ResourceHandler
    {
        public ResourceHandler(string mimeType, Stream stream, bool autoDisposeStream, string charset)
        {
            MimeType = mimeType;
            Stream = stream;
            StatusCode = 200;
        }

        public string MimeType { get; set; }

        public Stream Stream { get; set; }

        public int StatusCode { get; set; }

        /// <summary>Length of the response in bytes; null when unknown.</summary>
        public long? ResponseLength { get; set; }

        /// <summary>Prepares the response; by default the stream given is served as it is.</summary>
        public virtual CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            return CefReturnValue.Continue;
        }
    }
}
