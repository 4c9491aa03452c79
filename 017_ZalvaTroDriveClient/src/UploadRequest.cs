/*
 * Mutable set of inputs for an upload; the stub reads only DownloadUrl, returning it when it is
 * not blank.
 */
using System.IO;

namespace ZalvaTro.DriveClient
{
    public class UploadRequest
    {
        public string FileName { get; set; }

        public long ContentLength { get; set; }

        public Stream InputStream { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string InstanceType { get; set; }

        public string DownloadUrl { get; set; }
    }
}
