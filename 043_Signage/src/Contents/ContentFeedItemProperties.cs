/*
 * Turns the JSON in a content feed row's Properties column into a set of optional per-item
 * settings. Recurrences are read through a custom converter, and everything else is bound using
 * the shared serializer options.
 */
using ZalvaTro.Serialization;
using ZalvaTro.Download;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using logging = Logging;
namespace Signage.Contents
{
    /// <summary>
    /// JSON payload in the "Properties" column of a Content Feed content.
    /// </summary>
    internal class ContentFeedItemProperties
    {
        public string Url { get; set; }
        public string ContentName { get; set; }

        // Used to identify the content being played when message using the ContentMessenger API is received.
        public string ContentId { get; set; }
        public TimeSpan? UpdateInterval { get; set; }
        public string Condition { get; set; }

        /// <summary>
        /// Recurrence equivalent of <see cref="Contracts.Condition.RecurrenceRules"/>.
        /// </summary>
        [JsonConverter(typeof(RecurrencesConverter))]
        public IEnumerable<RecurrenceModel> Recurrences { get; set; }
        public TimeSpan? Duration { get; set; }
        public TimeSpan? PageDuration { get; set; }
        public string ScalingBehavior { get; set; }
        public string MimeType { get; set; }
        public string Cache { get; set; }
        public bool? Mute { get; set; }
        public int? LoopCount { get; set; }
        /// <summary>
        /// Returns null both for null or whitespace input and for JSON that fails to deserialize,
        /// so callers must treat null as "no properties" rather than as an error.
        /// </summary>
        public static ContentFeedItemProperties FromJson(string propertiesJson)
        {
            ContentFeedItemProperties retval = null;
            if (!string.IsNullOrWhiteSpace(propertiesJson))
            {
                // Any exception from deserialization is caught and logged as a warning, so one
                // malformed row yields null instead of ending the read of the whole feed.
                try
                {
                    retval = System.Text.Json.JsonSerializer.Deserialize<ContentFeedItemProperties>(propertiesJson, ContentManager.Util.JsonUtil.SerializerOptions);
                }
                catch (Exception e)
                {
                    logging.Logger.Warn($"Invalid JSON data in \"Properties\" column for Content Feed item. Ignoring properties.", e);
                }
            }
            return retval;
        }
    }
}
