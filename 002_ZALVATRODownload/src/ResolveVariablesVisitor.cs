/*
 * Walks a loaded content hierarchy and overwrites entity properties with values from the player's
 * variable store. DynamicVisit dispatches on each entity's runtime type to the most specific Visit
 * overload. Container overloads (playlists, scheduled items, templates, layouts, list fields) pass
 * their children back through DynamicVisit, so one call on a root reaches the whole tree. Each
 * overload builds names of the form "<label>.<suffix>" from the entity's label or name and reads
 * them through the shared IPlayerContext. It parses the text as a color, duration, enum, number or
 * JSON object and, apart from plain string values, assigns a property only when parsing succeeds.
 * When a data-model variable name is also given, its value takes precedence over the computed
 * name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Serialization;
using static Logging;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Uses the visitor pattern to visit each entity in the data model hierarchy this object is called on.
    /// When visiting an entity, query the player's IPlayerContext to determind what data from the data entity gets overriden.
    /// </summary>
    public class ResolveVariablesVisitor
    {
        #region Constant

        // PostScript properties
        private const string Duration = "Duration";
        /// <summary>
        /// Suffix for the per-page display time; event lists read it through two names, while PDF
        /// content reads only the computed name.
        /// </summary>
        private const string PageDuration = "PageDuration";

        // All other Text Formats
        private const string TextFormatProperty = "TextFormat";
        
        // Pagination text formats
        private const string PaginationNextTextFormat = "PaginationNextTextFormat";
        /// <summary>
        /// Suffixes read only for fields whose Pagination is the matching free-form type: manual
        /// pagination reads Back and Next, overflow pagination reads Overflow.
        /// </summary>
        private const string PaginationBackTextFormat = "PaginationBackTextFormat";
        private const string PaginationOverflowTextFormat = "PaginationOverflowTextFormat";

        // Numeric Format
        private const string NumericTextFormat = "NumericTextFormat"; 
        
        // DynamicUrl
        private const string DynamicUrlProperty = "DynamicUrl";
        /// <summary>
        /// Used by format templates and regions instead of DynamicUrl, so their background source
        /// has its own variable name.
        /// </summary>
        private const string BackgroundUrlProperty = "BackgroundUrl";

        /// <summary>
        /// Transition suffixes apply to ScheduledContent only; their values are JSON deserialized
        /// into TransitionData.
        /// </summary>
        private const string InTransition = "InTransition";
        private const string OutTransition = "OutTransition";

        // Google Maps & You are here blip
        private const string YouAreHereLocation = "YouAreHereLocation";
        /// <summary>
        /// Title and description are plain strings assigned as read; only the location is parsed.
        /// </summary>
        private const string YouAreHereTitle = "YouAreHereTitle";
        private const string YouAreHereDescription = "YouAreHereDescription";

        // Bing Maps
        private const string BingMapsKey = "BingMapsKey";

        // Web Maps (Virtual Earth)
        private const string WebMapsKey = "WebMapsKey";
        
        // Bing & Web Maps Zoom Level
        private const string ZoomLevel = "ZoomLevel";

        // US Weather Content overrides
        private const string ZipCode = "ZipCode";

        // Scaling behavior for images content
        private const string ScalingBehavior = "ScalingBehavior";

        // SlotTopper meter overriddes
        private const string MeterLevelName = "MeterLevelName";

        // ContentFeed can now come from variables
        public const string FilterEnablement = "FilterEnabled";

        // Common Colors messages
        private const string BackColor = "BackColor";
        /// <summary>
        /// Color suffixes; each value is converted by ColorFromText, and text that fails to convert
        /// is logged and ignored.
        /// </summary>
        private const string PlayerBackColor = "PlayerBackColor";
        private const string BorderColor = "BorderColor";
        private const string InteractiveBackColor = "InteractiveBackColor";
        private const string PathColor = "PathColor";
        private const string EgressColor = "EgressColor";
        private const string NumericBackColor = "NumericBackColor";
        private const string BeginRingColor = "BeginRingColor";
        private const string EndRingColor = "EndRingColor";
        /// <summary>
        /// Appended to a text format's computed name, so a field labelled "Title" reads
        /// "Title.TextFormat.TextColor".
        /// </summary>
        private const string TextColor = "TextColor";

        // Video preferred player types
        private const string PreferredVideoPlayer = "PreferredVideoPlayer";

        // Html preferred browser type
        private const string PreferredBrowser = "PreferredBrowser";

        // List Cusror
        private const string CursorProperty = "Cursor";

        #endregion

        /// <summary>
        /// May be null; every reader checks it, so a visitor built without a context visits the
        /// tree and changes nothing.
        /// </summary>
        private readonly IPlayerContext _context;

        /// <summary>
        /// The visitor keeps no other state, so one instance can be reused across several
        /// DynamicVisit calls.
        /// </summary>
        public ResolveVariablesVisitor(IPlayerContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Public entry point; each container overload also calls it for its children, so one call
        /// covers a whole subtree.
        /// </summary>
        public void DynamicVisit(ILevel entity)
        {
            // A null entity is skipped, so optional children such as absent weather field data can
            // be passed in without a check.
            if (entity != null)
                Visit((dynamic)entity);
        }
        
        #region Visit expressions (most derived types)

        /// <summary>
        /// Calls Visit with a compile-time Content argument, so the shared Content handling runs
        /// instead of the caller's own overload, which would recurse forever.
        /// </summary>
        private void VisitBase(Content content)
        {
            // Applies numeric input, Duration and DynamicUrl overrides common to all content
            // types.
            Visit(content);
        }

        /// <summary>
        /// Sets FilterEnabled from "&lt;label&gt;.FilterEnabled" on content that retrieves data.
        /// </summary>
        private void VisitDataRetriever(IDataRetrieverProperties dataRetriever)
        {
            string label;
            // Content gets the label-or-name fallback; other retrievers use their Label as is.
            if (dataRetriever is Content content)
            {
                label = GetContentLabel(content);
            }
            else
            {
                label = dataRetriever.Label;
            }
            
            // A blank label yields a null name, which the boolean reader treats as absent.
            string computedLabel = GetComputedVariableName(label, FilterEnablement);
            // A missing or unparseable value enables the filter, so FilterEnabled is always
            // reassigned, even when no variable exists.
            if (!TryParseBooleanVariable(_context, computedLabel, out bool value))
                value = true;

            dataRetriever.FilterEnabled = value;
        }

        /// <summary>
        /// Shared handling for every Content type, reached directly by dispatch or through
        /// VisitBase.
        /// </summary>
        private void Visit(Content content)
        {
            // Every key below is built from this label, e.g. "Promo" gives "Promo.Duration".
            string label = GetContentLabel(content);
            
            string key;

            // Numeric.BackColor
            // Numeric.TextFormat
            if (content.PrePlayUserInput is NumericUserInput numericInput)
            {
                // The numeric keypad's color and number format are only read when pre-play input
                // is numeric; other input types get no numeric overrides.
                SetColorVariable(_context, label, NumericBackColor, x => numericInput.NumberBackColor = x);
                string numericTextFormatKey = GetComputedVariableName(label, NumericTextFormat);
                ResolveTextFormatVariable(numericTextFormatKey, numericInput.NumberFormat);
            }

            // <contentLabel>.Duration=hh:mm:ss
            key = GetComputedVariableName(label, Duration);
            // Reads "<label>.Duration" and the content's own DurationVariableName; with
            // "Promo.Duration"="00:00:30" and the other set to "00:01:00", Duration becomes one
            // minute.
            if (TryParseDurationVariable(_context, key, content.DurationVariableName, out TimeSpan timeSpan))
            {
                content.Duration = timeSpan;
            }

            // <contentLabel>.DynamicUrl
            SetDynamicUrlVariable(_context, label, DynamicUrlProperty,
                x => content.DynamicUrl = x);
        }

        /// <summary>
        /// Clock content: background color, shared content overrides, then each item's field data
        /// through dispatch.
        /// </summary>
        private void Visit(ClockContent clockContent)
        {
            string label = GetContentLabel(clockContent);

            // Bacground Color
            SetColorVariable(_context, label, BackColor, x =>
                clockContent.Layout.BackColor = x);

            // Runs after the background color is set; the two touch different properties, so the
            // order does not change the result.
            VisitBase(clockContent);
            foreach (var itemData in clockContent.Layout.ItemData)
            {
                DynamicVisit(itemData);
            }
        }

        /// <summary>
        /// Chart content applies the shared content and filter overrides before its own layout
        /// color, base text format and data format.
        /// </summary>
        private void Visit(ChartContent chartContent)
        {
            VisitBase(chartContent);
            VisitDataRetriever(chartContent);

            string label = GetContentLabel(chartContent);
            SetColorVariable(_context, label, BackColor, x => chartContent.Layout.BackColor = x);
            // The base format lives on the layout, but its key still uses the chart's label, e.g.
            // "Sales.TextFormat".
            ResolveTextFormatVariable(GetComputedVariableName(label, TextFormatProperty), chartContent.Layout.BaseFormat);

            // Returns a new DataFormat that is assigned back in place of the original.
            var processedDataFormat = ProcessDataFormatVariables(chartContent.DataFormat, _context, label);
            chartContent.DataFormat = processedDataFormat;
        }
        
        /// <summary>
        /// Event lists resolve, in order, content, filter, background, data format, every field of
        /// the layout, the cursor, list click behaviors and page duration.
        /// </summary>
        private void Visit(EventListContent eventListContent)
        {
            VisitBase(eventListContent);
            VisitDataRetriever(eventListContent);

            string label = GetContentLabel(eventListContent);
            SetColorVariable(_context, label, BackColor, x => eventListContent.Layout.BackColor = x);

            var processedDataFormat = ProcessDataFormatVariables(eventListContent.DataFormat, _context, label);
            eventListContent.DataFormat = processedDataFormat;

            // Dispatches to the layout's own overload, which is the free-form one when the layout
            // is of that type.
            DynamicVisit(eventListContent.Layout);

            // <contentLabel>.Cursor={"Index":2,"Visibility":"Visible"}
            string key = GetComputedVariableName(label, CursorProperty);
            // The result is always assigned back, because a null CursorProperties can be replaced
            // by a newly parsed object.
            eventListContent.Layout.CursorProperties = ResolveCursorVariable(key, eventListContent.Layout.CursorProperties);

            // Only click behaviors that are ListClickBehavior receive overrides; other kinds are
            // filtered out.
            foreach (var clickBehavior in GetListClickBehaviors(eventListContent.ClickBehaviors))
            {
                ResolveVariablesForListClickBehavior(clickBehavior);
            }
            
            // <contentLabel>.PageDuration=hh:mm:ss
            key = GetComputedVariableName(label, PageDuration);
            // Same two-name precedence as Duration: the PageDurationVariableName value wins when
            // both are present.
            if (TryParseDurationVariable(_context, key, eventListContent.PageDurationVariableName, out TimeSpan timeSpan))
            {
                eventListContent.PageDuration = timeSpan;
            }
        }

        /// <summary>
        /// Merges a JSON cursor variable such as {"Index":2,"Visibility":"Visible"} into the
        /// existing cursor settings.
        /// </summary>
        private CursorProperties ResolveCursorVariable(string computedVariableName, CursorProperties cursorProperties)
        {
            // An empty or whitespace value leaves the cursor untouched; the whitespace test
            // matters because the string reader only rejects empty text.
            if (_context != null && TryParseStringVariable(_context, computedVariableName, out string value) &&
                !string.IsNullOrWhiteSpace(value))
            {
                // On success the parsed values are copied onto the existing object via Assign, or
                // the parsed object is used when none existed.
                if (JsonSerializer.TryParseJsonString(value, out CursorProperties variableOverrides))
                {
                    if(cursorProperties != null)
                        cursorProperties.Assign(variableOverrides);
                    else
                        cursorProperties = variableOverrides;
                }
                else
                {
                    // Invalid JSON is logged and the original cursor settings are returned
                    // unchanged.
                    Logger.WarnFormat("Failure parsing cursor properties variable: computedName={0}, value={1}",
                        computedVariableName, value);
                }
            }

            // Returns the argument itself unless it was null and a value parsed.
            return cursorProperties;
        }

        /// <summary>
        /// PDF content reads its page duration only from "&lt;label&gt;.PageDuration"; no
        /// data-model variable name is consulted.
        /// </summary>
        private void Visit(PdfContent pdfContent)
        {
            VisitBase(pdfContent);
            
            string label = GetContentLabel(pdfContent);
            
            // <contentLabel>.PageDuration=hh:mm:ss
            string key = GetComputedVariableName(label, PageDuration);
            // Calls the single-name overload, so a missing or unparseable value leaves
            // PageDuration as loaded.
            if (TryParseDurationVariable(_context, key, out TimeSpan timeSpan))
            {
                pdfContent.PageDuration = timeSpan;
            }
        }

        /// <summary>
        /// Map content: marker colors and formats, an optional you-are-here position, and path and
        /// egress colors.
        /// </summary>
        private void Visit(MapContent mapContent)
        {
            VisitBase(mapContent);

            string label = GetContentLabel(mapContent);
            
            // Both marker sets are keyed by their own Label, not by the map's label; a null set is
            // skipped.
            ResolveMarkerPropertiesVariables(mapContent.MarkerProperties);
            ResolveMarkerPropertiesVariables(mapContent.YouAreHereProperties);

            // <contentLabel>.YouAreHereLocation={"X":-88.05382168406585, "Y":43.013921203115864}
            string computedLocationVariableName = GetComputedVariableName(label, YouAreHereLocation);
            // Position is replaced only when a string was found and MapLocation.TryParse accepts
            // it; unparseable text is dropped without a log.
            if (TryParseStringVariable(_context, computedLocationVariableName, mapContent.YouAreHereVariableName, out string locationString) && MapLocation.TryParse(locationString, out MapLocation location))
            {
                mapContent.YouAreHereLocation = location;
            }

            // <contentLabel>.PathColor=#DDEEFF
            SetColorVariable(_context, label, PathColor, x => mapContent.PathColor = x);
            // <contentLabel>.EgressColor=#DDEEFF
            SetColorVariable(_context, label, EgressColor, x => mapContent.EgressColor = x);
        }
        
        /// <summary>
        /// Slot topper content: shared overrides, every progressive and header field, the meter URL
        /// and the first progressive's level name.
        /// </summary>
        private void Visit(SlotTopperContent slotTopperContent)
        {
            VisitBase(slotTopperContent);
            
            // Counts progressives while visiting them, so the level override below knows whether a
            // first one exists.
            int progressiveNumber = 0;
            foreach (var progressive in slotTopperContent.Layout.Progressives)
            {
                // Each progressive goes through dispatch, so it gets whichever overload matches
                // its runtime type.
                DynamicVisit(progressive);
                progressiveNumber++;
            }
            
            foreach (var headerItemData in slotTopperContent.Layout.HeaderItemData)
            {
                DynamicVisit(headerItemData);
            }

            string label = GetContentLabel(slotTopperContent);
            
            // <contentLabel>.DynamicUrl
            SetDynamicUrlVariable(_context, label, DynamicUrlProperty,
                x => slotTopperContent.MeterUrl = x);
            
            // <contentLabel>.MeterLevelName
            string key = GetComputedVariableName(label, MeterLevelName);
            // With no progressives First() would throw, so the zero count skips the override even
            // when the variable is set.
            if (progressiveNumber > 0 && TryParseStringVariable(_context, key, out string overriddenLevel))
            {
                // Only the first progressive's Level changes; any others keep their loaded values.
                slotTopperContent.Layout.Progressives.First().Level = overriddenLevel;
            }
        }

        /// <summary>
        /// Text content: shared overrides, the text format, and a DynamicUrl read that sets
        /// TextUrl.
        /// </summary>
        private void Visit(TextContent textContent)
        {
            VisitBase(textContent);

            string label = GetContentLabel(textContent);
            
            // <contentLabel>.TextFormat={"KeyName": "TopLevelTextFormat", "KeyValue": "{\"FontSize\":\"2.25em\"}"} 
            string key = GetComputedVariableName(label, TextFormatProperty);
            // The format merge runs before the sub-color variables such as
            // "<label>.TextFormat.TextColor", so individual colors win over the JSON.
            ResolveTextFormatVariable(key, textContent.TextFormat);

            // <contentLabel>.DynamicUrl
            SetDynamicUrlVariable(_context, label, DynamicUrlProperty,
                x => textContent.TextUrl = x);
        }

        /// <summary>
        /// Web map content: location or address, title, description, key and zoom level, each read
        /// through both a computed and a data-model name.
        /// </summary>
        private void Visit(VirtualEarthContent webMapsContent)
        {
            VisitBase(webMapsContent);

            string label = GetContentLabel(webMapsContent);

            // <contentLabel>.YouAreHereLocation={"X":-88.05382168406585, "Y":43.013921203115864}
            string computedLocationVariableName = GetComputedVariableName(label, YouAreHereLocation);
            // The name is reused for each following key; only the suffix changes, e.g.
            // "Map.YouAreHereLocation" then "Map.YouAreHereTitle".
            if (TryParseStringVariable(_context, computedLocationVariableName, webMapsContent.YouAreHereLocationVariableName, out string location))
            {
                if (MapLocation.TryParse(location, out MapLocation mapLocation))
                {
                    // The user entered a location inside of a JSON string
                    webMapsContent.YouAreHereLocation =  mapLocation.Position;
                    // Address is cleared so that only one of position and address is set after an
                    // override.
                    webMapsContent.YouAreHereAddress = null;
                }
                else
                {
                    // The user may have entered an address or something else we will code with
                    webMapsContent.YouAreHereLocation = null;
                    // Text that is not a location is kept as an address and the position is
                    // cleared.
                    webMapsContent.YouAreHereAddress = location;
                }
            }
            // <contentLabel>.YouAreHereTitle=Title
            computedLocationVariableName = GetComputedVariableName(label, YouAreHereTitle);
            if (TryParseStringVariable(_context, computedLocationVariableName, webMapsContent.YouAreHereTitleVariableName, out location))
            {
                webMapsContent.YouAreHereTitle = location;
            }

            // <contentLabel>.YouAreHereDescription=Description
            computedLocationVariableName = GetComputedVariableName(label, YouAreHereDescription);
            if (TryParseStringVariable(_context, computedLocationVariableName, webMapsContent.YouAreHereDescriptionVariableName, out location))
            {
                webMapsContent.YouAreHereDescription = location;
            }

            // <contentLabel>.WebMapsKey=Key
            computedLocationVariableName = GetComputedVariableName(label, WebMapsKey);
            // The first key suffix is tried first; the second suffix below is read only when
            // neither the first nor KeyVariableName produced a value.
            if (TryParseStringVariable(_context, computedLocationVariableName, webMapsContent.KeyVariableName, out location))
            {
                webMapsContent.Key = location;
            }
            else
            {
                // this is a [knowingly] kludgy workaround for data model that has an issue with reserved characters in DOM editing
                // <contentLabel>.BingMapsKey=Key
                computedLocationVariableName = GetComputedVariableName(label, BingMapsKey);
                // KeyVariableName was already checked in the first read and gave nothing, so in
                // effect only the second computed name is new here.
                if (TryParseStringVariable(_context, computedLocationVariableName, webMapsContent.KeyVariableName, out location))
                {
                    webMapsContent.Key = location;
                }
            }

            // <contentLabel>.ZoomLevel=1
            computedLocationVariableName = GetComputedVariableName(label, ZoomLevel);
            if (TryParseStringVariable(_context, computedLocationVariableName, webMapsContent.ZoomLevelVariableName, out location))
            {
                // Zoom text must parse as an integer via I18n.TryParseInt; otherwise the warning
                // logs the data-model name and the zoom level stays.
                if (I18n.TryParseInt(location, out int zoomLevel))
                {
                    webMapsContent.ZoomLevel = zoomLevel;
                }
                else
                {
                    Logger.WarnFormat("Failure parsing ZoomLevel variable: name={0}, value={1}", webMapsContent.ZoomLevelVariableName, location);
                }
            }
        }

        /// <summary>
        /// Video content: shared overrides, then preferred player and scale mode when their
        /// variables parse.
        /// </summary>
        private void Visit(VideoContent videoContent)
        {
            VisitBase(videoContent);

            // QuickTime content always reports a player, so PreferredPlayer is set for it even
            // without variables.
            if (TryGetPreferredVideoPlayer(videoContent, out VideoPlayerType preferredVideoPlayer))
                videoContent.PreferredPlayer = preferredVideoPlayer;

            if (TryGetScalingBehavior(videoContent, out ImageScaleMode scalingBehavior))
                videoContent.ScaleMode = scalingBehavior;
        }

        /// <summary>
        /// Decides the player type from the content type or from three variable names tried in
        /// order.
        /// </summary>
        private bool TryGetPreferredVideoPlayer(Content videoContent, out VideoPlayerType result)
        {
            bool valueRead;
            string label = GetContentLabel(videoContent);

            // QuickTimeContent is fixed to the QuickTime player and ignores every player variable.
            if (videoContent is QuickTimeContent)
            {
                result = VideoPlayerType.QuickTime;
                valueRead = true;
            }
            else
            {
                // this doesn't smell right. the content label shouldn't be hard coded here
                // <contentLabel>.PreferredVideoPlayer
                string key = GetComputedVariableName(label, PreferredVideoPlayer);
                // The || chain stops at the first name that parses:
                // "<label>.PreferredVideoPlayer", then "Content.<Name>.PlayerType", then
                // "VideoPlayer.PlayerType". A name that is set but unparseable logs a warning and
                // falls through to the next.
                valueRead = TryParseVideoPlayerTypeVariable(_context, key, out result) ||
                            TryParseVideoPlayerTypeVariable(_context, "Content." + videoContent.Name + ".PlayerType", out result) ||
                            TryParseVideoPlayerTypeVariable(_context, "VideoPlayer.PlayerType", out result);
            }
            // False only when none of the three names yielded a known player text.
            return valueRead;
        }

        /// <summary>
        /// Image content gets the shared overrides plus an optional scale mode from
        /// "&lt;label&gt;.ScalingBehavior".
        /// </summary>
        private void Visit(ImageContent imageContent)
        {
            VisitBase(imageContent);

            if (TryGetScalingBehavior(imageContent, out ImageScaleMode scalingBehavior))
                imageContent.ScaleMode = scalingBehavior;
        }

        /// <summary>
        /// Content feeds get the full event-list handling, then their own scale mode.
        /// </summary>
        private void Visit(ContentFeedContent contentFeedContent)
        {
            // The cast selects the EventListContent overload at compile time; dispatching again
            // would choose this same overload and recurse.
            Visit((EventListContent)contentFeedContent);

            if (TryGetScalingBehavior(contentFeedContent, out ImageScaleMode scalingBehavior))
                contentFeedContent.ScaleMode = scalingBehavior;
        }

        /// <summary>
        /// Looks up the scale mode under the content's label-or-name.
        /// </summary>
        private bool TryGetScalingBehavior(Content content, out ImageScaleMode scaleMode)
        {
            string label = GetContentLabel(content);
            return TryGetScalingBehaviorForLabel(label, out scaleMode);
        }

        /// <summary>
        /// Reads "&lt;label&gt;.ScalingBehavior" and parses it as an ImageScaleMode; field data
        /// calls this directly with its own label.
        /// </summary>
        private bool TryGetScalingBehaviorForLabel(string label, out ImageScaleMode scaleMode)
        {
            bool valueRead = false;
            scaleMode = default(ImageScaleMode);

            //<contentLabel>.ScalingBehavior=
            string imageScalingBehavior = GetComputedVariableName(label, ScalingBehavior);
            // Reads the raw value without the string helper, so an empty value reaches
            // Enum.TryParse, fails and is logged.
            if (!string.IsNullOrWhiteSpace(imageScalingBehavior) && _context != null &&
                _context.TryGetVariableValue(imageScalingBehavior, out string scaleText))
            {
                // Matching ignores case, so "stretch" and "Stretch" give the same member;
                // Enum.TryParse also accepts numeric text.
                valueRead = Enum.TryParse(scaleText, true, out scaleMode);
                if (!valueRead)
                {
                    Logger.WarnFormat(
                        "Failure parsing image scale mode variable: name={0}, value={1}",
                        imageScalingBehavior, scaleText);
                }
            }
            return valueRead;
        }

        /// <summary>
        /// HTML content gets the shared overrides plus an optional browser from
        /// "&lt;label&gt;.PreferredBrowser".
        /// </summary>
        private void Visit(HtmlContent htmlContent)
        {
            VisitBase(htmlContent);

            if (TryGetPreferredBrowser(htmlContent, out BrowserKind preferredBrowser))
                htmlContent.PreferredBrowser = preferredBrowser;
        }

        /// <summary>
        /// Only the computed name is read; there is no data-model or global fallback as for video
        /// players.
        /// </summary>
        private bool TryGetPreferredBrowser(Content htmlContent, out BrowserKind result)
        {
            string label = GetContentLabel(htmlContent);

            // <contentLabel>.PreferredBrowser
            string key = GetComputedVariableName(label, PreferredBrowser);

            return TryParseBrowserKindVariable(_context, key, out result);
        }

        /// <summary>
        /// Weather content: shared overrides, every non-null field of the layout, and the zip code.
        /// </summary>
        private void Visit(YahooWeatherContent yahooWeatherContent)
        {
            VisitBase(yahooWeatherContent);

            string label = GetContentLabel(yahooWeatherContent);
            var layout = yahooWeatherContent.Layout;

            // A null layout skips all field visits, while the zip code below is still read.
            if (layout != null)
            {
                if (layout.ConditionPictureFieldData != null)
                {
                    DynamicVisit(layout.ConditionPictureFieldData);
                }

                if (layout.DayFieldData != null)
                {
                    DynamicVisit(layout.DayFieldData);
                }

                if (layout.DescriptionFieldData != null)
                {
                    DynamicVisit(layout.DescriptionFieldData);
                }

                if (layout.TemperatureFieldData != null)
                {
                    DynamicVisit(layout.TemperatureFieldData);
                }

                // Header items are enumerated without a null check, unlike the four single fields
                // above.
                foreach (var headerItemData in layout.HeaderItemData)
                {
                    DynamicVisit(headerItemData);
                }
            }

            // <contentLabel>.ZipCode
            string key = GetComputedVariableName(label, ZipCode);
            // The zip code is a plain string, so any non-empty value is assigned unchecked.
            if (TryParseStringVariable(_context, key, yahooWeatherContent.ZipCodeVariableName, out string value))
                yahooWeatherContent.ZipCode = value;
        }

        /// <summary>
        /// Playlists hold no overrides of their own; each scheduled item is dispatched to its
        /// overload.
        /// </summary>
        private void Visit(Playlist playlist)
        {
            foreach (var scheduledContent in playlist.ScheduledItems)
            {
                DynamicVisit(scheduledContent);
            }
        }

        /// <summary>
        /// Scheduled content: list behaviors from clicks, plays and triggers, in and out
        /// transitions, then nested scheduled content.
        /// </summary>
        private void Visit(ScheduledContent scheduledContent)
        {
            foreach (var clickBehavior in GetListClickBehaviors(scheduledContent.ClickBehaviors))
            {
                ResolveVariablesForListClickBehavior(clickBehavior);
            }

            foreach (var playBehavior in GetListClickBehaviors(scheduledContent.PlayBehaviors))
            {
                ResolveVariablesForListClickBehavior(playBehavior);
            }

            // Triggered behaviors are unwrapped from their triggers so they pass through the same
            // list-behavior filter.
            var behaviors = scheduledContent.TriggeredBehaviors.Select(trigger => trigger.Behavior);
            foreach (var triggeredBehavior in GetListClickBehaviors(behaviors))
            {
                ResolveVariablesForListClickBehavior(triggeredBehavior);
            }

            // Calls the ScheduledContent overload, which prefers the inner content's Label and
            // falls back to this item's Name.
            string label = GetContentLabel(scheduledContent);

            // <contentLabel>.InTransition={JSON}
            SetTransitionVariable(_context, label, InTransition,
                s => scheduledContent.InTransition = s);

            // <contentLabel>.OutTransition={JSON}
            SetTransitionVariable(_context, label, OutTransition,
                s => scheduledContent.OutTransition = s);

            // Children are visited after this item's transitions, so each child resolves its own
            // overrides independently.
            foreach (var scheduledChildContent in scheduledContent.ScheduledContents)
            {
                DynamicVisit(scheduledChildContent);
            }
        }

        /// <summary>
        /// Format templates: back color, player back color, background URL, then each region.
        /// </summary>
        private void Visit(FormatTemplate template)
        {
            // Binds to the Content overload, so the template's Label or, when blank, its Name
            // forms the key.
            string label = GetContentLabel(template);

            // <contentLabel>.BackColor
            SetColorVariable(_context, label, BackColor,
                s => template.BackColor = s);

            // <contentLabel>.PlayerBackColor
            SetColorVariable(_context, label, PlayerBackColor,
                s => template.PlayerBackColor = s);

            // <contentLabel>.BackgroundUrl
            SetDynamicUrlVariable(_context, label, BackgroundUrlProperty, 
                x => template.BackgroundUrl = x);

            // Each region goes through dispatch and so gets the FormatTemplateRegion overload.
            foreach (var region in template.FormatTemplateRegions)
            {
                DynamicVisit(region);
            }
        }

        /// <summary>
        /// Regions: back color, border color, text format and background URL, all keyed by the
        /// region's label or name.
        /// </summary>
        private void Visit(FormatTemplateRegion region)
        {
            string label = GetContentLabel(region);

            // <contentLabel>.BackColor
            SetColorVariable(_context, label, BackColor,
                s => region.BackColor = s);

            // The border setter dereferences Border, so the border color is skipped when no border
            // exists; no border is created for it.
            if (region.Border != null)
            {
                // <contentLabel>.BorderColor
                SetColorVariable(_context, label, BorderColor,
                    s => region.Border.Color = s);
            }

            // <contentLabel>.TextFormat
            string key = GetComputedVariableName(label, TextFormatProperty);
            ResolveTextFormatVariable(key, region.TextFormat);

            // <contentLabel>.BackgroundUrl
            SetDynamicUrlVariable(_context, label, BackgroundUrlProperty, 
                x => region.BackgroundUrl = x);
        }

        /// <summary>
        /// Resolves every field collection on an event-list layout: title, footer, items and the
        /// items of each group-by band.
        /// </summary>
        private void Visit(EventListLayout layout)
        {
            ResolveFieldCollectionFromVariables(layout.TitleData);
            ResolveFieldCollectionFromVariables(layout.FooterData);
            ResolveFieldCollectionFromVariables(layout.ItemData);
            foreach (EventListBand band in layout.GroupByBands)
            {
                // Bands contribute only their item fields; bands have no overrides of their own.
                ResolveFieldCollectionFromVariables(band.ItemData);
            }
        }

        /// <summary>
        /// Free-form layouts add a highlighted-item collection to the base layout handling.
        /// </summary>
        private void Visit(FreeFormEventListLayout layout)
        {
            // The cast runs the base layout overload statically; dispatching here would pick this
            // overload again and loop.
            Visit((EventListLayout) layout);
            ResolveFieldCollectionFromVariables(layout.HighlightedItemData);
        }

        /// <summary>
        /// Field data is keyed by its own Label only, with no name fallback, so a field with a
        /// blank label gets no overrides.
        /// </summary>
        private void Visit(FieldData fieldData)
        {
            // <contentLabel>.TextFormat={"KeyName": "TopLevelTextFormat", "KeyValue": "{\"FontSize\":\"2.25em\"}"} 
            string key = GetComputedVariableName(fieldData.Label, TextFormatProperty);
            ResolveTextFormatVariable(key, fieldData.TextFormat);

            if (fieldData.Pagination is FreeFormItemPaginationOverflow paginationOverflow)
            {
                // Overflow pagination reads "<label>.PaginationOverflowTextFormat"; manual
                // pagination reads the back and next suffixes instead.
                key = GetComputedVariableName(fieldData.Label, PaginationOverflowTextFormat);
                ResolveTextFormatVariable(key, paginationOverflow.OverflowTextFormat);
            }
            else if (fieldData.Pagination is FreeFormItemPaginationManual paginationManual)
            {
                key = GetComputedVariableName(fieldData.Label, PaginationBackTextFormat);
                ResolveTextFormatVariable(key, paginationManual.BackTextFormat);
                key = GetComputedVariableName(fieldData.Label, PaginationNextTextFormat);
                ResolveTextFormatVariable(key, paginationManual.NextTextFormat);
            }

            foreach (var clickBehavior in GetListClickBehaviors(fieldData.ClickBehaviors))
            {
                ResolveVariablesForListClickBehavior(clickBehavior);
            }

            // Every image converter on the field gets the same scale mode from
            // "<label>.ScalingBehavior", read again for each converter.
            foreach (var imageConverter in GetImageConverters(fieldData.Converters))
            {
                if (!string.IsNullOrWhiteSpace(fieldData.Label) && TryGetScalingBehaviorForLabel(fieldData.Label, out ImageScaleMode scaleMode))
                    imageConverter.ScaleMode = scaleMode;
            }
        }

        /// <summary>
        /// Resource data sources: filter flag, dynamic URL and data format, all keyed by their
        /// Label without a name fallback.
        /// </summary>
        private void Visit(ResourceDataSource resourceData)
        {
            VisitDataRetriever(resourceData);

            // The label is used as is; a blank label gives a null name and the URL is left
            // unchanged.
            SetDynamicUrlVariable(_context, resourceData.Label, DynamicUrlProperty,
                x => resourceData.DynamicUrl = x);

            var processedDataFormat = ProcessDataFormatVariables(resourceData.DataFormat, _context, resourceData.Label);
            resourceData.DataFormat = processedDataFormat;
        }

        /// <summary>
        /// Catch-all for dispatch: entity types with no specific overload end here and are left
        /// unchanged.
        /// </summary>
        private void Visit(ILevel level)
        {
        }
        
        #endregion

        #region Variable parsing and other helpers

        /// <summary>
        /// List behaviors take a text format keyed by their label and an InteractiveBackColor that
        /// sets their BackColor.
        /// </summary>
        private void ResolveVariablesForListClickBehavior(ListClickBehavior behavior)
        {
            string label = behavior.Label;

            string key = GetComputedVariableName(label, TextFormatProperty);
            ResolveTextFormatVariable(key, behavior.TextFormat);

            // InteractiveBackColor
            SetColorVariable(_context, label, InteractiveBackColor,
                x => behavior.BackColor = x);
        }

        /// <summary>
        /// Merges a JSON text format variable into an existing TextFormat, then applies the
        /// per-color sub-variables.
        /// </summary>
        private void ResolveTextFormatVariable(string computedVariableName, TextFormat textFormat)
        {
            // A null format is skipped entirely, including sub-variables, since there is nothing
            // to assign into.
            if (textFormat != null)
            {
                IPlayerContext context = _context;
                string dataModelVariableName = textFormat.VariableName;

                // Reads the computed name and the format's own VariableName; the latter wins when
                // both are set.
                if (context != null && TryParseStringVariable(context, computedVariableName, dataModelVariableName, out string value))
                {
                    if (value == null)
                    {
                        Logger.WarnFormat("Failure parsing text format variable. Value is not defined: name={0}, computedName={1}.", dataModelVariableName, computedVariableName);
                    }
                    else if (JsonSerializer.TryParseJsonString(value, out TextFormat variableOverrides))
                    {
                        // Copies the data model's variable name onto the parsed object so Assign
                        // carries the existing name onto the format.
                        variableOverrides.VariableName = dataModelVariableName;
                        // Assign copies the parsed settings onto the existing object, so
                        // references held elsewhere see the change.
                        textFormat.Assign(variableOverrides);
                    }
                    else
                    {
                        Logger.WarnFormat("Failure parsing text format variable: name={0}, computedVariableName={1}, value={2}", dataModelVariableName, computedVariableName, value);
                    }
                }

                // Runs even when no JSON variable was found, so color sub-variables work on their
                // own.
                ResolveTextFormatSubVariables(computedVariableName, textFormat);
            }
        }

        /// <summary>
        /// Sub-variable names extend the format's computed name, e.g. "Title.TextFormat" gives
        /// "Title.TextFormat.BackColor".
        /// </summary>
        private void ResolveTextFormatSubVariables(string textFormatVariableName, TextFormat textFormat)
        {
            // A blank computed name (from a blank label) skips all sub-variables.
            if (textFormat != null && !string.IsNullOrWhiteSpace(textFormatVariableName))
            {
                SetColorVariable(_context, textFormatVariableName, TextColor, s => textFormat.ForeColor = s);

                // Back and border colors go on the frame, which is created only when one of these
                // colors actually parses.
                SetFrameColorVariable(_context, textFormat, textFormatVariableName, BackColor, s => textFormat.Frame.BackColor = s);
                SetFrameColorVariable(_context, textFormat, textFormatVariableName, BorderColor, s => textFormat.Frame.BorderColor = s);
            }
        }

        /// <summary>
        /// Keeps only list click behaviors; other behavior kinds receive no overrides here.
        /// </summary>
        private static IEnumerable<ListClickBehavior> GetListClickBehaviors(IEnumerable<InteractiveClickBehavior> behaviors)
        {
            return behaviors.Where(x => x is ListClickBehavior).Cast<ListClickBehavior>();
        }

        /// <summary>
        /// Keeps only image converters, the converters that carry a scale mode.
        /// </summary>
        private static IEnumerable<ImageTextConverter> GetImageConverters(IEnumerable<TextConverter> converters)
        {
            return converters.Where(x => x is ImageTextConverter).Cast<ImageTextConverter>();
        }

        /// <summary>
        /// Reads a variable and converts its text with ColorFromText; a blank name or a null
        /// context reads nothing.
        /// </summary>
        private static bool TryParseColorVariable(IPlayerContext context, string colorVariableName, out Color color)
        {
            bool valueRead = false;
            color = default(Color);

            if (!string.IsNullOrWhiteSpace(colorVariableName) && 
                context != null && 
                context.TryGetVariableValue(colorVariableName, out string colorText))
            {
                // Conversion reports bad text by throwing, so the exception is caught, logged with
                // name and value, and the color stays default.
                try
                {
                    color = colorText.ColorFromText();
                    valueRead = true;
                }
                catch (Exception ex)
                {
                    var message = "Failure parsing color variable: name=" + colorVariableName + ", value=" + colorText;
                    Logger.Warn(message, ex);
                }
            }

            return valueRead;
        }

        /// <summary>
        /// Reads a JSON DynamicUrl from the computed name only; null is passed as the data-model
        /// name.
        /// </summary>
        private static bool TryParseDynamicUrlVariable(IPlayerContext context, string computedVariableName,
            out DynamicUrl dynamicUrl)
        {
            bool valueRead = false;
            dynamicUrl = null;

            if (context != null &&
                TryParseStringVariable(context, computedVariableName, null, out string value))
            {
                if (value == null)
                {
                    Logger.WarnFormat("Failure parsing dynamic url variable. Value is not defined: name={0}.",
                        computedVariableName);
                }
                else if (JsonSerializer.TryParseJsonString(value, out dynamicUrl))
                {
                    valueRead = true;
                }
                else
                {
                    Logger.WarnFormat("Failure parsing dynamic url variable: name={0}, value={1}", computedVariableName,
                        value);
                }
            }

            return valueRead;
        }

        /// <summary>
        /// Same pattern as the dynamic URL reader, deserializing a TransitionData from the computed
        /// name only.
        /// </summary>
        private static bool TryParseTransitionVariable(IPlayerContext context, string computedVariableName,
            out TransitionData transition)
        {
            bool valueRead = false;
            transition = null;

            if (context != null &&
                TryParseStringVariable(context, computedVariableName, null, out string value))
            {
                if (value == null)
                {
                    Logger.WarnFormat("Failure parsing transition variable. Value is not defined: name={0}.",
                        computedVariableName);
                }
                else if (JsonSerializer.TryParseJsonString(value, out transition))
                {
                    valueRead = true;
                }
                else
                {
                    Logger.WarnFormat("Failure parsing transition variable: name={0}, value={1}", computedVariableName,
                        value);
                }
            }

            return valueRead;
        }

        /// <summary>
        /// Reads a variable and interprets it with BasicContext.TryGetBoolean; an unrecognized
        /// value returns false without a log.
        /// </summary>
        private static bool TryParseBooleanVariable(IPlayerContext context, string variableName, out bool value)
        {
            bool valueRead = false;
            value = false;

            if (!string.IsNullOrWhiteSpace(variableName) &&
                context != null &&
                context.TryGetVariableValue(variableName, out string contextValue) &&
                BasicContext.TryGetBoolean(contextValue, out value))
            {
                valueRead = true;
            }

            return valueRead;
        }

        /// <summary>
        /// Two-name duration read: the data-model variable is read second and overwrites the
        /// computed one, so it wins when both parse.
        /// </summary>
        private static bool TryParseDurationVariable(IPlayerContext context, string computedVariableName,
            string dataModelVariableName, out TimeSpan timeSpan)
        {
            timeSpan = TimeSpan.Zero;

            bool computedVariableRead;
            TimeSpan computedTimeSpan;
            computedVariableRead = TryParseDurationVariable(context, computedVariableName, out computedTimeSpan);
            if (computedVariableRead)
                timeSpan = computedTimeSpan;

            bool dataModelVariableRead = TryParseDurationVariable(context, dataModelVariableName, out computedTimeSpan);
            if (dataModelVariableRead)
                timeSpan = computedTimeSpan;

            // When both parse, the choice is logged at info level; it is not an error.
            if (dataModelVariableRead && computedVariableRead)
            {
                Logger.InfoFormat(
                    "Variable values found for both {0} and {1}. Using the value from {1}.", computedVariableName,
                    dataModelVariableName);
            }

            // True when either name produced a valid TimeSpan.
            return dataModelVariableRead || computedVariableRead;
        }

        /// <summary>
        /// Parses with the invariant culture, so "00:01:30" is 90 seconds regardless of the
        /// player's locale; a bare "30" parses as 30 days.
        /// </summary>
        private static bool TryParseDurationVariable(IPlayerContext context, string durationVariableName,
            out TimeSpan timeSpan)
        {
            bool valueRead = false;
            timeSpan = default(TimeSpan);

            if (!string.IsNullOrWhiteSpace(durationVariableName) &&
                context != null &&
                context.TryGetVariableValue(durationVariableName, out string durationString))
            {
                TimeSpan value;
                if (TimeSpan.TryParse(durationString, I18n.InvariantCulture, out value))
                {
                    timeSpan = value;
                    valueRead = true;
                }
                else
                {
                    Logger.WarnFormat("Failure parsing duration variable: name={0}, value={1}", durationVariableName,
                        durationString);
                }
            }

            return valueRead;
        }        
        
        /// <summary>
        /// Reads a variable and maps its text to a VideoPlayerType; unknown text logs a warning and
        /// returns false.
        /// </summary>
        private static bool TryParseVideoPlayerTypeVariable(IPlayerContext context, string videoPlayerTypeVariableName, out VideoPlayerType videoPlayerType)
        {
            bool valueRead = false;
            videoPlayerType = default(VideoPlayerType);

            if (!string.IsNullOrWhiteSpace(videoPlayerTypeVariableName) &&
                context != null &&
                context.TryGetVariableValue(videoPlayerTypeVariableName, out string videoPlayerTypeString))
            {
                valueRead = TryParseVideoPlayerType(videoPlayerTypeString, out videoPlayerType);
                if (!valueRead)
                {
                    Logger.WarnFormat("Failure parsing video player type variable: name={0}, value={1}",
                        videoPlayerTypeVariableName, videoPlayerTypeString);
                }
            }

            return valueRead;
        }
        
        /// <summary>
        /// Matches case-insensitively against four fixed words; "VLC" and "vlc" both give
        /// VlcPlayer, and any other text leaves the nullable unset.
        /// </summary>
        private static bool TryParseVideoPlayerType(string playerTypeText, out VideoPlayerType result)
        {
            VideoPlayerType? videoPlayerType = null;
            
            if (playerTypeText != null)
            {
                switch (playerTypeText.ToLowerInvariant())
                {
                    case "default":
                        videoPlayerType = VideoPlayerType.Default;
                        break;
                    case "wmp":
                        videoPlayerType = VideoPlayerType.WindowsMediaPlayer;
                        break;
                    case "vlc":
                        videoPlayerType = VideoPlayerType.VlcPlayer;
                        break;
                    case "zalvatro":
                        videoPlayerType = VideoPlayerType.Dora3;
                        break;
                }
            }
            // An unknown word returns false with the enum's default value as result.
            result = videoPlayerType.GetValueOrDefault();
            return videoPlayerType.HasValue;
        }

        /// <summary>
        /// Reads a variable and maps its text to a BrowserKind; unknown text logs a warning and
        /// returns false.
        /// </summary>
        private static bool TryParseBrowserKindVariable(IPlayerContext context, string browserKindVariableName, out BrowserKind browserKind)
        {
            bool valueRead = false;
            browserKind = default(BrowserKind);

            if (!String.IsNullOrWhiteSpace(browserKindVariableName) &&
                context != null &&
                context.TryGetVariableValue(browserKindVariableName, out string browserKindString))
            {
                valueRead = TryParseBrowserKind(browserKindString, out browserKind);
                if (!valueRead)
                {
                    Logger.WarnFormat("Failure parsing browser kind variable: name={0}, value={1}", browserKindVariableName, browserKindString);
                }
            }

            return valueRead;
        }

        /// <summary>
        /// Case-insensitive aliases: three words map to InternetExplorer and two to Chromium.
        /// </summary>
        private static bool TryParseBrowserKind(string browserKindText, out BrowserKind result)
        {
            BrowserKind? browserKind = null;
            
            if (browserKindText != null)
            {
                switch (browserKindText.ToLowerInvariant())
                {
                    case "internetexplorer":
                    case "ie":
                    case "edge":
                        browserKind = BrowserKind.InternetExplorer;
                        break;
                    case "chrome":
                        browserKind = BrowserKind.Chromium;
                        break;
                    case "chromium":
                        browserKind = BrowserKind.Chromium;
                        break;
                }
            }

            result = browserKind.GetValueOrDefault();
            return browserKind.HasValue;
        }

        /// <summary>
        /// Two-name string read with the same precedence as durations: the data-model variable,
        /// read second, wins.
        /// </summary>
        private static bool TryParseStringVariable(IPlayerContext context, string computedVariableName,
            string dataModelVariableName, out string stringProperty)
        {
            stringProperty = null;

            bool computedVariableRead;
            string computedVariableValue;
            computedVariableRead = TryParseStringVariable(context, computedVariableName, out computedVariableValue);
            if (computedVariableRead)
                stringProperty = computedVariableValue;

            // A null or blank data-model name simply reads nothing, so callers may pass null to
            // use only the computed name.
            bool dataModelVariableRead = TryParseStringVariable(context, dataModelVariableName, out computedVariableValue);
            if (dataModelVariableRead)
                stringProperty = computedVariableValue;

            if (dataModelVariableRead && computedVariableRead)
            {
                Logger.InfoFormat(
                    "Variable values found for both {0} and {1}. Using the value from {1}.", computedVariableName,
                    dataModelVariableName);
            }

            return dataModelVariableRead || computedVariableRead;
        }

        /// <summary>
        /// Single-name string read; an empty value counts as not found, so a variable set to ""
        /// cannot clear a property.
        /// </summary>
        private static bool TryParseStringVariable(IPlayerContext context, string variableName, out string stringProperty)
        {
            bool valueRead = false;

            stringProperty = null;

            if (!string.IsNullOrWhiteSpace(variableName) &&
                context != null &&
                context.TryGetVariableValue(variableName, out string value) &&
                !string.IsNullOrEmpty(value))
            {
                stringProperty = value;
                valueRead = true;
            }

            return valueRead;
        }        

        /// <summary>
        /// Each field is visited through the FieldData overload directly, without dynamic dispatch.
        /// </summary>
        private void ResolveFieldCollectionFromVariables(IEnumerable<FieldData> fieldData)
        {
            foreach (var field in fieldData)
            {
                Visit(field);
            }
        }

        /// <summary>
        /// Joins label and suffix with a dot, "Header" and "BackColor" giving "Header.BackColor"; a
        /// blank label gives null, which every reader treats as no variable.
        /// </summary>
        private static string GetComputedVariableName(string label, string variableNameSuffix)
        {
            if (!String.IsNullOrWhiteSpace(label))
                return label + "." + variableNameSuffix;
            return null;
        }

        /// <summary>
        /// Builds "&lt;prefix&gt;.&lt;suffix&gt;", reads it as a color and calls the setter only on
        /// success.
        /// </summary>
        private static void SetColorVariable(IPlayerContext context,
            string variablePrefix,
            string variableSuffix,
            Action<Color> setter)
        {
            string label = GetComputedVariableName(variablePrefix, variableSuffix);
            if (TryParseColorVariable(context, label, out Color result))
            {
                setter(result);
            }
        }

        /// <summary>
        /// Builds the name and calls the setter only when a DynamicUrl deserializes, so a missing
        /// variable never assigns null.
        /// </summary>
        private static void SetDynamicUrlVariable(IPlayerContext context,
            string variablePrefix,
            string variableSuffix,
            Action<DynamicUrl> setter)
        {
            string label = GetComputedVariableName(variablePrefix, variableSuffix);

            if (TryParseDynamicUrlVariable(context, label, out DynamicUrl result))
            {
                setter(result);
            }
        }

        /// <summary>
        /// Builds the name and calls the setter only when a TransitionData deserializes.
        /// </summary>
        private static void SetTransitionVariable(IPlayerContext context,
            string variablePrefix,
            string variableSuffix,
            Action<TransitionData> setter)
        {
            string label = GetComputedVariableName(variablePrefix, variableSuffix);

            if (TryParseTransitionVariable(context, label, out var result))
            {
                setter(result);
            }
        }

        /// <summary>
        /// Like the color setter, but makes sure the format's Frame exists first, because the
        /// setters write into Frame.
        /// </summary>
        private static void SetFrameColorVariable(IPlayerContext context,
            TextFormat textFormat,
            string variablePrefix,
            string variableSuffix,
            Action<Color> setter)
        {
            string label = GetComputedVariableName(variablePrefix, variableSuffix);
            if (TryParseColorVariable(context, label, out Color result))
            {
                //Ensure Frame is not null
                if (textFormat.Frame == null)
                {
                    // A frame is added only when a color will be written, so formats without frame
                    // colors keep a null Frame.
                    textFormat.Frame = new RectangleLabelFrame();
                }

                setter(result);
            }
        }

        /// <summary>
        /// Marker sets are keyed by their own Label; both ring colors and the text format are
        /// resolved.
        /// </summary>
        private void ResolveMarkerPropertiesVariables(YouAreHereMarkerProperties markerProperties)
        {
            // Checks the context here too, so a null context skips even the text format handling.
            if (markerProperties != null && _context != null)
            {
                string label = markerProperties.Label;

                // BeginRingColor
                SetColorVariable(_context, label, BeginRingColor,
                    x => markerProperties.BeginRingColor = x);

                // EndRingColor
                SetColorVariable(_context, label, EndRingColor,
                    x => markerProperties.EndRingColor = x);

                // TextFormat
                string key = GetComputedVariableName(label, TextFormatProperty);
                ResolveTextFormatVariable(key, markerProperties.TextFormat);
            }
        }

        /// <summary>
        /// Given a Content level object, get the Label property. 
        /// If the label isn't defined, return the Name property as a fallback.
        /// </summary>
        public static string GetContentLabel(Content content)
        {
            // The Label takes precedence; a blank label falls back to the Name, which may itself
            // be blank and then disables all computed names.
            string labelOrName = content.Label;
            if (string.IsNullOrWhiteSpace(labelOrName))
                labelOrName = content.Name;
            return labelOrName;
        }

        /// <summary>
        /// (hack) this method manufacturers a contentLabel/variablePrefix for ScheduledContent so we can override
        /// the in and out transitions. The problem is that if we change the data model at some point in the future
        /// we'll need to recompile released content-managers that use the transition variables
        /// </summary>
        private static string GetContentLabel(ScheduledContent content)
        {
            // A null Content or a blank inner label falls back to the scheduled item's own Name.
            string labelOrName = content.Content?.Label;
            if (string.IsNullOrWhiteSpace(labelOrName))
                labelOrName = content.Name;
            return labelOrName;
        }

        /// <summary>
        /// Gets a new data format from the specified one, but with some live data variables resolved.
        /// The resulting object references the original generator list. If resolving a variable fails,
        /// the original generator is returned. Non-variable generators are also returned unmodified.
        /// </summary>
        private static DataFormat ProcessDataFormatVariables(
            DataFormat originalDataFormat,
            IPlayerContext context,
            string label)
        {
            // All resolution is delegated to DataFormatVariableResolver using the given label as
            // prefix.
            return DataFormatVariableResolver.Resolve(originalDataFormat, context, label);
        }

        #endregion
    }
}
