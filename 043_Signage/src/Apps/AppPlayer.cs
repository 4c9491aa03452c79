/*
 * Plays a scheduled app by running a child playlist player built from the app's deployment data. A
 * play request creates the app assets, starts retrieving the app configuration and returns Wait.
 * Playback begins only when those assets raise AppUpdated. That handler moves to the owning
 * thread, merges the parameter values into a cloned machine, replaces the child playlist player
 * and starts it. The child's events are forwarded to the host playlist player, which is the region
 * player's playlist player when a region hosts this app, or else the host player itself. The
 * child's template-stopped event decides whether the app loops, stops or reports that it cannot
 * play.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using Signage.Assets;
using Signage.Contents;
using Signage.ContentSets;
using Signage.PersistentVariables;
using Signage.Playlists;
using Signage.Regions;
using Signage.Templates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Signage.Apps
{
    public class AppPlayer : TypedContentPlayer<SignApp>
    {
        /// <summary>
        /// Child player created by ProcessApp and replaced on every app update. It is cleared
        /// before it is disposed, so later code reading it sees null rather than a disposed player.
        /// </summary>
        private PlaylistPlayer _playlistPlayer;
        /// <summary>
        /// Set only by OnAppLoaded, so once true it stays true across app updates. When the last
        /// candidate stops, it separates "nothing played successfully" from a normal end of the
        /// playlist.
        /// </summary>
        private bool _appLoaded;

        public AppPlayer(SignApp app, InitialState state, PlaylistPlayer parentPlaylistPlayer)
            : base(app, state)
        {
            ParentPlayer = parentPlaylistPlayer;
            // Zeroing the duration keeps the derived ContentUseExactDuration false. The
            // template-stopped handler then stops the app when its playlist reaches the last
            // candidate, instead of restarting the playlist.
            if (!ContentUseExactDuration)
            {
                OverrideContentDuration(TimeSpan.Zero);
            }
        }

        public AppPlayer(SignApp app, InitialState state) : this(app, state, null)
        {
        }

        public PlaylistPlayer ParentPlayer { get; private set; }

        public PlaylistPlayer PlaylistPlayer => _playlistPlayer;

        private AppAssets TypedAssets => (AppAssets) Assets;

        /// <summary>
        /// Exact duration applies only when the base enables it and the duration is positive. For
        /// example, base true with a zero duration gives false.
        /// </summary>
        protected override bool ContentUseExactDuration => base.ContentUseExactDuration && ContentDuration > TimeSpan.Zero;

        internal bool UseExactDuration => ContentUseExactDuration;

        /// <summary>
        /// Nothing plays yet. Playback starts from HandleAppUpdated once the new assets raise
        /// AppUpdated after retrieving the configuration.
        /// </summary>
        protected override PlayRequestResult HandlePlayRequested()
        {
            SetAssets(new AppAssets(TypedContent, Context));
            TypedAssets.RetrieveAsync(ScheduledApp.ConfigurationUrl, ScheduledApp.ConfigurationUpdateInterval);
            return PlayRequestResult.Wait;
        }

        protected override void HandleAssetsChanging()
        {
            // Detaches from the outgoing assets so that an update from a replaced instance cannot
            // restart this player.
            if (TypedAssets != null)
            {
                TypedAssets.AppUpdated -= TypedAssets_AppUpdated;
            }
            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            // Attaches to whichever assets are now current, so that their AppUpdated events drive
            // HandleAppUpdated.
            if (TypedAssets != null)
            {
                TypedAssets.AppUpdated += TypedAssets_AppUpdated;
            }
            base.HandleAssetsChanged();
        }

        private void TypedAssets_AppUpdated(object sender, EventArgs e)
        {
            // BeginInvoke queues the work on the owning thread and returns at once. The update is
            // processed later, not inside the asset's callback.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(HandleAppUpdated));
            }
            else
            {
                HandleAppUpdated();
            }
        }

        private void HandleAppUpdated()
        {
            // An update that arrives after disposal, or while playback cannot be interrupted, is
            // dropped here rather than deferred.
            if (IsDisposed || !CanInterruptPlayback)
            {
                return;
            }

            ProcessApp();

            // Checked again because ProcessApp disposes the previous child player, and this player
            // may have been disposed in the meantime.
            if (IsDisposed)
            {
                return;
            }

            // Asks listeners for a view. Only when one is supplied are the child's plugins set up,
            // using the host playlist player's catalog and DLL directories.
            var playlistPlayerViewArgs = new FieldEventArgs<IPlaylistPlayerView>();
            OnNeedPlaylistPlayerView(this, playlistPlayerViewArgs);
            if (playlistPlayerViewArgs.Value != null)
            {
                PlaylistPlayer hostPlaylistPlayer = HostRegionPlayer == null ? (PlaylistPlayer) HostPlayer : HostRegionPlayer.PlaylistPlayer;
                _playlistPlayer.InitializePlugins(playlistPlayerViewArgs.Value, hostPlaylistPlayer.PluginManager.CatalogDirectories, hostPlaylistPlayer.PluginManager.DllDirectory);
            }

            OnFontsNeeded();

            // A player that is already running is asked to reset rather than being started a
            // second time.
            if (IsPlaying)
            {
                OnResetRequested(EventArgs.Empty);
            }
            else
            {
                Start();
            }

            try
            {
                // Impressions are triggered only when no region hosts this app.
                bool triggerImpressions = HostRegionPlayer == null;
                _playlistPlayer.StartInternal(triggerImpressions);
            }
            catch (InvalidOperationException ioe)
            {
                // A child that cannot start is reported as unable to play, and this player
                // disposes itself.
                InvokeUnableToPlay(ioe);
                Dispose();
            }
        }

        public event EventHandler FontsNeeded;

        protected virtual void OnFontsNeeded()
        {
            FontsNeeded?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<FieldEventArgs<IPlaylistPlayerView>> NeedPlaylistPlayerView;

        protected virtual void OnNeedPlaylistPlayerView(object sender, FieldEventArgs<IPlaylistPlayerView> e)
        {
            NeedPlaylistPlayerView?.Invoke(sender, e);
        }

        /// <summary>
        /// Uses its own OutTransition only when a sibling is scheduled. If that gives nothing, it
        /// tries the region-based computation under a region host. If that also gives nothing and
        /// this app is the last candidate of an enclosing app's playlist, it takes that app's
        /// result, recursing through nested apps.
        /// </summary>
        public TransitionData ComputeOutTransitionData()
        {
            TransitionData outTransitionData = null;
            if (HasScheduledSibling())
            {
                outTransitionData = OutTransition;
            }

            if (outTransitionData == null)
            {
                if (HostPlayer is RegionPlayer)
                {
                    outTransitionData = ComputeOutTransitionData(out _);
                }

                if (outTransitionData == null)
                {
                    if (HostPlayer is PlaylistPlayer candidatePlaylistPlayer && candidatePlaylistPlayer.ParentPlayer is AppPlayer parentAppPlayer && parentAppPlayer.PlaylistPlayer.IsLastCandidate(ScheduledApp))
                    {
                        outTransitionData = parentAppPlayer.ComputeOutTransitionData();
                    }
                }
            }

            return outTransitionData;
        }

        /// <summary>
        /// With no region host, a sibling exists when the host playlist has more than one
        /// candidate. For example, one candidate gives false, so ComputeOutTransitionData skips
        /// this app's own OutTransition.
        /// </summary>
        protected override bool HasScheduledSibling()
        {
            bool scheduledSibling = false;
            if (HostRegionPlayer == null)
            {
                if (HostPlayer is PlaylistPlayer hostPlaylistPlayer)
                {
                    scheduledSibling = hostPlaylistPlayer.CandidateCount > 1;
                }
            }
            else
            {
                scheduledSibling = base.HasScheduledSibling();
            }

            return scheduledSibling;
        }

        private void ProcessApp()
        {
            // Values computed from the manifest are then overwritten by any asset configuration
            // entries with the same key.
            IDictionary<string, string> paramValues = AppUtils.ComputeParamValues(TypedAssets.Manifest, ScheduledApp, Context);

            ApplyAssetsConfiguration(paramValues);

            // The merged values go into the clone's Variables, not into the machine returned by
            // FindMachine.
            Machine player = (Machine) TypedAssets.DeploymentData.FindMachine().Clone();
            foreach (var kvp in paramValues)
            {
                player.Variables[kvp.Key] = kvp.Value;
            }

            var schedAppContext = new ScheduledAppContext(Context, ScheduledApp, player, TypedAssets.DeploymentData);
            // Resource variables are resolved against a context built from the updated clone, so
            // they see the merged values.
            ResolveVariablesForResources(schedAppContext, player);

            // Captured before the old child is disposed. The new child takes the host's playlist
            // service and preview flag.
            PlaylistPlayer hostPlaylistPlayer = HostPlaylistPlayer;
            if (_playlistPlayer != null)
            {
                DisposePlaylistPlayer(true);
            }
            _playlistPlayer = new PlaylistPlayer(player.Playlist, schedAppContext, this, hostPlaylistPlayer.PlaylistPlayerService)
            {
                IsPreviewing = hostPlaylistPlayer.IsPreviewing
            };
            // Every subscription made here is removed again in DisposePlaylistPlayer when it is
            // called with disposing true.
            _playlistPlayer.TemplatePlayed += PlaylistPlayer_TemplatePlayed;
            _playlistPlayer.TemplatePlayerStopped += PlaylistPlayer_TemplatePlayerStopped;
            _playlistPlayer.RuntimeError += PlaylistPlayer_RuntimeError;
            _playlistPlayer.SetPersistentVariableReceived += PlaylistPlayer_SetPersistentVariableReceived;
            _playlistPlayer.UnsetPersistentVariableReceived += PlaylistPlayer_UnsetPersistentVariableReceived;
            _playlistPlayer.FirstContentItemStarting += PlaylistPlayer_FirstContentItemStarting;
            _playlistPlayer.RegionPlayerContentPlayerAfterStart += PlaylistPlayer_RegionPlayerContentPlayerAfterStart;
            _playlistPlayer.RegionPlayerContentPlayerStopping += PlaylistPlayer_RegionPlayerContentPlayerStopping;
            _playlistPlayer.CategoryStart += PlaylistPlayer_CategoryStart;
            _playlistPlayer.CategoryStop += PlaylistPlayer_CategoryStop;
            _playlistPlayer.AppPlayerAfterStart += PlaylistPlayer_AppPlayerAfterStart;
            _playlistPlayer.AppPlayerStopping += PlaylistPlayer_AppPlayerStopping;
        }

        private void PlaylistPlayer_FirstContentItemStarting(object sender, EventArgs e)
        {
            // A disposed player neither marks itself loaded nor raises AppLoaded.
            if (IsDisposed)
            {
                return;
            }

            OnAppLoaded();
        }

        /// <summary>
        /// Configuration entries win over computed values. For example, computed {a:1} with
        /// configuration {a:2, b:3} gives {a:2, b:3}. A null configuration leaves the dictionary
        /// unchanged.
        /// </summary>
        private void ApplyAssetsConfiguration(IDictionary<string, string> paramValues)
        {
            if (TypedAssets.Configuration != null)
            {
                foreach (var kvp in TypedAssets.Configuration)
                {
                    paramValues[kvp.Key] = kvp.Value;
                }
            }
        }

        private static void ResolveVariablesForResources(ScheduledAppContext schedAppContext, Machine player)
        {
            IEnumerable<ResourceDataSource> resources = player.Resources;
            // A null or empty resource list is skipped. Otherwise each resource gets its own
            // visitor.
            if (resources != null && resources.Any())
            {
                foreach (ResourceDataSource resource in resources)
                {
                    new ResolveVariablesVisitor(schedAppContext).DynamicVisit(resource);
                }
            }
        }

        private void PlaylistPlayer_TemplatePlayed(object sender, FieldEventArgs<IAnyPlayer> e)
        {
            OnTemplatePlayed(e);
        }

        private void OnTemplatePlayed(FieldEventArgs<IAnyPlayer> e)
        {
            // The event is forwarded only when the parent playlist player is top-level, meaning it
            // has no ParentPlayer of its own. With no parent it is dropped.
            if (ParentPlayer != null && ParentPlayer.ParentPlayer == null)
            {
                ParentPlayer.OnTopTemplatePlayed(e);
            }
        }

        private ScheduledSignApp ScheduledApp => (ScheduledSignApp) ScheduledContent;

        private void PlaylistPlayer_TemplatePlayerStopped(object sender, TemplatePlayerStopEventArgs e)
        {
            // Only the last candidate matters. The checks run in order: stalled means no items;
            // never loaded means no item succeeded; otherwise the child restarts under an exact
            // duration, or the app stops as Elapsed.
            if (e.AtLastCandidate)
            {
                if (e.TemplatePlayer.IsStalled)
                {
                    var msg = $"App {ScheduledApp.Name} has no items to play.";
                    InvokeUnableToPlay(msg, null, true);
                    return;
                }

                if (!_appLoaded)
                {
                    var msg = $"App {ScheduledApp.Name} has no items that played successfully.";
                    InvokeUnableToPlay(msg, null, true);
                    return;
                }

                if (ContentUseExactDuration)
                {
                    _playlistPlayer.StartInternal(true);
                }
                else
                {
                    Stop(ContentPlayerStopReason.Elapsed);
                }
            }
        }

        private void PlaylistPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
            OnRuntimeErrorInvoked(e);
        }

        private void PlaylistPlayer_UnsetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            // Without a host nothing happens, not even the local unset. Otherwise the host is told
            // first, then the variable is cleared in the context store that matches the domain.
            // Any other domain is only forwarded.
            PlaylistPlayer hostPlaylistPlayer = HostPlaylistPlayer;
            if (hostPlaylistPlayer != null)
            {
                var domain = e.Domain;
                hostPlaylistPlayer.OnUnsetPersistentVariableReceived(e);
                if (domain == PlaylistPlayer.GlobalVariablesKey)
                {
                    Context.UnsetGlobalRuntimeVariable(e.Key);
                }
                else if (domain == PlaylistPlayer.RuntimeVariablesKey)
                {
                    Context.UnsetRuntimeVariable(e.Key);
                }
                else if (domain == Context.GetDomain())
                {
                    Context.UnsetDomainRuntimeVariable(e.Key);
                }
            }
        }

        private void PlaylistPlayer_SetPersistentVariableReceived(object sender, PersistentVariableEventArgs e)
        {
            // This and the forwarders below pass child events to the host playlist player. The
            // pattern match skips them when no host is found.
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnSetPersistentVariableReceived(e);
            }
        }

        private void PlaylistPlayer_RegionPlayerContentPlayerAfterStart(object sender, RegionPlayerStartEventArgs e)
        {
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnRegionPlayerContentPlayerAfterStart(e);
            }
        }

        private void PlaylistPlayer_RegionPlayerContentPlayerStopping(object sender, RegionPlayerStopEventArgs e)
        {
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnRegionPlayerContentPlayerStopping(e);
            }
        }

        private void PlaylistPlayer_CategoryStart(object sender, ContentSetStartEventArgs e)
        {
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnCategoryStart(e);
            }
        }

        private void PlaylistPlayer_CategoryStop(object sender, ContentSetStopEventArgs e)
        {
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnCategoryStop(e);
            }
        }

        private void PlaylistPlayer_AppPlayerAfterStart(object sender, AfterStartEventArgs e)
        {
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnAppPlayerAfterStart(e);
            }
        }

        private void PlaylistPlayer_AppPlayerStopping(object sender, StopEventArgs e)
        {
            if (HostPlaylistPlayer is PlaylistPlayer hostPlaylistPlayer)
            {
                hostPlaylistPlayer.OnAppPlayerStopping(e);
            }
        }

        public event EventHandler AppLoaded;

        private void OnAppLoaded()
        {
            // Runs on the first content item of each child player. It sets the flag that the
            // template-stopped handler checks.
            Logging.Logger.Debug($"AppPlayer.OnAppLoaded for {Content?.UniqueId} {Content?.Name}");
            _appLoaded = true;
            AppLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A region host supplies its own playlist player. Otherwise the host player is cast
        /// directly.
        /// </summary>
        private PlaylistPlayer HostPlaylistPlayer
        {
            get
            {
                if (HostRegionPlayer != null)
                {
                    return HostRegionPlayer.PlaylistPlayer;
                }
                return (PlaylistPlayer) HostPlayer;
            }
        }

        ~AppPlayer()
        {
            // Finalizer path: the child player is disposed without detaching handlers.
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return early. The child is torn down before the base player.
            if (IsDisposed)
            {
                return;
            }

            DisposePlaylistPlayer(disposing);

            base.Dispose(disposing);
        }

        private void DisposePlaylistPlayer(bool disposing)
        {
            // The field is cleared first, so no code reading _playlistPlayer reaches the player
            // being disposed.
            var playlistPlayer = _playlistPlayer;
            _playlistPlayer = null;
            if (playlistPlayer != null)
            {
                if (disposing)
                {
                    playlistPlayer.TemplatePlayed -= PlaylistPlayer_TemplatePlayed;
                    playlistPlayer.TemplatePlayerStopped -= PlaylistPlayer_TemplatePlayerStopped;
                    playlistPlayer.RuntimeError -= PlaylistPlayer_RuntimeError;
                    playlistPlayer.SetPersistentVariableReceived -= PlaylistPlayer_SetPersistentVariableReceived;
                    playlistPlayer.UnsetPersistentVariableReceived -= PlaylistPlayer_UnsetPersistentVariableReceived;
                    playlistPlayer.FirstContentItemStarting -= PlaylistPlayer_FirstContentItemStarting;
                    playlistPlayer.RegionPlayerContentPlayerAfterStart -= PlaylistPlayer_RegionPlayerContentPlayerAfterStart;
                    playlistPlayer.CategoryStart -= PlaylistPlayer_CategoryStart;
                    playlistPlayer.AppPlayerAfterStart -= PlaylistPlayer_AppPlayerAfterStart;
                }
                playlistPlayer.Dispose();

                // The stopping-type handlers are detached only after Dispose, so stop events
                // raised while the child disposes still reach the host forwarders.
                if (disposing)
                {
                    playlistPlayer.RegionPlayerContentPlayerStopping -= PlaylistPlayer_RegionPlayerContentPlayerStopping;
                    playlistPlayer.CategoryStop -= PlaylistPlayer_CategoryStop;
                    playlistPlayer.AppPlayerStopping -= PlaylistPlayer_AppPlayerStopping;
                }
            }
        }
    }
}
