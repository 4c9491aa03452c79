/*
 * Server-supplied templated paths for registering upload objects and for requesting the drive's
 * storage keys.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class DriveResponseLinks
    {
        [JsonPropertyName("objects")]
        public Link Objects { get; set; }

        [JsonPropertyName("keys")]
        public Link Keys { get; set; }
    }
}
