using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// One link of a response's "_links". Path is relative to the service's base URL, starts with
    /// "/" and may hold {drive_id} or {object_id} tokens.
    /// </summary>
    public class Link
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }
    }
}
