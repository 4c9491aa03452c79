/*
 * One page of an item listing: items from itemListElement, TotalCount from numberOfItems, and a
 * library link.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ItemsResponse
    {
        [JsonPropertyName("itemListElement")]
        public List<ItemResponse> Items { get; set; }

        [JsonPropertyName("numberOfItems")]
        public int TotalCount { get; set; }

        [JsonPropertyName("_links")]
        public ItemsResponseLinks Links { get; set; }
    }
}
