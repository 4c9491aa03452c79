/*
 * The keys endpoint's reply, implementing IKeysResponse. The credential fields use PascalCase JSON
 * names, while the bucket and region come from uppercase keys.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class KeysResponse : IKeysResponse
    {
        [JsonPropertyName("AccessKeyId")]
        public string AccessKeyId { get; set; }

        [JsonPropertyName("SecretAccessKey")]
        public string SecretAccessKey { get; set; }

        [JsonPropertyName("SessionToken")]
        public string SessionToken { get; set; }

        [JsonPropertyName("Expiration")]
        public DateTime Expiration { get; set; }

        [JsonPropertyName("DRIVE_BUCKET")]
        public string Bucket { get; set; }

        [JsonPropertyName("REGION")]
        public string Region { get; set; }

        /// <summary>
        /// Has no JSON mapping and returns null.
        /// </summary>
        public string S3Key => null;
    }
}
