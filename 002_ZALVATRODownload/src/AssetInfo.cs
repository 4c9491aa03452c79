/*
 * Plain data holder for one downloadable asset: its source address, a resolved location, cache
 * details such as ETag, modification time, MIME type, staleness and age, and the outcome of the
 * last request.
 */
using System;
using System.Text.Json.Serialization;

namespace ZalvaTro.Download
{
    public class AssetInfo
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public bool RequiresAccessToken { get; set; }

        /// <summary>
        /// Typed as object, so System.Text.Json reads the "resolvedUrl" value as a JsonElement of
        /// whatever shape it has, not as a string.
        /// </summary>
        [JsonPropertyName("resolvedUrl")]
        public object ResolvedLocation { get; set; }

        /// <summary>
        /// System.Text.Json neither writes nor reads this property, so the local path exists only
        /// in memory.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }
        public string ETag { get; set; }
        public DateTime ModificationTimeUtc { get; set; }
        public string MimeType { get; set; }
        public bool Stale { get; set; }
        public double Age { get; set; }

        [JsonPropertyName("status")]
        public int? StatusCode { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
