/*
 * Deserialization target for a quota report; JSON names differ from property names, e.g.
 * "totalBytes" fills BytesUsed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZalvaTro.DriveClient
{
    public class QuotaReport
    {
        [JsonProperty("totalBytes")]
        public long BytesUsed { get; set; }

        [JsonProperty("maxBytes")]
        public long MaxBytes { get; set; }

        [JsonProperty("numItems")]
        public long ItemsCount { get; set; }

        [JsonProperty("items")]
        public List<QuotaReportItem> Items { get; set; }
    }
}
