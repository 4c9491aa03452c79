using System.IO;
using System.ServiceModel;

namespace ContentPlayerService
{
    /// <summary>
    /// Client sends a file upload message.
    /// </summary>
    /// <remarks>
    /// Members here are annotated as being part of the SOAP message header or body.  The rationale is that most values in the header can (and should!) wrap the body, so that other MIME
    /// objects can be attached to them.  The file stream itself should be last, as the last value in the body, since it can end without closing a declared boundary - it just ends.
    /// If it's followed by other MIME stuff, the server will try to read that stuff as part of the file stream, and we'll get a failure.
    /// </remarks>
    [MessageContract]
    public class FileUploadMessage
    {
        /// <summary>
        /// Absolute path to write the file to.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string DestinationPath;

        /// <summary>
        /// Player's channel ID (global ID).
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string DestinationChannelId;

        /// <summary>
        /// HTTP Basic authorization header in the form "Authorization: Basic [Base64-encoded "ZalvatroDomain\User:Password"]".
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string AuthorizationHeader;

        /// <summary>
        /// Stream object containing the file to upload.  This must be placed at the end of the body, because it's a Stream - may not get closed.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream SourceStream;
    }
}
