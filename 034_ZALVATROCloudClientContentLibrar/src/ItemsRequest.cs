/*
 * Item listing request split two ways: ToQueryString puts paging and sort into the URL query,
 * while the folder, type and sub type filters go out as the JSON body.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ItemsRequest
    {
        /// <summary>
        /// Ignored by JSON; this and the next three properties reach the server only through
        /// ToQueryString.
        /// </summary>
        [JsonIgnore]
        public int? StartIndex { get; set; }

        [JsonIgnore]
        public int? PageSize { get; set; }

        [JsonIgnore]
        public string? SortFieldName { get; set; }

        [JsonIgnore]
        public bool? SortAscending { get; set; }

        [JsonPropertyName("parent_folder_id")]
        public string? ParentFolderId { get; set; }

        /// <summary>
        /// Left out of the body when null, so the 'type' key is absent.
        /// </summary>
        [JsonPropertyName("type")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<ItemType> ItemTypes { get; set; }

        [JsonPropertyName("sub_type")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<ItemSubType> ItemSubTypes { get; set; }

        /// <summary>
        /// StartIndex 20, PageSize 10, SortFieldName 'name' and SortAscending false give
        /// 'from=20&amp;size=10&amp;sort=name%20desc'. With nothing set it returns an empty string.
        /// </summary>
        public string ToQueryString()
        {
            var queryParams = new Dictionary<string, string>();

            if (StartIndex.HasValue)
            {
                queryParams.Add("from", StartIndex.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            if (PageSize.HasValue)
            {
                queryParams.Add("size", PageSize.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            if (!string.IsNullOrWhiteSpace(SortFieldName))
            {
                var sortValue = SortFieldName;

                // The direction is appended only when a field is named; SortAscending on its own
                // adds nothing.
                if (SortAscending.HasValue)
                {
                    sortValue += " " + (SortAscending.Value ? "asc" : "desc");
                }

                queryParams.Add("sort", sortValue);
            }

            var query = string.Join("&", queryParams.Select(kvp => kvp.Key + "=" + Uri.EscapeDataString(kvp.Value)));

            return query;
        }
    }
}
