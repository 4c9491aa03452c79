using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// Answer to a replace: the stored file name and a new upload id for the replacement data.
    /// Links holds templated paths with an {object_id} token.
    /// </summary>
    public class ObjectPatchResponse
    {
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("uploadId")]
        public string UploadId { get; set; }

        [JsonPropertyName("_links")]
        public ObjectsResponseLinks Links { get; set; }
    }
}
