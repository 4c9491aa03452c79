using System.Net;
using System.ServiceModel;

namespace ContentPlayerService
{
    /// <summary>
    /// Server's response to file upload request
    /// </summary>
    [MessageContract]
    public class FileUploadResponse
    {
        /// <summary>
        /// Serialized in the body in the order given, status first.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public HttpStatusCode StatusCode { get; set; }

        [MessageBodyMember(Order = 2)]
        public string StatusDescription { get; set; }
    }
}
