using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// Body for exchanging an authorisation code (with its PKCE verifier) for tokens.
    /// </summary>
    public class AuthTokensExchangeRequest
    {
        [JsonPropertyName("code")]
        public string? Code { get; set; }

        [JsonPropertyName("redirectUri")]
        public string? RedirectUri { get; set; }

        [JsonPropertyName("clientId")]
        public string? ClientId { get; set; }

        [JsonPropertyName("codeVerifier")]
        public string? CodeVerifier { get; set; }

        [JsonPropertyName("scope")]
        public string? Scope { get; set; }
    }
}
