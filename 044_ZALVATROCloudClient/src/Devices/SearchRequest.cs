/*
 * The request body for a device search. The constructor sets fixed defaults: sort by name
 * ascending, up to 10000 results from offset 0, only activated devices, and four returned fields.
 * It then adds optional search text, folder and label filters. The folder and label filters are
 * omitted from the JSON when they are not given.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Devices
{
    public class SearchRequest
    {
        public SearchRequest() : this(null, null, null) { }
        public SearchRequest(string? searchString, string? parentFolderId, Dictionary<string, List<string>>? labels)
        {
            Sort = "name";
            SortOrder = "asc";
            // One page of up to 10000 devices; Offset is never set here, so it stays 0.
            Size = 10000;
            Status = new string[] { "activated" };
            // Null search text becomes "", so the "search" key is always sent.
            Search = searchString ?? string.Empty;
            FieldsOptions = new string[] { "id", "deviceId", "name", "labels" };

            // An empty string counts as no folder: ParentFolderId stays null and WhenWritingNull
            // drops the key.
            if (!string.IsNullOrEmpty(parentFolderId))
            {
                ParentFolderId = parentFolderId;
            }

            // A null or empty dictionary leaves Labels null and omitted. For example, {"Region":
            // ["North", "South"]} sends that filter unchanged.
            if (labels?.Count > 0)
            {
                Labels = labels;
            }
        }

        [JsonPropertyName("offset")]
        public int Offset { get; set; }

        [JsonPropertyName("sort")]
        public string? Sort { get; set; }

        [JsonPropertyName("sortOrder")]
        public string? SortOrder { get; set; }

        [JsonPropertyName("size")]
        public int Size { get; set; }

        [JsonPropertyName("status")]
        public string[]? Status { get; set; }

        [JsonPropertyName("search")]
        public string? Search { get; set; }

        /// <summary>
        /// The property name differs from its JSON key, "fields". The four names set in the
        /// constructor match the keys CloudDevice reads.
        /// </summary>
        [JsonPropertyName("fields")]
        public string[] FieldsOptions { get; set; }

        [JsonPropertyName("parentFolderId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ParentFolderId { get; set; }

        [JsonPropertyName("labels")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Dictionary<string, List<string>>? Labels { get; set; }
    }
}
