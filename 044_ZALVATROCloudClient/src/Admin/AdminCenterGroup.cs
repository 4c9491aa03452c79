using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// A group as returned by the admin center; UserIds are the ids of its members.
    /// </summary>
    public class AdminCenterGroup
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }

        [JsonPropertyName("userIds")]
        public List<string>? UserIds { get; set; }

        [JsonPropertyName("_links")]
        public AdminCenterGroupLinks? Links { get; set; }
    }
}
