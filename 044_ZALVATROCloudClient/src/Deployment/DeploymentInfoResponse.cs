using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Deployment
{
    /// <summary>
    /// The cloud's current version, name and signed download URL of a channel.
    /// </summary>
    public class DeploymentInfoResponse
    {
        [JsonPropertyName("version")]
        public string? Version { get; set; }

        [JsonPropertyName("channelName")]
        public string? ChannelName { get; set; }

        [JsonPropertyName("channelUrl")]
        public string? ChannelUrl { get; set; }
    }
}
