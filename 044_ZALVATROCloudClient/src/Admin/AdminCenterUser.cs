using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// A user as returned by the admin center.
    /// </summary>
    public class AdminCenterUser
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("firstName")]
        public string? FirstName { get; set; }

        [JsonPropertyName("lastName")]
        public string? LastName { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("provider")]
        public string? Provider { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        /// <summary>
        /// One of the licence type constants in ZalvatroCloudConstants.
        /// </summary>
        [JsonPropertyName("licenseType")]
        public string? LicenseType { get; set; }

        [JsonPropertyName("isAdministrator")]
        public bool IsAdministrator { get; set; }

        [JsonPropertyName("isTermsAndConditionsApprover")]
        public bool IsTermsAndConditionsApprover { get; set; }

        [JsonPropertyName("lastAccess")]
        public DateTime? LastAccess { get; set; }

        [JsonPropertyName("groupIds")]
        public List<string>? GroupIds { get; set; }

        [JsonPropertyName("_links")]
        public AdminCenterUserLinks? Links { get; set; }

        [JsonIgnore]
        public bool IsContentAuthor => ZalvatroCloudUtils.IsAuthor(LicenseType!);

        [JsonIgnore]
        public bool IsContentContributor => ZalvatroCloudUtils.IsContributor(LicenseType!);

        [JsonIgnore]
        public bool IsViewer => ZalvatroCloudUtils.IsViewer(LicenseType!);
    }
}
