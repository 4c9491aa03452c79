using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// One link of an admin center item. Href is the server's relative path (starting with a slash)
    /// that the client appends to the v1 base for updates and deletes.
    /// </summary>
    public class AdminCenterLink
    {
        [JsonPropertyName("href")]
        public string? Href { get; set; }
    }
}
