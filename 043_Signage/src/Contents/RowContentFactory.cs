/*
 * Turns one content-feed data row (an Event) into a playable item. CreateContent looks up the
 * row's content in this order: by ID through the ContentNeeded event, then by name through
 * ScheduledContentNeeded, then by building it from a URL whose type comes from a MIME type or file
 * extension. It then layers the row's timing, scaling, caching, recurrence and condition fields on
 * top, and falls back to the source scheduled item's settings where the row gives none. When the
 * source feed enables content conditions, results of the lookup events are filtered by the
 * sequencer's condition check. The result is a ScheduledContent (or ScheduledSignApp), a
 * ContentFeedUnknownContent when no type can be inferred, or null when the row is skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ContentManager.DataModel;
using Signage.Playlists;
using Signage.ContentSets;
using ContentManager.DataModel.Apps;

namespace Signage.Contents;

using static Logging;

internal class RowContentFactory
{
    /// <summary>
    /// Raised to find scheduled content by name. A handler must set Result; with no handler, every
    /// name lookup fails and the row is skipped.
    /// </summary>
    public event EventHandler<ScheduledContentNeededEventArgs>? ScheduledContentNeeded;

    /// <summary>
    /// Raised to find content by ID, in the same way: the row is skipped unless a handler sets
    /// Result.
    /// </summary>
    public event EventHandler<ContentNeededEventArgs>? ContentNeeded;

    public RowContentFactory(ScheduledContent sourceContent, ContentSequencer<ScheduledContent> sequencer, ZalvaTro.Download.Context.IPlayerContext context)
    {
        SourceContent = sourceContent ?? throw new ArgumentNullException(nameof(sourceContent));
        Sequencer = sequencer ?? throw new ArgumentNullException(nameof(sequencer));
        Context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// The feed item that owns the rows. Its transitions, recurrences, update interval, logging
    /// flag and scale mode are the defaults applied when a row gives none.
    /// </summary>
    private ScheduledContent SourceContent { get; }

    /// <summary>
    /// Used only to evaluate the conditions of looked-up content in CheckConditionValid.
    /// </summary>
    private ContentSequencer<ScheduledContent> Sequencer { get; }

    private ZalvaTro.Download.Context.IPlayerContext Context { get; }

    protected virtual void OnScheduledContentNeeded(ScheduledContentNeededEventArgs e)
    {
        ScheduledContentNeeded?.Invoke(this, e);
    }

    protected virtual void OnContentNeeded(ContentNeededEventArgs e)
    {
        ContentNeeded?.Invoke(this, e);
    }

    /// <summary>
    /// Returns object rather than ScheduledContent because a URL row whose type can't be inferred
    /// yields ContentFeedUnknownContent. scheduledContentId becomes the UniqueId of the result. A
    /// null return means the row is ignored, and the reason is logged.
    /// </summary>
    public object? CreateContent(Event eventItem, Guid scheduledContentId)
    {
        if (eventItem is null)
        {
            throw new ArgumentNullException(nameof(eventItem));
        }

        Content? content = null;
        // Transitions start from the source item and are replaced only by a name-resolved item's
        // own non-null transitions.
        TransitionData? inTransition = SourceContent.InTransition;
        TransitionData? outTransition = SourceContent.OutTransition;
        BooleanValue? condition = null;
        ScheduledContent? sc = null;

        // Values from the JSON Properties column take precedence over the individual columns in
        // the lookups below.
        var properties = ContentFeedItemProperties.FromJson(eventItem.Value("Properties"));

        var contentIdString = properties?.ContentId ?? eventItem.Value("ContentId");
        var contentName = properties?.ContentName ?? ZalvaTro.Download.LiveData.EventUtil.ValueI18n(eventItem, WellKnownColumnNames.ContentName, Context);
        // A parsable ContentId takes priority over ContentName. If that ID is not found, the row
        // is dropped without trying the name.
        if (Guid.TryParse(contentIdString, out Guid contentId))
        {
            content = RequestContent(contentId);
            if (content is not null)
            {
                // Row settings below are written to the Clone result, not to the object the lookup
                // handler returned.
                content = (Content)content.Clone();
            }
            else
            {
                Logger.WarnFormat("Content Feed: Could not find content with id \"{0}\". Ignoring row.", contentId);
                return null;
            }
        }
        else if (!string.IsNullOrWhiteSpace(contentName))
        {
            sc = RequestScheduledContent(contentName);

            if (sc is null)
            {
                Logger.Warn("Content Feed: Could not find content named \"" + contentName + "\". Ignoring row.");
                return null;
            }
            else if (sc.Content is null)
            {
                Logger.ErrorFormat("Content Feed: Found scheduled content named \"{0}\" but it had no source content. Ignoring row.", contentName);
                return null;
            }

            inTransition = sc.InTransition ?? inTransition;
            outTransition = sc.OutTransition ?? outTransition;
            // Kept only as a fallback; a condition given in the row itself takes precedence when
            // info.Condition is built.
            condition = sc.Condition;

            content = (Content)sc.Content.Clone();
        }

        // LoopCount defaults to 1 when the properties give none, so it is non-null for every row.
        var info = new ContentFeedContentInfo
        {
            ScheduledContentId = scheduledContentId,
            Duration = GetTimeSpan(eventItem, WellKnownColumnNames.Duration, properties?.Duration),
            PageDuration = GetTimeSpan(eventItem, WellKnownColumnNames.PageDuration, properties?.PageDuration),
            ImageScaleMode = GetScaling(eventItem, properties?.ScalingBehavior),
            UpdateInterval = GetTimeSpan(eventItem, WellKnownColumnNames.UpdateInterval, properties?.UpdateInterval),
            Mute = properties?.Mute,
            LoopCount = properties?.LoopCount ?? 1
        };

        var deploymentBehavior = GetDeploymentBehavior(eventItem, properties);

        // Only when GetRecurrences reports hasRecurrences does an empty result fall back, first to
        // the source item's recurrences and then to a single default Recurrence.
        info.Recurrences = ContentFeedUtil.GetRecurrences(
            eventItem,
            properties,
            out var hasRecurrences);

        if (hasRecurrences)
        {
            // if no recurrences are defined in the event, default to the source content recurrences
            if (info.Recurrences is null || !info.Recurrences.Any())
            {
                info.Recurrences = SourceContent.Recurrences;

                if (!info.Recurrences.Any())
                {
                    info.Recurrences = new SingleEnumerable<Recurrence>(new Recurrence());
                }
            }
        }

        info.Condition = ContentFeedUtil.GetCondition(
            eventItem,
            properties?.Condition)
            ?? condition;

        // A URL makes the row dynamic. If content was already resolved, the URL only replaces that
        // content's DynamicUrl; otherwise it must also decide the content type. Without a cache
        // field the URL uses AfterEventChange.
        var dynamicUrlString = properties?.Url;
        if (string.IsNullOrWhiteSpace(dynamicUrlString))
        {
            dynamicUrlString = ZalvaTro.Download.LiveData.EventUtil.ValueI18n(eventItem, WellKnownColumnNames.URL, Context);
        }
        if (!string.IsNullOrWhiteSpace(dynamicUrlString))
        {
            info.DynamicUrl = new DynamicUrl(dynamicUrlString)
            {
                DeploymentBehavior = deploymentBehavior ?? DeploymentBehavior.AfterEventChange
            };

            if (content is null)
            {
                // try to determine content type from MIME type.
                Type? maybeContentType = null;
                string? maybeMimeType = properties?.MimeType;
                if (!string.IsNullOrWhiteSpace(maybeMimeType))
                {
                    maybeContentType = ContentDescriptor.TypeFromMimeType(maybeMimeType);
                    if (maybeContentType is null)
                    {
                        Logger.Warn("Content Feed: Cannot determine type from MIME type \"" + maybeMimeType + "\".");
                    }
                }
                if (maybeContentType is null
                    && eventItem.TryGetValue(WellKnownColumnNames.MimeType, out maybeMimeType)
                    && !string.IsNullOrWhiteSpace(maybeMimeType))
                {
                    maybeContentType = ContentDescriptor.TypeFromMimeType(maybeMimeType);
                    if (maybeContentType is null)
                    {
                        Logger.Warn("Content Feed: Cannot determine type from MIME type \"" + maybeMimeType + "\".");
                    }
                }
                if (maybeContentType is null)
                {
                    try
                    {
                        // An ArgumentException here is logged and leaves the type unknown.
                        maybeContentType = ContentDescriptor.TypeFromFileExtension(System.IO.Path.GetExtension(info.DynamicUrl.Path));
                    }
                    catch (ArgumentException e)
                    {
                        Logger.Warn("Content Feed: Error while attempting to determine file extension from path \"" + info.DynamicUrl.Path + "\".", e);
                    }
                }

                if (maybeContentType is null)
                {
                    // The unknown-type item still gets a scale mode, inherited from a
                    // ContentFeedContent source when the row set none.
                    if (!info.ImageScaleMode.HasValue)
                    {
                        if (SourceContent.Content is ContentFeedContent cf)
                        {
                            info.ImageScaleMode = cf.ScaleMode;
                        }
                    }
                    // don't know what content type it is. webpage, image? video?
                    return new ContentFeedUnknownContent(info);
                }

                // The inferred type is instantiated with its parameterless constructor, and the
                // URL text then serves as the content name.
                content = (Content)Activator.CreateInstance(maybeContentType)!;
                contentName = info.DynamicUrl.ToString();
            }
            content.DynamicUrl = info.DynamicUrl;
        }

        // Content is null here only when the row had no parsable ID, a blank name and a blank URL.
        if (content is null)
        {
            Logger.Warn("Content Feed: Data row did not have a URL or ContentName value. Ignoring row.");
            return null;
        }

        bool contentIsSignApp = content is SignApp;

        // The stored name is capped at 128 characters including the 14-character prefix, so a
        // 200-character name keeps its first 114 characters.
        string newName = "Content Feed: " + contentName;
        if (newName.Length > 128)
        {
            newName = newName.Substring(0, 128);
        }
        content.Name = newName;
        if (SourceContent.Content is not null)
        {
            // Logging is on if either the resolved content or the source item has it on.
            content.IsLogged = content.IsLogged || SourceContent.Content.IsLogged;
        }

        if (info.Duration.HasValue)
        {
            content.Duration = info.Duration.Value;
            // Sign apps are told to run for exactly the row's duration.
            if (contentIsSignApp)
            {
                content.UseExactDuration = true;
            }
        }

        // For PowerPoint, PageDuration is written to Duration after the row duration, so it
        // replaces it, and slide timings are overridden.
        if (info.PageDuration.HasValue
            && content is PowerPointContent ppc)
        {
            ppc.Duration = info.PageDuration.Value;
            ppc.OverrideSlideDurations = true;
        }

        if (info.UpdateInterval.HasValue)
        {
            content.UpdateInterval = info.UpdateInterval.Value;
        }
        else if (sc is null)
        {
            content.UpdateInterval = SourceContent.Content.UpdateInterval;
        }

        // An explicit cache setting overrides the deployment behavior, even on a DynamicUrl that
        // came with the resolved content.
        if (deploymentBehavior.HasValue
            && content.DynamicUrl is not null)
        {
            content.DynamicUrl.DeploymentBehavior = deploymentBehavior.Value;
        }

        PopulateScaleMode(content, sc, info.ImageScaleMode);

        // Categories are rejected only after the property updates above; those updates were made
        // on the clone result, not the looked-up item.
        if (content is ContentCategory)
        {
            Logger.Warn("Content Feed: Data row is category. Not supported. Ignoring row.");
            return null;
        }

        if (content is VideoContent videoContent)
        {
            if (info.Mute.HasValue)
            {
                videoContent.AudioMuted = info.Mute.Value;
            }
            if (info.LoopCount.HasValue)
            {
                // If assigning LoopTimes throws, the failure is logged and the row is still used.
                try
                {
                    videoContent.LoopTimes = info.LoopCount.Value;
                }
                catch (Exception e)
                {
                    Logger.Warn($"Content Feed: Unable to set loop count value {info.LoopCount.Value}. Ignoring.", e);
                }
            }
        }

        // Sign apps need the ScheduledSignApp subclass to hold configuration parameters, a
        // configuration URL and an update interval.
        var ls = contentIsSignApp ? new ScheduledSignApp() : new ScheduledContent();

        if (contentIsSignApp)
        {
            var app = (SignApp)content;

            if (!DynamicUrl.IsNullOrEmpty(app.DynamicUrl))
            {
                // Manifest resolution runs only when the app has a non-empty DynamicUrl.
                ZALVATRO.Import.Apps.AppImport.ResolveAppManifest(app, Context, Settings.DownloadService);
            }

            PopulateScheduledAppProperties(eventItem, (ScheduledSignApp)ls);

            // For a name-resolved app, its parameters are merged in by key. Its configuration URL
            // and interval then replace any values taken from the row's ConfigURL and
            // ConfigUpdateInterval columns.
            if (sc is ScheduledSignApp sa)
            {
                // copy all parameters from the entry in the cm to the scheduled content object
                foreach (var pair in
                    sa.Configuration.Parameters)
                {
                    ((ScheduledSignApp)ls).Configuration.Parameters[pair.Key] = pair.Value;
                }

                ((ScheduledSignApp)ls).ConfigurationUrl = (DynamicUrl?)sa.ConfigurationUrl?.Clone();
                ((ScheduledSignApp)ls).ConfigurationUpdateInterval = sa.ConfigurationUpdateInterval;
            }
        }
        ls.UniqueId = info.ScheduledContentId;
        ls.Content = content;
        ls.InTransition = inTransition;
        ls.OutTransition = outTransition;

        if (info.Recurrences is not null)
        {
            foreach (var recurrence in
                info.Recurrences)
            {
                ls.AddRecurrence(recurrence);
            }
        }

        ls.Condition = info.Condition;

        return ls;
    }

    /// <summary>
    /// Reads the app's configuration URL, resolved with UseCurrentLocation, and its refresh
    /// interval from the row. Missing, blank or unparsable values leave the app unchanged.
    /// </summary>
    private static void PopulateScheduledAppProperties(Event eventItem, ScheduledSignApp app)
    {
        if (eventItem.TryGetValue("ConfigURL", out
                var configUrl)
            && !string.IsNullOrWhiteSpace(configUrl))
        {
            app.ConfigurationUrl = new DynamicUrl(configUrl)
            {
                Behavior = DynamicUrlBehavior.UseCurrentLocation
            };
        }

        if (eventItem.TryGetValue("ConfigUpdateInterval", out
                var configUpdateInterval)
            && TimeSpan.TryParse(configUpdateInterval, out
                var parsedConfigUpdateInterval))
        {
            app.ConfigurationUpdateInterval = parsedConfigUpdateInterval;
        }
    }

    /// <summary>
    /// don't set the image scale mode if there is already a db value for it.
    /// </summary>
    private void PopulateScaleMode(Content content, ILevel? scheduledContent, ImageScaleMode? maybeImageScaleMode)
    {
        // An explicit row scale mode always wins. Otherwise only ID- or URL-based content inherits
        // the mode from a ContentFeedContent or MixerContent source, and name-resolved content
        // keeps its own.
        if (content is ImageContent imageContent)
        {
            if (maybeImageScaleMode.HasValue)
            {
                imageContent.ScaleMode = maybeImageScaleMode.Value;
            }
            else if (scheduledContent is null)
            {
                if (SourceContent.Content is ContentFeedContent cf)
                {
                    imageContent.ScaleMode = cf.ScaleMode;
                }
                else if (SourceContent.Content is MixerContent mc)
                {
                    imageContent.ScaleMode = mc.ScaleMode;
                }
            }
        }
        if (content is VideoContent videoContent)
        {
            if (maybeImageScaleMode.HasValue)
            {
                videoContent.ScaleMode = maybeImageScaleMode.Value;
            }
            else if (scheduledContent is null)
            {
                if (SourceContent.Content is ContentFeedContent cf)
                {
                    videoContent.ScaleMode = cf.ScaleMode;
                }
                else if (SourceContent.Content is MixerContent mc)
                {
                    videoContent.ScaleMode = mc.ScaleMode;
                }
            }
        }
    }

    /// <summary>
    /// Handlers answer by setting args.Result, which is then passed through the condition filter.
    /// </summary>
    private ScheduledContent? RequestScheduledContent(string contentName)
    {
        var args = new ScheduledContentNeededEventArgs(contentName);
        OnScheduledContentNeeded(args);

        return CheckConditionValid(args.Result);
    }

    private Content? RequestContent(Guid contentId)
    {
        var args = new ContentNeededEventArgs(contentId);
        OnContentNeeded(args);

        return CheckConditionValid(args.Result);
    }

    /// <summary>
    /// When the source feed sets UseContentConditions, content whose condition fails the sequencer
    /// check is treated as not found. Otherwise the lookup result passes through unchanged.
    /// </summary>
    private Content? CheckConditionValid(Content? content)
    {
        Content? result = content;
        if (content is not null)
        {
            if (SourceContent?.Content is ContentFeedContent cfc
                && cfc.UseContentConditions)
            {
                result = Sequencer.ConditionResult(content.Condition, Context) ? content : null;
            }
        }
        return result;
    }

    /// <summary>
    /// Applies the same filter to scheduled content, but checks its EffectiveCondition against the
    /// scheduled item itself rather than the player context.
    /// </summary>
    private ScheduledContent? CheckConditionValid(ScheduledContent? schContent)
    {
        ScheduledContent? result = schContent;
        if (schContent is not null)
        {
            if (SourceContent?.Content is ContentFeedContent cfc
                && cfc.UseContentConditions)
            {
                result = Sequencer.ConditionResult(schContent.EffectiveCondition, schContent) ? schContent : null;
            }
        }
        return result;
    }

    /// <summary>
    /// The properties value wins. Otherwise the column is parsed with TimeSpan.TryParse, so
    /// "00:00:30" gives 30 seconds. Missing or blank text yields null, and unparsable text is
    /// logged and also yields null.
    /// </summary>
    private static TimeSpan? GetTimeSpan(Event eventItem, string key, TimeSpan? propertiesValue)
    {
        TimeSpan? result = propertiesValue;

        if (result is null
            && eventItem.TryGetValue(key, out var text)
            && !string.IsNullOrWhiteSpace(text))
        {
            if (TimeSpan.TryParse(text, out TimeSpan value))
            {
                result = value;
            }
            else
            {
                Logger.WarnFormat($"Content Feed: {key} value \"{text}\" was not understood. Ignoring field.");
            }
        }
        return result;
    }

    /// <summary>
    /// Maps a scale name to ImageScaleMode after trimming and lower-casing, so " Fit Left " becomes
    /// FitLeft. A non-null properties value, even a blank one, suppresses the column lookup.
    /// Unknown text is logged and yields null.
    /// </summary>
    private ImageScaleMode? GetScaling(Event eventItem, string? propertiesValue)
    {
        ImageScaleMode? result = null;

        var text = propertiesValue ?? ZalvaTro.Download.LiveData.EventUtil.ValueI18n(eventItem, WellKnownColumnNames.ScalingBehavior, Context);

        if (!string.IsNullOrWhiteSpace(text))
        {
            switch (text.Trim().ToLower())
            {
                case "original":
                case "none":
                case "don’t scale":
                case "dont scale":
                    result = ImageScaleMode.Original;
                    break;
                case "shrink":
                case "center":
                case "center and shrink-to-container":
                    result = ImageScaleMode.Shrink;
                    break;
                case "fit":
                case "center and fit-to-container":
                case "fillproportionate":
                    result = ImageScaleMode.Fit;
                    break;
                case "stretch":
                case "stretch-to-fill container":
                case "fillnonproportionate":
                    result = ImageScaleMode.Stretch;
                    break;
                case "zoom":
                case "clipproportionate":
                case "zoom-to-fill container":
                    result = ImageScaleMode.Zoom;
                    break;
                case "fit left":
                case "left and fit-to-container":
                case "fillproportionateleft":
                    result = ImageScaleMode.FitLeft;
                    break;
                case "fillproportionateright":
                case "fit right":
                case "right and fit-to-container":
                    result = ImageScaleMode.FitRight;
                    break;
                case "fit top":
                case "fillproportionatetop":
                case "top and fit-to-container":
                    result = ImageScaleMode.FitTop;
                    break;
                case "fit bottom":
                case "bottom and fit-to-container":
                case "fillproportionatebottom":
                    result = ImageScaleMode.FitBottom;
                    break;
                default:
                    Logger.Warn($"Content Feed: {WellKnownColumnNames.ScalingBehavior} value \"{text}\" was not understood. Ignoring field.");
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// A non-blank properties Cache value wins; otherwise the Cache column is read. Blank or
    /// "default" gives Default, a true boolean gives AfterEventChange and false gives
    /// DailyLogicalRefresh. Unreadable text is logged, and with no value at all the result is null,
    /// so callers keep their own defaults.
    /// </summary>
    private static DeploymentBehavior? GetDeploymentBehavior(Event eventItem, ContentFeedItemProperties? properties)
    {
        DeploymentBehavior? result = null;

        string? text = properties?.Cache;

        // When the properties value is blank, TryGetValue overwrites text with the column value.
        if (!string.IsNullOrWhiteSpace(text)
            || eventItem.TryGetValue(WellKnownColumnNames.Cache, out text))
        {
            if (string.IsNullOrWhiteSpace(text) || string.Equals(text, "default", StringComparison.CurrentCultureIgnoreCase))
            {
                result = DeploymentBehavior.Default;
            }
            else
            {
                if (ZalvaTro.Download.Context.BasicContext.TryGetBoolean(text, out
                        var maybeValue))
                {
                    result = maybeValue ? DeploymentBehavior.AfterEventChange :
                        DeploymentBehavior.DailyLogicalRefresh;
                }
                else
                {
                    Logger.Warn("Content Feed: Cache value \"" + text + "\" was not understood. Ignoring field.");
                }
            }
        }

        return result;
    }
}
