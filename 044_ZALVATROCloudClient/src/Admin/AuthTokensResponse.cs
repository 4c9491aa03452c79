using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// Tokens returned by the exchange and refresh calls; ExpiresIn is the access token's lifetime in
    /// seconds.
    /// </summary>
    public class AuthTokensResponse
    {
        [JsonPropertyName("idToken")]
        public string? IdToken { get; set; }

        [JsonPropertyName("accessToken")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("expiresIn")]
        public long ExpiresIn { get; set; }
    }
}
