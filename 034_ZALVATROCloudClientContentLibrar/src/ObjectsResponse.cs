/*
 * Reply to object registration: the created objects, of which the client uses the first, plus
 * templated download and object links.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ObjectsResponse
    {
        [JsonPropertyName("objects")]
        public List<ObjectResponse> Objects { get; set; }

        [JsonPropertyName("_links")]
        public ObjectsResponseLinks Links { get; set; }
    }
}
