/*
 * Paths carrying an {object_id} token: the download link builds the final URL, and the object link
 * deletes a failed upload.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ObjectsResponseLinks
    {
        [JsonPropertyName("download")]
        public Link Download { get; set; }

        [JsonPropertyName("object")]
        public Link Object { get; set; }
    }
}
