using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// Body for creating (POST) or updating (PUT) a group; Users holds the ids of its members.
    /// </summary>
    public class AdminCenterEditGroup
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("users")]
        public string[]? Users { get; set; }
    }
}
