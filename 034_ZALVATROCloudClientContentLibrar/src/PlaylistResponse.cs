using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// A library playlist, without its items.
    /// </summary>
    public class PlaylistResponse
    {
        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }
    }
}
