/*
 * Drive of the company. DriveId fills the {drive_id} token in the Links paths during uploads.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class DriveResponse
    {
        [JsonPropertyName("driveId")]
        public string DriveId { get; set; }

        [JsonPropertyName("_links")]
        public DriveResponseLinks Links { get; set; }
    }
}
