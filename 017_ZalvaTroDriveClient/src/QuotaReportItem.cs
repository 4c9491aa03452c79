/*
 * One stored object in a quota report: its key and its size in bytes.
 */
using Newtonsoft.Json;

namespace ZalvaTro.DriveClient
{
    public class QuotaReportItem
    {
        [JsonProperty("key")]
        public string ItemKey { get; set; }

        [JsonProperty("objectSize")]
        public long ItemSize { get; set; }
    }
}
