using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// A library table in its minimal form.
    /// </summary>
    public class TableResponse
    {
        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }
    }
}
