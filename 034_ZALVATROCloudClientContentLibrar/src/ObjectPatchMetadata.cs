using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// The new metadata sent with an object's replacement data.
    /// </summary>
    public class ObjectPatchMetadata
    {
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("fileSize")]
        public long FileSize { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }
    }
}
