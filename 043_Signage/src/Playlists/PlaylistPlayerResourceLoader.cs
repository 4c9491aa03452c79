/*
 * Turns the channel's own resource data sources and the resources of each scheduled sign app into
 * live data retrievers, and publishes each retriever's item count as a variable. LoadResources
 * first queues the channel-wide resources whose variables fully resolve. It then walks the items
 * one app at a time through ProcessNextApp; an app with a configuration URL pauses the walk until
 * its configuration arrives, and AppResourceSetLoadState resumes it from the asset event. When the
 * walk ends, the queued resources load asynchronously or synchronously and ResourcesLoaded is
 * raised. A single lock guards the retriever map, the per-app variables and the loading flag
 * against retriever callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace Signage.Playlists
{
    /// <summary>
    /// Counts for app resources are kept per scheduled app id and read back through
    /// ScheduledContentVariables; counts for channel-wide resources are written into the player
    /// context.
    /// </summary>
    class PlaylistPlayerResourceLoader : IDisposable, IScheduledContentVariablesContainer
    {
        /// <summary>
        /// Player context of the whole channel; its channel is cloned for each app, and it receives
        /// the channel-wide count variables.
        /// </summary>
        private readonly IPlayerContext _context;

        /// <summary>
        /// True only while an asynchronous load waits for every retriever's first report;
        /// CheckRetrievers clears it when it raises ResourcesLoaded.
        /// </summary>
        private bool _loadingInitialResources;
        private bool _isDisposed;

        /// <summary>
        /// Maps each active retriever to the UniqueId of the scheduled app that owns its resource,
        /// or Guid.Empty for a channel-wide resource; its Count is the total CheckRetrievers waits
        /// for.
        /// </summary>
        private readonly Dictionary<LiveDataRetriever, Guid> _liveDataRetrievers
            = new Dictionary<LiveDataRetriever, Guid>();
        /// <summary>
        /// UniqueIds of the retrievers that have reported at least once; as a set, repeat reports
        /// from one retriever do not raise the count.
        /// </summary>
        private readonly HashSet<Guid> _initializedLiveDataRetrievers = new HashSet<Guid>();
        /// <summary>
        /// Count variables for each scheduled app id, keyed by variable name.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<string, string>> _schedContentVariables
            = new Dictionary<Guid, Dictionary<string, string>>();
        private readonly object _lock = new object();

        public PlaylistPlayerResourceLoader(IPlayerContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Merges one app's computed parameter values and manifest resources into its cloned
        /// channel, then queues each manifest resource that fully resolves against the app's
        /// context, tagged with the app's UniqueId.
        /// </summary>
        private void ApplyConfiguration(ContentManager.DataModel.Apps.ScheduledSignApp schedApp,
            ContentManager.DataModel.Channel channel, IPlayerContext newContext,
            IList<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)> resourcesToLoad,
            IDictionary<ContentManager.DataModel.Apps.ScheduledSignApp, bool> resourceVariableRetrievers)
        {
            var resources = schedApp.App.Manifest?.Resources;
            // The parameter values are written into the channel's variables before the resources
            // are resolved below, so resource variables can refer to them.
            var schedAppParamValues = Apps.AppUtils.ComputeParamValues(schedApp.App.Manifest, schedApp, _context);
            foreach (var schedAppParamValue in schedAppParamValues)
            {
                channel.Variables[schedAppParamValue.Key] = schedAppParamValue.Value;
            }

            if (resources != null && resources.Any())
            {
                // The app's manifest resources go first and the channel's existing resources
                // follow, so the cloned channel carries both.
                var newResourceList = new List<ContentManager.DataModel.ResourceDataSource>(resources);
                if (channel.Resources != null)
                {
                    newResourceList.AddRange(channel.Resources);
                }

                channel.Resources = newResourceList;

                // resourceVariableRetrievers is shared by every app in one LoadResources call.
                // Because of that, only the first ResourcesNeeded for a given app sets
                // e.Resources; later requests for the same app leave it untouched.
                newContext.ResourcesNeeded += (sender, e) =>
                {
                    if (!resourceVariableRetrievers.ContainsKey(schedApp))
                    {
                        e.Resources = (new ResourceVariableRetriever(e.Context, Settings.DownloadService))
                            .Retrieve();
                        resourceVariableRetrievers.Add(schedApp, true);
                    }
                };

                var resolveVisitor = new ResolveVariablesVisitor(newContext);
                foreach (var resource in resources)
                {
                    // Each resource is cloned before resolving, so the manifest's own resource
                    // keeps its unresolved variables.
                    var clonedResource =
                        (ContentManager.DataModel.ResourceDataSource)resource.Clone();
                    resolveVisitor.DynamicVisit(clonedResource);
                    // A resource that still holds variable values after resolving is skipped and
                    // never gets a retriever.
                    if (!clonedResource.ContainsVariableValues)
                    {
                        resourcesToLoad.Add((clonedResource, newContext, schedApp.UniqueId));
                    }
                }
            }
        }

        /// <summary>
        /// Advances the shared enumerator to the next scheduled sign app, skipping every other
        /// item, and handles that one app. It continues either by recursing directly or, for apps
        /// with a configuration URL, later from an asset event. When the enumerator is exhausted,
        /// it hands the whole queue to the async or sync loader.
        /// </summary>
        private void ProcessNextApp(
            IEnumerator<object> itemEnumerator,
            IList<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)> resourcesToLoad,
            IDictionary<ContentManager.DataModel.Apps.ScheduledSignApp, bool> resourceVariableRetrievers,
            bool doAsync = true)
        {
            bool ignoreNonApps = true;
            // The loop only runs past items that are not apps; once an app is found or the items
            // run out, the flag is cleared and this call ends. Any further work happens in the
            // recursive call or the event handler.
            while (ignoreNonApps)
            {
                if (itemEnumerator.MoveNext())
                {
                    if (itemEnumerator.Current is ContentManager.DataModel.Apps.ScheduledSignApp schedApp)
                    {
                        ignoreNonApps = false;
                        // Each app gets its own clone of the channel. Manifest variables and
                        // parameter values written to it therefore stay out of the shared context
                        // and out of other apps.
                        var newChannel = (ContentManager.DataModel.Channel)_context.Channel.Clone();
                        if (schedApp.App.Manifest?.Variables != null)
                        {
                            foreach (var variable in schedApp.App.Manifest.Variables)
                            {
                                // Each manifest variable is a pair whose first element is the name
                                // and whose second is the value.
                                newChannel.Variables[variable[0]] = variable[1];
                            }
                        }

                        var newContext = new PlayerContext(
                            newChannel,
                            _context.DataHelper,
                            null,
                            null);
                        var newSchedContext = new ScheduledContentContext(newContext, schedApp);

                        // With a configuration URL, the rest of the walk is deferred:
                        // AppResourceSetLoadState holds everything needed to apply the
                        // configuration and call ProcessNextApp once AppAssets reports success or
                        // failure.
                        if (!ContentManager.DataModel.DynamicUrl.IsNullOrEmpty(schedApp.ConfigurationUrl))
                        {
                            var appAssets = new Assets.AppAssets(schedApp.App, newContext);
                            var appResLoadState = new AppResourceSetLoadState(
                                    this, newChannel, newSchedContext, schedApp, appAssets,
                                    resourcesToLoad, resourceVariableRetrievers, itemEnumerator, doAsync);

                            appAssets.Error += appResLoadState.AppAssets_Error;
                            appAssets.AppUpdated += appResLoadState.AppAssets_AppUpdated;
                            appAssets.RetrieveAsync(schedApp.ConfigurationUrl, schedApp.ConfigurationUpdateInterval);
                        }
                        else
                        {
                            ApplyConfiguration(schedApp, newChannel, newSchedContext, resourcesToLoad,
                                resourceVariableRetrievers);
                            // With no configuration to fetch, the app is applied at once and the
                            // walk continues in this same call stack.
                            ProcessNextApp(itemEnumerator, resourcesToLoad, resourceVariableRetrievers, doAsync);
                        }
                    }
                }
                else
                {
                    ignoreNonApps = false;

                    // This is reached exactly once per LoadResources call, after the last app has
                    // been applied or skipped.
                    if (doAsync)
                    {
                        LoadResourcesAsync(resourcesToLoad);
                    }
                    else
                    {
                        LoadResourcesSync(resourcesToLoad);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the state of one paused walk across the asynchronous configuration fetch, so
        /// that whichever AppAssets event fires first resumes ProcessNextApp with the same
        /// enumerator, queue and retriever dictionary.
        /// </summary>
        private class AppResourceSetLoadState : IDisposable
        {
            private bool _disposed;

            public AppResourceSetLoadState(
                PlaylistPlayerResourceLoader resourceSetLoader,
                ContentManager.DataModel.Channel channel,
                IPlayerContext playerContext,
                ContentManager.DataModel.Apps.ScheduledSignApp schApp,
                Assets.AppAssets appAssets,
                IList<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)> resourcesToLoad,
                IDictionary<ContentManager.DataModel.Apps.ScheduledSignApp, bool> resourceVariableRetrievers,
                IEnumerator<object> itemEnumerator,
                bool doAsync)
            {
                ResourceSetLoader = resourceSetLoader;
                Channel = channel;
                PlayerContext = playerContext;
                ScheduledApp = schApp;
                AppAssets = appAssets;
                ResourcesToLoad = resourcesToLoad;
                ResourceVariableRetrievers = resourceVariableRetrievers;
                Enumerator = itemEnumerator;
                DoAsync = doAsync;
            }

            ~AppResourceSetLoadState()
            {
                Dispose(false);
            }

            private PlaylistPlayerResourceLoader ResourceSetLoader { get; }
            private ContentManager.DataModel.Channel Channel { get; }
            private IPlayerContext PlayerContext { get; }
            private ContentManager.DataModel.Apps.ScheduledSignApp ScheduledApp { get; }
            private Assets.AppAssets AppAssets { get; }
            private IList<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)> ResourcesToLoad { get; }
            private IDictionary<ContentManager.DataModel.Apps.ScheduledSignApp, bool> ResourceVariableRetrievers { get; }
            private IEnumerator<object> Enumerator { get; }
            private bool DoAsync { get; }

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Only an explicit Dispose unhooks the handlers; from the finalizer it just marks the
            /// object disposed.
            /// </summary>
            private void Dispose(bool isDisposing)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    if (isDisposing)
                    {
                        UnregisterEventHandlers();
                        GC.SuppressFinalize(this);
                    }
                }
            }

            /// <summary>
            /// A failed fetch skips the app: no configuration or resources are applied for it, its
            /// cloned channel is dropped, and the walk moves on to the next app.
            /// </summary>
            public void AppAssets_Error(object sender, Signage.Assets.AssetsErrorEventArgs e)
            {
                UnregisterEventHandlers();
                Logging.Logger.Warn($"Error loading app or app configuration in feed for \"{ScheduledApp}\" " +
                                    $"at {ScheduledApp?.App.DynamicUrl}: {e.RuntimeError}. Skipping app.");
                ResourceSetLoader.ProcessNextApp(Enumerator, ResourcesToLoad,
                    ResourceVariableRetrievers, DoAsync);
                Dispose();
            }

            public void AppAssets_AppUpdated(object sender, EventArgs eventArgs)
            {
                // The handlers are removed first, so a later configuration update or error cannot
                // resume the same walk a second time.
                UnregisterEventHandlers();
                // Fetched configuration values overwrite the scheduled app's parameters before
                // ApplyConfiguration computes parameter values from them.
                foreach (var param in AppAssets.Configuration)
                {
                    ScheduledApp.Configuration.Parameters[param.Key] = param.Value;
                }

                ResourceSetLoader.ApplyConfiguration(
                    ScheduledApp, Channel, PlayerContext, ResourcesToLoad, ResourceVariableRetrievers);

                ResourceSetLoader.ProcessNextApp(Enumerator, ResourcesToLoad,
                    ResourceVariableRetrievers, DoAsync);
                Dispose();
            }

            private void UnregisterEventHandlers()
            {
                AppAssets.Error -= AppAssets_Error;
                AppAssets.AppUpdated -= AppAssets_AppUpdated;
            }
        }

        /// <summary>
        /// Entry point: queues the channel-wide resources that resolve against the shared context,
        /// tagged with a null context and Guid.Empty, then starts the app walk with a fresh
        /// per-call dictionary of resource variable retrievers.
        /// </summary>
        public void LoadResources(IEnumerable<object> items, bool doAsync=true)
        {
            var resourcesToLoad = new List<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)>();

            //Channel-wide resources
            if (_context.Resources != null && _context.Resources.Any())
            {
                var resolveVisitor = new ResolveVariablesVisitor(_context);
                foreach (var resource in _context.Resources)
                {
                    // Channel resources are resolved in place, without cloning, unlike app
                    // resources.
                    resolveVisitor.DynamicVisit(resource);
                    if (!resource.ContainsVariableValues)
                    {
                        resourcesToLoad.Add((resource, null, Guid.Empty));
                    }
                }
            }

            ProcessNextApp(items.GetEnumerator(), resourcesToLoad,
                new Dictionary<ContentManager.DataModel.Apps.ScheduledSignApp, bool>(),
                doAsync);
        }

        /// <summary>
        /// Flattens the playlist into just its scheduled sign apps, in iteration order, and loads
        /// their resources. Setting keepGoing to true on every item means the whole playlist is
        /// visited.
        /// </summary>
        public void LoadResources(ContentManager.DataModel.Playlist playlist, bool doAsync=true)
        {
            var schApps = new List<ContentManager.DataModel.Apps.ScheduledSignApp>();
            playlist.IterateScheduledContent((ContentManager.DataModel.ScheduledContent sc, out bool keepGoing) =>
            {
                keepGoing = true;
                if (sc is ContentManager.DataModel.Apps.ScheduledSignApp schApp)
                {
                    schApps.Add(schApp);
                }
            });

            LoadResources(schApps, doAsync);
        }

        // Entire resource set is loaded if all feeds and file/folder resources were loaded
        // Partil resource set includes any loaded feeds and file/folder resources
        public event EventHandler ResourcesLoaded;

        /// <summary>
        /// Creates, registers and subscribes a retriever for every queued resource, and only then
        /// starts them all. Because of this order, _liveDataRetrievers already holds the full total
        /// when the first callback reaches CheckRetrievers, so ResourcesLoaded cannot fire early.
        /// </summary>
        private void LoadResourcesAsync(IEnumerable<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)> resourcesToLoad)
        {
            _loadingInitialResources = true;

            var retrievers = new List<LiveDataRetriever>();
            foreach (var (resource, newContext, schedContId) in resourcesToLoad)
            {
                // A null context marks a channel-wide resource, which resolves against the
                // loader's own context.
                var playerContext = newContext ?? _context;

                var ldr = Settings.DownloadService.CreateLiveDataRetriever(resource, playerContext, null);
                lock (_lock)
                {
                    _liveDataRetrievers[ldr] = schedContId;
                }
                ldr.DataUpdated += Retriever_DataUpdated;
                ldr.FatalError += Retriever_FatalError;
                ldr.NoData += Retriever_NoData;
                ldr.ProcessFiltersPeriodically(resource.UpdateInterval);

                retrievers.Add(ldr);
            }

            foreach (var ldr in retrievers)
            {
                ldr.ExecuteAsync();
            }

            // An empty queue produces no callbacks, so ResourcesLoaded is raised here instead.
            if (!resourcesToLoad.Any())
            {
                OnResourcesLoaded();
            }
        }

        /// <summary>
        /// Runs each retriever to completion one after another. A failed load is logged and counted
        /// as zero items. ResourcesLoaded is raised once, after the loop. _loadingInitialResources
        /// stays false here, so later retriever updates do not raise it again.
        /// </summary>
        private void LoadResourcesSync(IEnumerable<(ContentManager.DataModel.ResourceDataSource, IPlayerContext, Guid)> resourcesToLoad)
        {
            foreach (var (resource, newContext, schedContId) in resourcesToLoad)
            {
                var playerContext = newContext ?? _context;

                var ldr = Settings.DownloadService.CreateLiveDataRetriever(resource, playerContext, null);

                IEnumerable<ContentManager.DataModel.Event> eventData = null;
                try
                {
                    eventData = ldr.Execute();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn($"Unexpected error when loading data for resources (label={resource.Label}).", ex);
                }

                _liveDataRetrievers[ldr] = schedContId;
                ldr.DataUpdated += Retriever_DataUpdated;
                ldr.FatalError += Retriever_FatalError;
                ldr.NoData += Retriever_NoData;
                ldr.ProcessFiltersPeriodically(resource.UpdateInterval);
                UpdateCountVariable(eventData, ldr);
            }

            OnResourcesLoaded();
        }

        /// <summary>
        /// Publishes the number of items a retriever returned as "Label.Count", in invariant
        /// culture; null data counts as 0. For example, a retriever labelled News with 5 events
        /// gives News.Count = "5".
        /// </summary>
        private void UpdateCountVariable(IEnumerable<ContentManager.DataModel.Event> eventData, LiveDataRetriever retriever)
        {
            var eventDataCount = eventData?.Count() ?? 0;
            var value = eventDataCount.ToString(ContentManager.Util.I18n.InvariantCulture);
            var name = retriever.Label + ".Count";

            Guid schedContentId;
            bool found;
            lock (_lock)
            {
                found = _liveDataRetrievers.TryGetValue(retriever, out schedContentId);
            }

            // App-owned counts go to the per-app store. An untracked retriever or a channel-wide
            // one (Guid.Empty) sets a runtime variable on the shared context and stores the data
            // itself under "ResourceSet_" plus the label.
            if (found && schedContentId != Guid.Empty)
            {
                AddSchedContentVariable(schedContentId, name, value);
            }
            else
            {
                _context.Objects["ResourceSet_" + retriever.Label] = eventData;
                _context.SetRuntimeVariable(name, value);
            }
        }

        /// <summary>
        /// Creates the app's variable dictionary on first use; a repeated name overwrites the
        /// earlier value.
        /// </summary>
        private void AddSchedContentVariable(Guid schedContentId, string varName, string varValue)
        {
            lock (_lock)
            {
                if (!_schedContentVariables.TryGetValue(schedContentId, out var vars))
                {
                    vars = new Dictionary<string, string>();
                    _schedContentVariables[schedContentId] = vars;
                }
                vars[varName] = varValue;
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can read it while retrievers keep
        /// updating; an unknown id yields an empty dictionary.
        /// </summary>
        public IDictionary<string, string> ScheduledContentVariables(Guid schedContentId)
        {
            IDictionary<string, string> scVars = new Dictionary<string, string>();

            lock (_lock)
            {
                if (_schedContentVariables.TryGetValue(schedContentId, out var scVars2))
                {
                    scVars = new Dictionary<string, string>(scVars2);
                }
            }

            return scVars;
        }

        /// <summary>
        /// Every retriever handler returns quietly once the loader is disposed, since callbacks can
        /// still arrive from other threads during teardown.
        /// </summary>
        private void Retriever_DataUpdated(object sender, LiveDataEventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
            }

            try
            {
                var ldr = (LiveDataRetriever) sender;
                UpdateCountVariable(e.Data, ldr);
                CheckRetrievers(ldr);
            } catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error when when handling updated data for resources.", ex);
            }
        }

        /// <summary>
        /// A fatal error still counts as that retriever's first report, so one failing feed does
        /// not hold back ResourcesLoaded; its count variable is left unchanged.
        /// </summary>
        private void Retriever_FatalError(object sender, ContentManager.Util.RuntimeErrorEventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
            }

            CheckRetrievers((LiveDataRetriever) sender);
            Logging.Logger.Warn("Unexpected error when when retrieving data for resources.", e.RuntimeError.Exception);
            // exception is caught by ZALVATRO.Download library so don't need to catch it here
        }

        /// <summary>
        /// A report of no data sets the count variable to 0 and counts as that retriever's first
        /// report.
        /// </summary>
        private void Retriever_NoData(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }
            }

            try
            {
                var ldr = (LiveDataRetriever) sender;
                UpdateCountVariable(null, ldr);
                CheckRetrievers(ldr);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected error when when handling no data for resources.", ex);
            }
        }

        private void OnResourcesLoaded()
        {
            ResourcesLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises ResourcesLoaded once per asynchronous load: when the number of distinct
        /// retrievers that have reported equals the number registered. For example, with 3
        /// retrievers the event fires on the third distinct report, and later reports are ignored.
        /// The event is raised outside the lock so that handlers cannot deadlock against it.
        /// </summary>
        private void CheckRetrievers(LiveDataRetriever ldr)
        {
            bool shouldNotify = false;
            lock (_lock)
            {
                if (_loadingInitialResources)
                {
                    if (!_initializedLiveDataRetrievers.Contains(ldr.UniqueId))
                    {
                        _initializedLiveDataRetrievers.Add(ldr.UniqueId);
                    }

                    if (_initializedLiveDataRetrievers.Count == _liveDataRetrievers.Count)
                    {
                        _loadingInitialResources = false;
                        shouldNotify = true;
                    }
                }
            }

            if (shouldNotify)
            {
                OnResourcesLoaded();
            }
        }


        /// <summary>
        /// The finalizer passes false, which releases nothing; retrievers are only disposed through
        /// Dispose.
        /// </summary>
        ~PlaylistPlayerResourceLoader()
        {
            Dispose(false);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The check and the teardown run under the lock, so a second call returns early and
        /// handlers already past their disposed check cannot race the clearing of the map.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_lock)
                {
                    if (_isDisposed)
                        return;

                    DisposeLiveDataRetrievers();
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Each retriever is unhooked before being disposed, so disposal cannot call back into this
        /// loader; the map is then cleared. The caller must hold _lock.
        /// </summary>
        private void DisposeLiveDataRetrievers()
        {
            foreach (var ldr in _liveDataRetrievers.Keys)
            {
                ldr.DataUpdated -= Retriever_DataUpdated;
                ldr.FatalError -= Retriever_FatalError;
                ldr.NoData -= Retriever_NoData;
                ldr.Dispose();
            }

            _liveDataRetrievers.Clear();
        }

        #endregion
    }
}
