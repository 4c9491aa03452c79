/*
 * JSON bodies for a channel deployment: the request always writes channelName and deploymentUrl,
 * null or not, but omits parentFolderId when null; the response carries only a url.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Deployment
{
    public class DeploymentRequest
    {
        public DeploymentRequest()
        {
        }

        [JsonPropertyName("channelName")]
        public string? Name { get; set; }

        [JsonPropertyName("deploymentUrl")]
        public string? DeploymentUrl { get; set; }

        [JsonPropertyName("parentFolderId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ParentFolderId { get; set; }
    }

    public class DeploymentResponse
    {
        public DeploymentResponse()
        {
        }

        [JsonPropertyName("url")]
        public string? Url { get; set; }
    }
}
