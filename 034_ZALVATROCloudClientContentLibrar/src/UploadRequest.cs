/*
 * Describes a local file to upload or replace: its path, optional name, extension, description and
 * folder, a preset drive, and the object id to overwrite when replacing.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class UploadRequest
    {
        public UploadRequest(string filePath, string description, string parentFolderId)
        {
            FilePath = filePath;
            Description = description;
            ParentFolderId = parentFolderId;
        }

        /// <summary>
        /// Name and FileExtension are set only through this overload. With the other one, the
        /// upload name falls back to the file name in FilePath.
        /// </summary>
        public UploadRequest(string name, string fileExtension, string filePath, string? description, string? parentFolderId)
            : this(filePath, description, parentFolderId)
        {
            Name = name;
            FileExtension = fileExtension;
        }

        // required
        public string FilePath { get; }

        // optional
        public string? Description { get; }

        public string? ParentFolderId { get; }

        public string? Name { get; }

        public string? FileExtension { get; }

        /// <summary>
        /// Read from disk on every access. It throws if the file is missing, which the client's
        /// GetFileSize turns into -1.
        /// </summary>
        public long FileSize => new FileInfo(FilePath).Length;

        /// <summary>
        /// When set, the client skips fetching the drive.
        /// </summary>
        public DriveResponse Drive { get; set; }

        /// <summary>
        /// ReplaceFileAsync requires this; UploadFileAsync does not read it.
        /// </summary>
        public string OriginalObjectId { get; set; }
    }
}
