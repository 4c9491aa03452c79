/*
 * Body for the token refresh call; cookies always serializes as false and assignments are
 * discarded.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    public class AuthTokensRefreshRequest
    {
        [JsonPropertyName("cookies")]
        public bool Cookies
        {
            get => false;
            set { }
        }
    }
}
