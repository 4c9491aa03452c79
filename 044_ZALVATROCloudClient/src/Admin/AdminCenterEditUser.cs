using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// Body for creating (POST) or updating (PUT) a user; Groups holds the ids of the groups the user
    /// belongs to.
    /// </summary>
    public class AdminCenterEditUser
    {
        [JsonPropertyName("firstName")]
        public string? FirstName { get; set; }

        [JsonPropertyName("lastName")]
        public string? LastName { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("isAdministrator")]
        public bool IsAdministrator { get; set; }

        [JsonPropertyName("isTermsAndConditionsApprover")]
        public bool IsTermsAndConditionsApprover { get; set; }

        [JsonPropertyName("licenseType")]
        public string? LicenseType { get; set; }

        [JsonPropertyName("groups")]
        public string[]? Groups { get; set; }
    }
}
