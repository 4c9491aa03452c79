/*
 * Body for registering upload objects; the client sends a single entry.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ObjectsRequest
    {
        [JsonPropertyName("objects")]
        public List<ObjectRequest> Objects { get; set; }
    }
}
