/*
 * Field names for content-feed events, plus helpers that read recurrences and conditions. Each
 * helper prefers values from the parsed item properties and otherwise falls back to the event's
 * own field.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Serialization;
using static Logging;
using ContentFeedJsonSerializer = ZalvaTro.Serialization.ContentFeedJsonSerializer;


namespace Signage.Contents;


internal static class ContentFeedUtil
{
    public const string CacheKey = "Cache";
    public const string ConditionKey = "Condition";
    public const string ConfigUpdateInterval = "ConfigUpdateInterval";
    public const string ConfigUrlKey = "ConfigURL";
    public const string DurationKey = "Duration";
    public const string MimeTypeKey = "MimeType";
    public const string PageDurationKey = "PageDuration";
    public const string PropertiesKey = "Properties";
    public const string RecurrencesKey = "Recurrences";
    public const string ScalingBehaviorKey = "ScalingBehavior";
    public const string UpdateIntervalKey = "UpdateInterval";
    public const string UrlKey = "URL";


    /// <summary>
    /// A missing or blank Recurrences field returns null with parsedSuccessfully true. It is false
    /// only when the field's JSON fails to parse.
    /// </summary>
    public static IEnumerable<Recurrence>? GetRecurrences(Event eventItem, ContentFeedItemProperties? properties, out bool parsedSuccessfully)
    {
        parsedSuccessfully = true;
        IEnumerable<Recurrence>? recurrences = null;
        if (properties?.Recurrences != null)
        {
            // The projection is lazy and runs when the caller enumerates it.
            recurrences = properties.Recurrences.Select(rec => rec.Recurrence);
        }
        else
        {
            var recurrencesJsonString = eventItem.Value(RecurrencesKey);
            if (!string.IsNullOrWhiteSpace(recurrencesJsonString))
            {
                parsedSuccessfully = ContentFeedJsonSerializer.TryParseJsonString(recurrencesJsonString, out recurrences);
            }
        }
        return recurrences;
    }
    public static BooleanValue? GetCondition(Event eventItem, string? propertiesValue)
    {
        // A non-blank properties string takes precedence over the event's Condition field.
        return !string.IsNullOrWhiteSpace(propertiesValue) ? LiveDataRetriever.GetCondition(propertiesValue) : LiveDataRetriever.GetCondition(eventItem, ConditionKey);
    }
}
