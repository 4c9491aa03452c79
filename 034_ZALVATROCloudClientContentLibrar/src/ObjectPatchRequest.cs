/*
 * PATCH body for replacing an object's content. Replace defaults to true, and Metadata carries the
 * new name, size, description and folder.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ObjectPatchRequest
    {
        [JsonPropertyName("replace")]
        public bool Replace { get; set; } = true;

        [JsonPropertyName("metadata")]
        public ObjectPatchMetadata Metadata { get; set; }
    }
}
