using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// One object to register in a drive before its data is uploaded. FileExtension has no
    /// leading dot; FileSize is -1 when unknown.
    /// </summary>
    public class ObjectRequest
    {
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("fileExtension")]
        public string? FileExtension { get; set; }

        [JsonPropertyName("fileSize")]
        public long FileSize { get; set; }

        [JsonPropertyName("isPublic")]
        public bool IsPublic { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }
    }
}
