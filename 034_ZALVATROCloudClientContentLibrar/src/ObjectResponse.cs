using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// One drive object. FileName is the name the data is stored under, and UploadId names the
    /// multipart upload that carries its data.
    /// </summary>
    public class ObjectResponse
    {
        [JsonPropertyName("objectId")]
        public string ObjectId { get; set; }

        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }

        [JsonPropertyName("uploadId")]
        public string UploadId { get; set; }
    }
}
