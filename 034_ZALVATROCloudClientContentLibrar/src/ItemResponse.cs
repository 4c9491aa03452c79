/*
 * One entry of an item listing, mapped from snake_case JSON. The type and sub type are typed as
 * ItemType and ItemSubType, and Links holds the download and format links.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ItemResponse
    {
        /// <summary>
        /// Same string as the JSON name of Name.
        /// </summary>
        public const string FieldName = "name";

        [JsonPropertyName("id")]
        public string ItemId { get; set; }

        [JsonPropertyName("type")]
        public ItemType ItemType { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("content_type")]
        public string? ContentType { get; set; }

        [JsonPropertyName("parent_folder_id")]
        public string ParentFolderId { get; set; }

        [JsonPropertyName("has_children")]
        public bool HasChildren { get; set; } = true; // default to true since it may not be reliable

        [JsonPropertyName("sub_type")]
        public ItemSubType ItemSubType { get; set; }

        [JsonPropertyName("_links")]
        public ItemResponseLinks Links { get; set; }

        /// <summary>
        /// Renders as 'Name (ItemId)'.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({ItemId})";
        }
    }
}
