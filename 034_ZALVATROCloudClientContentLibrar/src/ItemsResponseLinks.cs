/*
 * Holds the single library link returned with an item listing.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ItemsResponseLinks
    {
        [JsonPropertyName("library")]
        public Link Library { get; set; }
    }
}
