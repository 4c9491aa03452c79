/*
 * Per-item link paths: a download link and one link each for the csv, json and rss formats.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ItemResponseLinks
    {
        [JsonPropertyName("download")]
        public Link Download { get; set; }

        [JsonPropertyName("csv")]
        public Link Csv { get; set; }

        [JsonPropertyName("json")]
        public Link Json { get; set; }

        [JsonPropertyName("rss")]
        public Link Rss { get; set; }
    }
}
