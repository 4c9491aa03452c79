/*
 * Walks the URL-bearing fields of a ScheduledContent and its content, reporting each URL to the
 * callback together with the scheduled content, a ContextType and a label. The scheduled content's
 * own Urls come first. The content's runtime type then decides which fields are visited: clock,
 * slot topper, map, text, event list, or the content's plain Urls for any other type. The helpers
 * nest the same way, going from layouts to field data to click behaviors.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
    public static class DynamicUrlIterator
    {
        public static void IterateScheduledContentPaths(ScheduledContent scheduledContent, List<ComponentReference> refs, DynamicUrlIteratorCallback callback)
        {
            // Urls:
            foreach (var u in scheduledContent.Urls)
            {
                callback(u, scheduledContent, ContextType.Content, ContextType.Url.ToString());
            }

            // With no Content, only the scheduled content's own URLs are reported.
            if (scheduledContent.Content != null)
            {
                var cont = scheduledContent.Content;

                if (cont.PrePlayUserInput != null)
                {
                    callback(cont.PrePlayUserInput.BackgroundUrl, scheduledContent, ContextType.Content,
                        "PrePlay User Input Background");
                }
                foreach (var r in cont.AdditionalResources)
                {
                    callback(r, scheduledContent, ContextType.Content, "Additional Resource");
                }

                // The first matching type wins. Only the final else branch reports cont.Urls, so
                // for the five named types the content's generic Urls are not visited here.
                if (cont is ClockContent)
                {
                    var clockLayout = ((ClockContent)cont).Layout;
                    // For a clock, the layout background and layout URLs are reported first, then
                    // the free-form item data.
                    callback(clockLayout.Background, scheduledContent, ContextType.Layout, "Background");
                    foreach (var u in clockLayout.Urls)
                    {
                        callback(u, scheduledContent, ContextType.Layout, ContextType.Url.ToString());
                    }

                    refs.AddRange(GetReferencesForFreeFormItemData(clockLayout.ItemData, scheduledContent, callback));
                }
                else if (cont is SlotTopperContent)
                {
                    var stc = (SlotTopperContent)cont;
                    // The font URL is reported even when the slot topper has no layout; the layout
                    // part is skipped when it is null.
                    callback(stc.BitmapFontLocation, scheduledContent, ContextType.Progressive, "Font URL");
                    var slotLayout = stc.Layout;
                    if (slotLayout != null)
                    {
                        callback(slotLayout.Background, scheduledContent, ContextType.Layout, "Background");
                        foreach (var u in slotLayout.Urls)
                        {
                            callback(u, scheduledContent, ContextType.Layout, ContextType.Url.ToString());
                        }

                        refs.AddRange(GetReferencesForFreeFormItemData(slotLayout.HeaderItemData,
                            scheduledContent, callback));
                    }
                }
                else if (cont is MapContent)
                {
                    var mc = (MapContent)cont;
                    refs.AddRange(GetReferencesForMap(mc, scheduledContent, callback));
                }
                else if (cont is TextContent)
                {
                    var tc = (TextContent)scheduledContent.Content;
                    refs.AddRange(GetReferencesForText(tc, scheduledContent, callback));
                }
                else if (cont is EventListContent)
                {
                    var elc = scheduledContent.Content as EventListContent;
                    if (elc != null)
                    {
                        refs.AddRange(GetReferencesForLiveData(elc, scheduledContent, callback));
                    }
                }
                else
                {
                    foreach (var u in cont.Urls)
                    {
                        callback(u, scheduledContent, ContextType.Content, ContextType.Url.ToString());
                    }
                }
            }
        }

        private static List<ComponentReference> GetReferencesForMap(MapContent mc, ScheduledContent scheduledContent,
            DynamicUrlIteratorCallback callback)
        {
            var references = new List<ComponentReference>();

            foreach (var url in mc.FloorUrls)
            {
                callback(url, scheduledContent, ContextType.Wayfinding, "Floor Path");
            }

            // Skipped when the marker image or its URL is missing.
            if (mc.YouAreHereMarkerImage?.ImageUrl != null)
            {
                callback(mc.YouAreHereMarkerImage.ImageUrl, scheduledContent, ContextType.Wayfinding, "You-are-here marker URL");
            }

            return references;
        }

        private static List<ComponentReference> GetReferencesForText(TextContent tc, ScheduledContent scheduledContent, DynamicUrlIteratorCallback callback)
        {
            List<ComponentReference> references = new List<ComponentReference>();
            callback(tc.TextUrl, scheduledContent, ContextType.Content, "Text URL");
            callback(tc.BackgroundUrl, scheduledContent, ContextType.Content, "Background URL");
            return references;
        }

        /// <summary>
        /// Two passes over the items. The first reports file-pointing text items as DynamicUrls
        /// built from their Text. The second reports each item's field-data URLs. So all text-file
        /// URLs reach the callback before any background URL, and items is enumerated twice.
        /// </summary>
        private static List<ComponentReference> GetReferencesForFreeFormItemData(IEnumerable<FreeFormItemData> items, ScheduledContent scheduledContent, DynamicUrlIteratorCallback callback)
        {
            var references = new List<ComponentReference>();

            foreach (var item in items)
            {
                var textData = item as FreeFormTextData;
                if (textData != null)
                {
                    if (textData.PointsToFile())
                    {
                        var dynUrl = new DynamicUrl(textData.Text);
                        callback(dynUrl, scheduledContent, ContextType.FieldData, ContextType.Url.ToString());
                    }
                }
            }

            foreach (var item in items)
            {
                references.AddRange(GetReferencesForFieldData(item, scheduledContent, callback));
            }

            return references;
        }
        
        private static List<ComponentReference> GetReferencesForFieldData(FieldData fieldData, ScheduledContent scheduledContent, DynamicUrlIteratorCallback callback)
        {
            var references = new List<ComponentReference>();
            // These three URLs are passed to the callback as they are, with no null check here.
            callback(fieldData.BackgroundUrl, scheduledContent, ContextType.FieldData, "Background");
            callback(fieldData.HighlightedBackgroundUrl, scheduledContent, ContextType.FieldData, "Highlighted Background");
            callback(fieldData.OverlayUrl, scheduledContent, ContextType.FieldData, "Overlay");

            foreach (var clickBehavior in fieldData.ClickBehaviors)
            {
                references.AddRange(GetReferencesForInteractiveClickBehavior(clickBehavior, scheduledContent, callback));
            }
            return references;
        }

        private static List<ComponentReference> GetReferencesForInteractiveClickBehavior(BaseLevel behavior, ScheduledContent scheduledContent, DynamicUrlIteratorCallback callback)
        {
            var references = new List<ComponentReference>();
            // A null behavior reports nothing.
            if (behavior != null)
            {
                foreach (var url in behavior.Urls)
                {
                    callback(url, scheduledContent, ContextType.FieldData, "Interactivity URL");
                }
            }
            return references;
        }

        /// <summary>
        /// Reports the live-data URL, the layout backgrounds, each line's backgrounds, the title
        /// and footer items, and each group band. Free-form event list layouts add their field
        /// data, highlighted items and click behaviors.
        /// </summary>
        private static List<ComponentReference> GetReferencesForLiveData(EventListContent elc, ScheduledContent scheduledContent, DynamicUrlIteratorCallback iterator)
        {
            List<ComponentReference> references = new List<ComponentReference>();
            iterator(elc.DynamicUrl, scheduledContent, ContextType.LiveData, "URL");
            iterator(elc.Layout.Background, scheduledContent, ContextType.LiveDataLayout, "Background");
            iterator(elc.Layout.BusyBackground, scheduledContent, ContextType.LiveDataLayout, "Busy Background");

            foreach (var line in elc.Layout.ItemData)
            {
                iterator(line.BackgroundUrl, scheduledContent, ContextType.LiveDataMarkup, "Background");
                iterator(line.HighlightedBackgroundUrl, scheduledContent, ContextType.LiveDataMarkup, "Highlight");
            }

            references.AddRange(GetReferencesForFreeFormItemData(elc.Layout.TitleData, scheduledContent, iterator));
            references.AddRange(GetReferencesForFreeFormItemData(elc.Layout.FooterData, scheduledContent, iterator));

            foreach (var band in elc.Layout.GroupByBands)
            {
                iterator(band.BackgroundImageUrl, scheduledContent, ContextType.LiveDataMarkup, "Background URL");
                references.AddRange(GetReferencesForFreeFormItemData(band.ItemData, scheduledContent, iterator));
            }

            var freeFormEventListLayout = elc.Layout as FreeFormEventListLayout;
            if (freeFormEventListLayout != null)
            {
                references.AddRange(GetReferencesForFreeFormItemData(freeFormEventListLayout.FieldData, scheduledContent, iterator));

                references.AddRange(GetReferencesForFreeFormItemData(freeFormEventListLayout.HighlightedItemData, scheduledContent, iterator));

                foreach (var clickBehavior in freeFormEventListLayout.ClickBehaviors)
                {
                    references.AddRange(GetReferencesForInteractiveClickBehavior(clickBehavior, scheduledContent, iterator));
                }
            }

            return references;
        }
    }
}
