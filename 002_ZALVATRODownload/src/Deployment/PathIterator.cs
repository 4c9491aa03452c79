/*
 * Walks a deployment's object tree and hands every referenced DynamicUrl to a caller-supplied
 * PathIteratorCallback, which may rewrite the path. The tree runs from deployment data through
 * locations, channels, scheduled items and content down to layouts, fields and behaviors. The
 * results are written back into the URL objects. All traversal methods share three pieces of
 * per-instance state: the set of processed items, which stops repeated visits; a cache of
 * resolved-URL decisions; and a per-scheduled-item map of paths that differ between scheduling
 * contexts. IteratePathsDeploymentData and IteratePathsLevel finish by calling
 * ProcessContextSensitivePaths, which reconciles those per-item paths, while IteratePathsContent
 * does not. Reset clears the visit state between walks, and the two subclasses turn off visit
 * caching and content-reference following.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Deployment
{

/// <summary>
/// Walks through the <see cref="Content"/> hierarchy of a deployment package
/// performing an action on every encountered file system path.
/// </summary>
public class PathIterator
{
    #region add/remove processed items

    /// <summary>
    /// A item is considered processed if it or any of its descendants are contained in
    /// <see cref="_processedItems"/> collection. Overriding <see cref="PathIterator.IsProcessed"/>
    /// provide the client an opportunity to control cache hits(and, thus, cache misses)!
    /// For example, overriding this method to return false always will <em>not</em> cache items at all(no hits!).
    /// </summary>
    virtual protected bool IsProcessed(Object item) {
        // A null item counts as processed, so every traversal guarded by this check skips null
        // levels, and MarkAsProcessed never stores null.
        return ((null == item) || (_processedItems.Contains(item)));
    }

    /// <summary>
    /// A item is added to <see cref="_processedItems"/> indicating it been processed. As before
    /// overriding this method, provides the client full control over caching.
    /// </summary>
    /// <para>Under some circumstances, concrete iterators may need to repeatedly process the same
    /// items to produce the correct result. For example, the Playlist Directory Iterator, whenever processing
    /// external playlist reference(<see cref="Playlist"/>), the iterator needs to process their
    /// contents <em>every</em> time to account for the <see cref="LevelPointer"/>s they may hold to
    /// utilize <see cref="LevelPointer.PointsToHash"/>!
    /// </para>
    virtual protected void MarkAsProcessed(Object item) {
        // Goes through the virtual IsProcessed, so a subclass that never reports items as
        // processed can also make this a no-op by overriding it.
        if (!IsProcessed(item)) { _processedItems.Add(item); }
    }

    /// <summary>
    /// This method is not <see langword="virtual"/>, as it doesn't seem useful to
    /// override it.
    /// </summary>
    /// <remarks>
    /// It was pulled out and created, to provide just enough access to the otherwise
    /// private <see cref="_processedItems"/> object.
    /// </remarks>
    private void UnmarkAsProcessed(Object item) {
        // Removes from the set directly rather than through a virtual hook, so it runs the same
        // way in subclasses whose IsProcessed and MarkAsProcessed ignore the set.
        _processedItems.Remove(item);
    }

    #endregion

    /// <summary>
    /// Returns a bool indicating whether this instance should follow content references.
    /// Defaults to <see langword="true"/>, can be overridden to return <see langword="false"/>
    /// in derived classes in order to avoid settings the <see cref="Content.IncludeReferenced"/> property to <see langword="false"/>
    /// for any <see cref="Content"/> in the package.
    /// </summary>
    protected virtual bool FollowContentReferences {
        // Read by IteratePathsScheduledContent before it descends from a scheduled item into its
        // Content.
        get { return true; }
    }

    /// <summary>
    /// Each URL goes through IteratePathsDynamicUrl with directories off and context-sensitive
    /// handling on, and null or empty URLs are dropped there.
    /// </summary>
    private void IteratePathsFieldData(ZalvaTro.Download.Context.IPlayerContext context, FieldData fieldData, ILevel content, PathIteratorCallback iterator) {
        IteratePathsDynamicUrl(context, fieldData.BackgroundUrl, false, true, content, iterator);
        IteratePathsDynamicUrl(context, fieldData.HighlightedBackgroundUrl, false, true, content, iterator);
        IteratePathsDynamicUrl(context, fieldData.OverlayUrl, false, true, content, iterator);

        foreach (var b in fieldData.ClickBehaviors) {
            IteratePathsInteractiveClickBehavior(context, b, content, iterator);
        }
    }

    /// <summary>
    /// The list is enumerated twice: first for text items used as file pointers, then for every
    /// item's field data.
    /// </summary>
    private void IteratePathsFreeFormItemDataList(ZalvaTro.Download.Context.IPlayerContext context, IEnumerable<FreeFormItemData> itemDataList, ILevel content, PathIteratorCallback iterator) {
        // any TextItems acting as file pointers needs to be handled
        foreach (var i in itemDataList) {
            // The callback receives a newly built DynamicUrl made from the item's text, not a URL
            // object held by the item.
            if (i is FreeFormTextData textItem && textItem.PointsToFile()) {
                var url = new DynamicUrl(textItem.Text);

                IteratePathsDynamicUrl(context, url, false, true, content, iterator);
            }
        }

        // Every FreeFormItemData is passed on as FieldData, so backgrounds, overlays and click
        // behaviors of all items are visited.
        foreach (var i in itemDataList) {
            IteratePathsFieldData(context, i, content, iterator);
        }
    }

    /// <summary>
    /// Used for content data formats, join data formats and channel resource data formats alike;
    /// each URL is visited with the given source level.
    /// </summary>
    private void IteratePathsDataFormat(ZalvaTro.Download.Context.IPlayerContext context, BaseLevel dataFormat, ILevel source, PathIteratorCallback iterator) {
        foreach (DynamicUrl u in dataFormat.Urls) {
            IteratePathsDynamicUrl(context, u, false, true, source, iterator);
        }
    }

    private void IteratePathsEventListBand(ZalvaTro.Download.Context.IPlayerContext context, EventListBand band, ILevel content, PathIteratorCallback iterator) {
        IteratePathsDynamicUrl(context, band.BackgroundImageUrl, false, true, content, iterator);
        IteratePathsFreeFormItemDataList(context, band.ItemData, content, iterator);
    }

    /// <summary>
    /// Visits the layout's own URLs, then the title and footer item lists, then each group-by band
    /// with its background and item data.
    /// </summary>
    private void IteratePathsEventListLayout(ZalvaTro.Download.Context.IPlayerContext context, EventListLayout layout, ILevel content, PathIteratorCallback iterator) {
        foreach (DynamicUrl u in layout.Urls) {
            IteratePathsDynamicUrl(context, u, false, true, content, iterator);
        }

        IteratePathsFreeFormItemDataList(context, layout.TitleData, content, iterator);
        IteratePathsFreeFormItemDataList(context, layout.FooterData, content, iterator);
        foreach (EventListBand band in layout.GroupByBands) {
            IteratePathsEventListBand(context, band, content, iterator);
        }

        // Only free-form layouts carry field, highlighted item and click behavior data, so these
        // are skipped for other layouts.
        if (layout is FreeFormEventListLayout freeFormLayout) {
            IteratePathsFreeFormItemDataList(context, freeFormLayout.FieldData, content, iterator);
            IteratePathsFreeFormItemDataList(context, freeFormLayout.HighlightedItemData, content, iterator);

            foreach (var b in freeFormLayout.ClickBehaviors) {
                IteratePathsInteractiveClickBehavior(context, b, content, iterator);
            }
        }
    }

    private void IteratePathsInteractiveClickBehavior(ZalvaTro.Download.Context.IPlayerContext context, BaseLevel behavior, ILevel source, PathIteratorCallback iterator) {
        // A missing callback or behavior ends the walk here quietly instead of throwing.
        if ((null == iterator) || (behavior == null)) { return; }

        foreach (DynamicUrl url in behavior.Urls) {
            IteratePathsDynamicUrl(context, url, false, true, source, iterator);
        }
    }

    private void IteratePathsTriggeredBehavior(ZalvaTro.Download.Context.IPlayerContext context, TriggeredBehavior trigger, ILevel source, PathIteratorCallback iterator) {
        if ((null == iterator) || (trigger == null)) { return; }

        // A triggered behavior contributes only the URLs of its wrapped behavior, which repeats
        // the null checks.
        IteratePathsInteractiveClickBehavior(context, trigger.Behavior, source, iterator);
    }

    /// <summary>
    /// (that someone else already gated to be non-null and non-empty)
    /// </summary>
    /// <returns>
    /// Never returns <see langword="null"/>, may be <see cref="PathInfo.Empty"/>.
    /// </returns>
    private PathInfo PathInfoFromCache(DynamicUrl u, ZalvaTro.Download.Context.IPlayerContext context)
    {
        // Looks up the resolved URL. A miss computes and stores a new PathInfo, and later calls
        // return that same object, so changes IteratePathsDynamicUrl makes to it are seen by every
        // later hit.
        if (!_pathCache.TryGetValue(u, out var cachedPathInfoMaybe))
        {
            // ChangeUrl is true only when ChangeFilePaths is set and the URL resolves to a file;
            // with ChangeFilePaths false, every cached entry has ChangeUrl false.
            cachedPathInfoMaybe = new PathInfo
            {
                ChangeUrl = ChangeFilePaths && DynamicUrlUtil.IsFile(u, context),
                Url = (DynamicUrl) u.Clone()
            };
            // The clone keeps the resolved URL's other settings but takes the located file or
            // directory as its path, or an empty path when no change is planned.
            cachedPathInfoMaybe.Url.Path = cachedPathInfoMaybe.ChangeUrl
                ? DynamicUrlUtil.FindFileOrDirectory(u, context)
                : string.Empty;
            _pathCache[u] = cachedPathInfoMaybe;
        }

        return cachedPathInfoMaybe;
    }

    /// <summary>
    /// This was the bit that ignored the <see cref="DeploymentBehavior"/> in earlier versions.
    /// </summary>
    /// <param name="u">
    /// Non-<see langword="null"/>, non-empty (by <see cref="DynamicUrl.IsNullOrEmpty"/> criteria).
    /// </param>
    /// <param name="context"></param>
    /// <param name="processDirectories"></param>
    /// <param name="processContextSensitivePaths"></param>
    /// <param name="source"></param>
    /// <param name="iterator"></param>
    private void IteratePathsDynamicUrl(ZalvaTro.Download.Context.IPlayerContext context, DynamicUrl u, bool processDirectories, bool processContextSensitivePaths, ILevel source, PathIteratorCallback iterator)
    {
        // Both the raw and the resolved URL must be non-empty; an empty result from resolution
        // ends processing without calling the callback.
        if (DynamicUrl.IsNullOrEmpty(u)) { return; }
        var resolved = DynamicUrlUtil.GetResolved(u, context);
        if (DynamicUrl.IsNullOrEmpty(resolved)) { return; }

        // Processing is keyed by the resolved URL, so two raw URLs that resolve alike share one
        // cache entry and one callback call.
        var pi = PathInfoFromCache(resolved, context);
        // An already processed URL keeps this cached decision, so it is rewritten exactly like its
        // first occurrence without the callback being called again.
        var change = pi.ChangeUrl;

        if (!IsProcessed(resolved))
        {
            MarkAsProcessed(resolved);
            // The callback only gets a current path to rewrite when the cache decided the URL is a
            // file to change; otherwise it starts from an empty string.
            var path = pi.ChangeUrl ? resolved.Path : string.Empty;

            // Passes the raw URL twice, the rewritable path, the located path from the cache, the
            // source level and the directory flag; the callback's value of path decides what
            // follows.
            iterator(u, context, ref path, pi.Url.Path, u, source, processDirectories);
            // An empty or null path after the callback leaves the cached decision as it was.
            if (!string.IsNullOrEmpty(path))
            {
                var oldPath = u.Path;
                // Trimmed before comparison, so for example " /a.png " and "/a.png" count as the
                // same path.
                path = path.Trim();
                // Taken only inside a scheduled item's context when the path really changed. For
                // example, u.Path "a.png" rewritten to "S1/a.png" under item S1 is stored per item
                // instead of being written into the URL.
                if (processContextSensitivePaths && ( resolved.DeploymentBehavior == DeploymentBehavior.ContextSensitivePath || 
                                                       resolved.DeploymentBehavior == DeploymentBehavior.TreatAsStaticFile) &&
                    context is ZalvaTro.Download.Context.ScheduledContentContext scheduledItemContext && oldPath != path)
                {
                    // If so, save given the scheduled item context(!)
                    change = false;
                    // Creates the per-item map on first use; a later path for the same raw URL
                    // under the same item replaces the earlier one.
                    if (!_contextSensitiveLocations.TryGetValue(scheduledItemContext.ScheduledItem, out var csl))
                    {
                        csl = new Dictionary<DynamicUrl, DynamicUrl>();
                        _contextSensitiveLocations[scheduledItemContext.ScheduledItem] = csl;
                    }
                    var oldPathWithOriginalDeploymentBehavior = new DynamicUrl(path)
                    {
                        DeploymentBehavior = u.DeploymentBehavior
                    };

                    // The stored value keeps the raw URL's deployment behavior. Unmarking right
                    // after lets the same resolved URL reach the callback again under another
                    // scheduled item, so each item records its own path.
                    csl[u] = oldPathWithOriginalDeploymentBehavior;

                    // Without this, some content will not get syncChecked properly
                    UnmarkAsProcessed(resolved);
                }
                else
                {
                    // Dynamic URLs are never rewritten: the cache entry is switched off for every
                    // later occurrence, and only the deployment behavior is copied onto it.
                    if( resolved.DeploymentBehavior == DeploymentBehavior.TreatAsDynamicDen || 
                        resolved.DeploymentBehavior == DeploymentBehavior.TreatAsDynamicNative )
                    {
                        pi.ChangeUrl = false;
                        change = false;

                        pi.Url.DeploymentBehavior = u.DeploymentBehavior;
                    }
                    else
                    {
                        // Save for all contexts(!)
                        pi.Url = (DynamicUrl)u.Clone();

                        // The new path is used only if it names a file; otherwise the cache holds
                        // a plain clone of the raw URL, so later hits reassign the URL's current
                        // values.
                        var oldPathWithOriginalDeploymentBehavior = new DynamicUrl(path)
                        {
                            DeploymentBehavior = u.DeploymentBehavior
                        };

                        if (DynamicUrlUtil.IsFile(oldPathWithOriginalDeploymentBehavior, context))
                        {
                            pi.Url = oldPathWithOriginalDeploymentBehavior;
                        }
                        // From here on, every occurrence of this resolved URL is overwritten with
                        // pi.Url, including ones the cache had marked as unchanged.
                        pi.ChangeUrl = true;
                        change = true;
                    }
                }
            }
        }

        // Writes the decision back into the model's URL object; the context-sensitive and dynamic
        // branches leave it untouched.
        if (change)
        {
            u.Assign(pi.Url);
        }
    }

    private void IteratePathsUserInput(ZalvaTro.Download.Context.IPlayerContext context, UserInput ui, bool processDirectories, ILevel content, PathIteratorCallback iterator) {
        IteratePathsDynamicUrl(context, ui.BackgroundUrl, processDirectories, true, content, iterator);
    }

    /// <summary>
    /// Walks the <paramref name="content"/>, iterating over "every" file path
    /// with a string reference in the <paramref name="iterator"/>.
    /// </summary>
    public void IteratePathsContent(ZalvaTro.Download.Context.IPlayerContext context, Content c, PathIteratorCallback iterator) {
        // Content is deduplicated per context and content pair, so the same content reached
        // through different scheduled items is walked once for each.
        var tuple = Tuple.Create(context, c);
        // This check reads the set directly rather than calling IsProcessed, so content
        // deduplication still applies in the no-cache subclasses.
        if (!(null == iterator || null == c || _processedItems.Contains(tuple))) {
            _processedItems.Add(tuple);

            // Additional resources and subtitle files are the only content URLs visited with
            // directories allowed.
            foreach (var s in c.AdditionalResources) {
                IteratePathsDynamicUrl(context, s, true, true, c, iterator);
            }
            if (c is VideoContent v) {
                foreach (var s in v.SubtitleFiles) {
                    if (s.Value != null) {
                        IteratePathsDynamicUrl(context, s.Value, true, true, v, iterator);
                    }
                }
            }
            foreach (DynamicUrl u in c.Urls) {
                IteratePathsDynamicUrl(context, u, false, true, c, iterator);
            }
            // Child contents are only followed outside a scheduled-item context. A child id that
            // FindContent cannot match yields null, which the recursive call ignores.
            if (!(context is ZalvaTro.Download.Context.ScheduledContentContext)) {
                foreach (Guid o in c.Contents.Values) {
                    var content = context.DataHelper.FindContent(o);
                    IteratePathsContent(context, content, iterator);
                }
            }
            if (null != c.PrePlayUserInput) {
                IteratePathsUserInput(context, c.PrePlayUserInput, false, c, iterator);
            }

            // Type-specific URLs are visited last; content types not listed here contribute only
            // the common URLs above.
            switch (c) {
                case ClockContent clock: {
                        var l = clock.Layout;
                        IteratePathsDynamicUrl(context, l.Background, false, true, clock, iterator);
                        foreach (DynamicUrl u in l.Urls) {
                            IteratePathsDynamicUrl(context, u, false, true, clock, iterator);
                        }
                        IteratePathsFreeFormItemDataList(context, l.ItemData, clock, iterator);
                        break;
                    }
                case SlotTopperContent s: {
                        IteratePathsDynamicUrl(context, s.BitmapFontLocation, false, true, s, iterator);

                        var l = s.Layout;
                        if (null != l) {
                            IteratePathsDynamicUrl(context, l.Background, false, true, s, iterator);
                            foreach (DynamicUrl u in l.Urls) {
                                IteratePathsDynamicUrl(context, u, false, true, s, iterator);
                            }
                            IteratePathsFreeFormItemDataList(context, l.HeaderItemData, s, iterator);
                        }
                        break;
                    }
                case EventListContent e: {
                        IteratePathsDataFormat(context, e.DataFormat, e, iterator);
                        IteratePathsEventListLayout(context, e.Layout, e, iterator);
                        IterateJoins(context, e, iterator);
                        break;
                    }
                case ChartContent chart: {
                        IteratePathsDataFormat(context, chart.DataFormat, chart, iterator);
                        IterateJoins(context, chart, iterator);
                        break;
                    }
                case MapContent map: {
                        foreach (DynamicUrl u in map.FloorUrls) {
                            IteratePathsDynamicUrl(context, u, false, true, map, iterator);
                        }

                        if (null != map.YouAreHereMarkerImage) {
                            IteratePathsMarkerImage(context, map.YouAreHereMarkerImage, map, iterator);
                        }
                        break;
                    }
                //Adding support for deploying formatTemplate's used content.
                case FormatTemplate formatTemplate:
                    {
                        // Each format template region is walked as content in its own right, with
                        // the same context.
                        foreach (var formatTemplateRegion in formatTemplate.FormatTemplateRegions)
                            IteratePathsContent(context, formatTemplateRegion, iterator);
                        break;
                    }
            }
        }
    }

    private void IterateJoins<T>(ZalvaTro.Download.Context.IPlayerContext context, T joiner, PathIteratorCallback iterator) where T : IJoinable, ILevel {
        foreach (var j in joiner.Joins) {
            IteratePathsDataFormat(context, j.DataFormat, joiner, iterator);
            IteratePathsDynamicUrl(context, j.DynamicUrl, false, true, j, iterator);
        }
    }

    private void IteratePathsMarkerImage(ZalvaTro.Download.Context.IPlayerContext context, ContentManager.DataModel.Wayfinding.MarkerImage markerImage, ILevel source, PathIteratorCallback iterator) {
        IteratePathsDynamicUrl(context, markerImage.ImageUrl, false, true, source, iterator);
    }

    /// <summary>
    /// A good starting point, from an API perspective at least, when you aren't
    /// sure if you're dealing with a Location, Channel, or Playlist instance.
    /// </summary>
    /// <remarks>
    /// This method was first created to support the <see cref="ZalvaTro.Download.Editor.Engine.Deployer"/>
    /// which required a generic means of handling any ILevel object that came it's way.
    /// </remarks>
    public void IteratePathsLevel(ZalvaTro.Download.Context.IPlayerContext context, ILevel level, PathIteratorCallback iterator) {
        // Content goes straight to the content walk and is not checked against IsProcessed here;
        // other levels are checked first.
        if (level is Content content) {
            IteratePathsContent(context, content, iterator);
        }
        else if (!IsProcessed(level)) {
            if (level is ExternallyReferencedLevel l) {
                switch (level) {
                    case Location location:
                        IteratePathsLocation(context, location, iterator);
                        break;
                    case Channel channel: {
                            // A top-level channel gets a BasicContext, whereas channels found
                            // under a location or in a node list get a PlayerContext.
                            ZalvaTro.Download.Context.IPlayerContext channelContext = new ZalvaTro.Download.Context.BasicContext(channel, context.DataHelper);
                            IteratePathsChannel(channelContext, iterator);
                            break;
                        }
                    case Playlist playlist:
                        IteratePathsPlaylist(context, playlist, iterator);
                        break;
                    default:
                        IteratePathsScheduledContent(context, l, iterator);
                        break;
                }
            }
        }

        // Runs after every level, including content, so context-sensitive paths collected by this
        // walk and earlier ones are reconciled before returning.
        ProcessContextSensitivePaths(context, iterator);
    }

    private void ProcessContextSensitivePaths(ZalvaTro.Download.Context.IPlayerContext context, PathIteratorCallback iterator)
    {
        // The map is only emptied by Reset, so each call reprocesses every entry gathered since
        // then.
        if (_contextSensitiveLocations.Any())
        {
            IDictionary<DynamicUrl, ISet<Tuple<IScheduled, DynamicUrl>>> revLocations = new Dictionary<DynamicUrl, ISet<Tuple<IScheduled, DynamicUrl>>>();
            IDictionary<DynamicUrl, string> varNamesMap = new Dictionary<DynamicUrl, string>();
            // First pass: publish each item's path as a variable and record which items produced
            // which paths for each URL.
            foreach (var x in _contextSensitiveLocations)
            {
                // Retrieveing the context's parent ILevel.
                var scheduledItem = x.Key;
                var parent = scheduledItem as ILevel;

                foreach (var y in x.Value)
                {
                    // du: context sensitive dynamic url, and context sensitive path(cuPath)
                    var du = y.Key;
                    var cuPath = y.Value;

                    // One variable name per URL, built from its UniqueId plus "_path", shared by
                    // every scheduled item that has a path for it.
                    var pathVarName = varNamesMap.ContainsKey(du) ? varNamesMap[du] : (du.UniqueId + "_path");
                    varNamesMap[du] = pathVarName;

                    // Each item's variable holds that item's own path, which the second pass may
                    // reference as %name%.
                    scheduledItem.Variables[pathVarName] = cuPath.Path;
                    
                    // Revisits a clone of the URL in the item's context with context-sensitive
                    // handling off, so the callback runs again without the results being recorded
                    // a second time.
                    IteratePathsDynamicUrl(new ZalvaTro.Download.Context.ScheduledContentContext(context, scheduledItem), (DynamicUrl)du.Clone(), false, false, parent, iterator);

                    if (!revLocations.TryGetValue(du, out var ss))
                    {
                        ss = new HashSet<Tuple<IScheduled, DynamicUrl>>();
                        revLocations[du] = ss;
                    }
                    ss.Add(Tuple.Create(scheduledItem, cuPath));
                }
            }

            // Second pass: for each URL, decide between one shared path and a per-item variable.
            foreach (var x in varNamesMap)
            {
                var du = (DynamicUrl) x.Key.Clone();
                // Looks up with a clone, so the set is found only if a clone of the URL compares
                // equal to the original key.
                var ss = revLocations[du];
                ISet<DynamicUrl> urls = new HashSet<DynamicUrl>();
                foreach (var item in ss)
                {
                    urls.Add(item.Item2);
                }
                // For example, items A and B both recording "x/a.png" give a single distinct path,
                // while "A/a.png" and "B/a.png" give two.
                bool all = urls.Count == 1;
                foreach (var item in ss)
                {
                    DynamicUrl uFound = null;
                    // Finds the URL object stored in this item's map, which is the model's own URL
                    // from the walk, so the assignment below changes the model.
                    foreach (var key in _contextSensitiveLocations[item.Item1].Keys)
                    {
                        if (key.Equals(du))
                        {
                            uFound = key;
                            break;
                        }
                    }
                    if (null != uFound)
                    {
                        if (all)
                        {
                            // With a single shared path, the URL takes that path directly, and the
                            // variable is removed from scheduled content items as no longer
                            // needed.
                            uFound.Assign(urls.First());
                            if (item.Item1 is ScheduledContent sc)
                            {
                                sc.Variables.Remove(x.Value);
                            }
                        }
                        else
                        {
                            // With differing paths, the URL points at the variable, so each
                            // scheduled item supplies its own path through it.
                            uFound.Path = "%" + x.Value + "%";
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is a good starting point, as a <see cref="PathIterator"/> client, when you wish
    /// to descend from the common root of all Deployment Data objects(i.e. a <see cref="Machine"/>)
    /// in order to iterate over every file path referenced during a deployment to a specific
    /// <paramref name="deployData.FindMachine"/>.
    /// </summary>
    public void IteratePathsDeploymentData(DeploymentData deployData, PathIteratorCallback iterator) {
        if (null == deployData) {
            throw new ArgumentNullException(nameof(deployData));
        }
        // The context for the whole walk is built from the machine found in the deployment data.
        ZalvaTro.Download.Context.IPlayerContext context = new ZalvaTro.Download.Context.BasicContext(deployData.FindMachine(), deployData);

        IteratePathsLocation(context, deployData.Company, iterator);

        // Load up the app contentFeedItems that exist only for the Item Details URLs
        foreach (Content appContent in deployData.AppContentFeedItems) {
            IteratePathsContent(context, appContent, iterator);
        }

        // Reconciles context-sensitive paths once, after the location tree and all app content
        // feed items have been walked.
        ProcessContextSensitivePaths(context, iterator);
    }

    private void IteratePathsLocation(ZalvaTro.Download.Context.IPlayerContext context, ILevel location, PathIteratorCallback iterator) {
        if (!IsProcessed(location)) {
            // Only child locations, channels and playlists are followed; any other node type is
            // ignored.
            foreach (ExternallyReferencedLevel node in location.Nodes) {
                if (node != null) {
                    switch (node) {
                        case Location child:
                            IteratePathsLocation(context, child, iterator);
                            break;
                        case Channel channel: {
                                // Each channel gets a fresh context built for that channel, which
                                // IteratePathsChannel reads as context.Channel.
                                ZalvaTro.Download.Context.IPlayerContext channelContext = new ZalvaTro.Download.Context.PlayerContext(channel, context.DataHelper);
                                IteratePathsChannel(channelContext, iterator);
                                break;
                            }
                        case Playlist playlist:
                            // Playlists under a location go straight to the scheduled content
                            // walk, so they are not added to the processed set as
                            // IteratePathsPlaylist would do.
                            IteratePathsScheduledContent(context, playlist, iterator);
                            break;
                    }
                }
            }

            // The location is marked only after all its children are walked.
            MarkAsProcessed(location);
        }
    }

    private void IteratePathsPlaylist(ZalvaTro.Download.Context.IPlayerContext context, ILevel playlist, PathIteratorCallback iterator) {
        if (!IsProcessed(playlist)) {
            // Marks after walking, so only a completed playlist counts as processed.
            IteratePathsScheduledContent(context, playlist, iterator);

            MarkAsProcessed(playlist);
        }
    }

    private void IteratePathsChannel(ZalvaTro.Download.Context.IPlayerContext context, PathIteratorCallback iterator) {
        if (!IsProcessed(context.Channel)) {
            // Every resource contributes its URL and, when present, its data format's URLs, all
            // with the channel as source.
            foreach (ResourceDataSource r in context.Channel.Resources) {
                IteratePathsDynamicUrl(context, r.DynamicUrl, false, true, context.Channel, iterator);
                if (r.DataFormat != null) {
                    IteratePathsDataFormat(context, r.DataFormat, context.Channel, iterator);
                }
            }

            IteratePathsDynamicUrl(context, context.Channel.ScreenFlushImageUrl, false, true, context.Channel, iterator);

            foreach (CustomFont font in context.Channel.Fonts) {
                // Fonts may be directories and are reported with the font itself as source, not
                // the channel.
                IteratePathsDynamicUrl(context, font.FontUrl, true, true, font, iterator);
            }

            if (context.Channel is Machine machine) {
                IteratePathsDynamicUrl(context, machine.DisplayConfigUrl, false, true, context.Channel, iterator);
            }

            // The channel's schedule is walked last, and only then is the channel marked
            // processed.
            IteratePathsScheduledContent(context, context.Channel, iterator);

            MarkAsProcessed(context.Channel);
        }
    }

    private void IteratePathsScheduledContent(ZalvaTro.Download.Context.IPlayerContext context, ILevel node, PathIteratorCallback iterator) {
        // Behaviors and content of a scheduled item are walked in a context built for that item,
        // which is what lets IteratePathsDynamicUrl record paths per item.
        if (node is ScheduledContent item) {
            ZalvaTro.Download.Context.ScheduledContentContext scheduledItemContext = new ZalvaTro.Download.Context.ScheduledContentContext(context, item);
            foreach (InteractiveClickBehavior b in item.ClickBehaviors) {
                IteratePathsInteractiveClickBehavior(scheduledItemContext, b, item, iterator);
            }
            foreach (InteractiveClickBehavior b in item.PlayBehaviors) {
                IteratePathsInteractiveClickBehavior(scheduledItemContext, b, item, iterator);
            }
            foreach (TriggeredBehavior t in item.TriggeredBehaviors) {
                IteratePathsTriggeredBehavior(scheduledItemContext, t, item, iterator);
            }
            // Subclasses can turn this off to visit only the scheduled item's own behavior URLs,
            // not its content.
            if (FollowContentReferences && (item.Content != null)) {
                IteratePathsContent(scheduledItemContext, item.Content, iterator);
            }
        }

        foreach (ExternallyReferencedLevel l in node.Nodes) {
            if (l != null) {
                // Child nodes carry no processed check; a channel child gets a new channel
                // context, and other children inherit the current one.
                ZalvaTro.Download.Context.IPlayerContext newContext = l is Channel channel ? new ZalvaTro.Download.Context.PlayerContext(channel, context.DataHelper) : context;
                IteratePathsScheduledContent(newContext, l, iterator);
            }
        }
    }

    public void Reset()
    {
        // Clears visit state and collected context-sensitive paths but keeps the path cache, so
        // resolution decisions survive into the next walk.
        _processedItems.Clear();
        _contextSensitiveLocations.Clear();
    }

    #region private properties

    /// <summary>
    /// Holds visited levels, resolved URLs and context and content pairs together, so one instance
    /// avoids repeated visits across all of them.
    /// </summary>
    readonly ISet<object> _processedItems = new HashSet<object>();
    /// <summary>
    /// Keyed by resolved URL; entries are shared, so a PathInfo changed for one occurrence affects
    /// all later occurrences.
    /// </summary>
    readonly Dictionary<DynamicUrl, PathInfo> _pathCache = new();
    /// <summary>
    /// For each scheduled item, maps a model URL to the path the callback chose for that item; read
    /// only by ProcessContextSensitivePaths.
    /// </summary>
    readonly Dictionary<IScheduled, Dictionary<DynamicUrl, DynamicUrl>> _contextSensitiveLocations = new();

    /// <summary>
    /// ChangeUrl says whether matching URLs are overwritten, and Url is the value assigned to them
    /// when they are.
    /// </summary>
    private class PathInfo
    {
        public bool ChangeUrl;
        public DynamicUrl Url;
    }

    #endregion

    /// <summary>
    /// Whether or not this instance ought to perform file path synchronization..
    /// </summary>
    public bool ChangeFilePaths { get; init; } = true;
}

public class PathIteratorNoCache : PathIterator {
    /// <summary>
    /// Every item counts as unprocessed, so the callback runs for each URL occurrence and levels
    /// are revisited; content deduplication in IteratePathsContent still applies.
    /// </summary>
    override protected bool IsProcessed(Object item) { return false; }
    override protected void MarkAsProcessed(Object item) { }
}

public class PathIteratorNoCacheNoReferences : PathIteratorNoCache {
    /// <summary>
    /// Scheduled items contribute only their behavior URLs, because their Content is never walked.
    /// </summary>
    protected override bool FollowContentReferences => false;
}
}
