/*
 * Response of the identity provider lookup; AuthenticationClient reads only IdpId, and any missing
 * field stays null.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    public class IdpResponse
    {
        [JsonPropertyName("idpId")]
        public string? IdpId { get; set; }

        [JsonPropertyName("idpType")]
        public string? IdpType { get; set; }

        [JsonPropertyName("emailDomain")]
        public string? EmailDomain { get; set; }
    }
}
