/*
 * Describes one file to upload and where it goes in the S3 bucket.
 */
using System.IO;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class AwsS3UploadRequest
    {
        public IKeysResponse Keys { get; set; }
        public string FilePath { get; set; }
        public string UploadId { get; set; }
        public string KeyPath { get; set; }
        public string ObjectFileName { get; set; }

        public long FileSize
        {
            // Reads the file length from disk on every access, so it throws if the file is
            // missing.
            get { return new FileInfo(FilePath).Length; }
        }
    }
}
