/*
 * A folder listing: folders come from itemListElement and TotalCount from numberOfItems, as the
 * server reports it.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class FoldersResponse
    {
        [JsonPropertyName("itemListElement")]
        public List<FolderResponse> Folders { get; set; } 

        [JsonPropertyName("numberOfItems")]
        public int TotalCount { get; set; }
    }
}
