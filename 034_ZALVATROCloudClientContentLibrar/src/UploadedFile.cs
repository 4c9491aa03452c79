/*
 * Result of an upload: the absolute download URL and the object id it points at.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class UploadedFile
    {
        public string? Url { get; set; }

        public string ObjectId { get; set; }
    }
}
