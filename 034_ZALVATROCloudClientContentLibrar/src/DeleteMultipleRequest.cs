/*
 * JSON body for the bulk delete call: a drive id plus lists of folder, table and object ids, each
 * serialized under a camelCase name.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class DeleteMultipleRequest
    {
        [JsonPropertyName("driveId")]
        public string? DriveId { get; set; }

        [JsonPropertyName("folderIds")]
        public List<string>? FolderIds { get; set; }

        [JsonPropertyName("tableIds")]
        public List<string>? TableIds { get; set; }

        [JsonPropertyName("objectIds")]
        public List<string>? ObjectIds { get; set; }
    }
}
