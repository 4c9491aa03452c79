/*
 * Plays one playlist by walking its scheduled templates and apps through a ContentSequencer,
 * keeping at most one TemplatePlayer or AppPlayer active and re-raising that player's events to
 * its own subscribers. Start asks PlaylistPlayerResourceLoader to load resources. When they
 * arrive, HandleResourcesLoaded moves to the synchronizer thread and calls Restart, which resets
 * the sequencer and reaches Play or PlayApp through NextCandidate and CandidateChecked. From then
 * on, stop events from the active player choose what plays next, while a one-second CoarseTimer
 * checks user inactivity, late interruptions, stalled templates and screen flushes. Content that
 * cannot play or re-enters the play stack is marked stalled for MaxStallDuration and skipped, and
 * most entry points return early once Dispose sets IsDisposed.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Speech.Synthesis;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using static ContentManager.DataModel.DeploymentData;
using ContentManager.Util;
using ZalvaTro.Contracts.Contents;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Sync;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Interruptions;
using Signage.Progressive;
using Signage.Regions;
using Signage.ScreenFlush;
using Signage.Scripts;
using Signage.Sync;
using Signage.Templates;
using ContentSetPlayerSetEndReason = Signage.ContentSets.ContentSetPlayerSetEndReason;
using SyncType = ZalvaTro.Download.Sync.SyncType;

namespace Signage.Playlists
{
    /// <summary>
    /// ParentPlayer is null for a root player. When it is an AppPlayer, the end of this playlist's
    /// sequence stops or replays that parent instead of simply advancing (see AppPlayer_Stopped and
    /// NextCandidate).
    /// </summary>
    public class PlaylistPlayer : IDisposable, IPlaylistPlayer, IAnyPlayer, INotifyPropertyChanged, IPlayerSynchronizer, IPlayer
    {
        /// <summary>
        /// The same span also keeps HandleTimerElapsed's stall checks at least this far apart. It
        /// is also how long an entry in _stalledTemplates or _stalledApps keeps IsTemplateStalled
        /// or IsAppStalled true.
        /// </summary>
        private static readonly TimeSpan MaxStallDuration = TimeSpan.FromMinutes(1); // Time a template or app can be stalled before we assume it won't render.
        public static readonly Guid GlobalVariablesKey = new Guid("11111111-1111-1111-1111-111111111111");
        public static readonly Guid RuntimeVariablesKey = Guid.Empty;
        public const string TemplatePlayerPropertyName = "TemplatePlayer";
        public const string AppPlayerPropertyName = "AppPlayer";
        private readonly PlayStack _playStack = new PlayStack();
        /// <summary>
        /// Maps a template to the UTC time it was marked stalled. StallTemplate writes it,
        /// including from RecordPlay when a loop is detected, and Play removes it. Entries older
        /// than MaxStallDuration stay in the map but no longer count as stalled.
        /// </summary>
        private readonly Dictionary<ScheduledFormatTemplate, DateTime> _stalledTemplates = new Dictionary<ScheduledFormatTemplate, DateTime>();
        /// <summary>
        /// Uses the same scheme for apps. StallApp runs when RecordPlay detects a loop or an app
        /// raises UnableToPlay, and PlayApp clears the entry before playing.
        /// </summary>
        private readonly Dictionary<ScheduledSignApp, DateTime> _stalledApps = new Dictionary<ScheduledSignApp, DateTime>();
        private readonly ContentPlayerFactory _contentPlayerFactory;
        private readonly ContentSequencer<ScheduledContent> _sequencer;
        private TemplatePlayer _templatePlayer;
        private Apps.AppPlayer _appPlayer;
        /// <summary>
        /// Holds the player replaced by SetScheduledApp until the new app raises AppLoaded, so
        /// AppPlayed subscribers can see it. It is disposed right after that event, or in Dispose
        /// if the app never loads.
        /// </summary>
        private IAnyPlayer _prevPlayer;
        private CoarseTimer _timer;
        private readonly Playlist _playlist;
        public const string IsActualSizePropertyName = "IsActualSize";
        private bool _isActualSize = true;
        /// <summary>
        /// Holds an interruption requested through Interrupt that must wait for a template or for
        /// sequence-region content to end; null means none is pending. It is cleared just before
        /// Interrupted is raised for it.
        /// </summary>
        private RestartBehavior? _pendingInterruptionBehavior;
        /// <summary>
        /// Reset to true by each StartInternal and cleared when FirstContentItemStarting fires, so
        /// that event is raised once per start.
        /// </summary>
        private bool _canRaiseFirstContentItemStartingEvent = true;
        /// <summary>
        /// Armed by HandleTimerElapsed when the activity tick count rises, or by ResetIdleTimer.
        /// Disarmed by the idle restart, Stop and Dispose.
        /// </summary>
        private bool _isIdleTimerEnabled;
        /// <summary>
        /// Inactivity measured on the previous tick, used as the start of the window passed to
        /// IdleTimedContentsOccurring. ResetIdleTimer sets it back to zero.
        /// </summary>
        private TimeSpan _lastInactivityDuration = TimeSpan.Zero;
        private SpeechSynthesizer _speechSynth;
        private DateTime _lastStallCheckTime;
        /// <summary>
        /// Starts at construction time, so the first screen flush waits at least one
        /// ScreenFlushInterval. After a flush it holds the flush's end time (start plus duration),
        /// not its start.
        /// </summary>
        private DateTime _lastScreenFlushStartUtc = DateTime.UtcNow;
        private ScreenFlushPlayer _screenFlushPlayer;
        private ResourceVariableRetriever _resourceRetriever;
        private readonly PlaylistPlayerMulticastHandler _multicastHandler;

        /// <summary>
        /// Wires the player to its context and resource loader but plays nothing; playback starts
        /// only after Start loads resources. playlist, context and service throw
        /// ArgumentNullException when null, while parentPlayer may be null for a root player.
        /// </summary>
        public PlaylistPlayer(Playlist playlist, PlayerContext context, IPlayer parentPlayer, PlaylistPlayerService service)
        {
            _playlist = playlist ?? throw new ArgumentNullException("playlist");
            TypedContext = context ?? throw new ArgumentNullException("context");
            // These four subscriptions are removed in Dispose(true). All but ResourcesNeeded end
            // in OnContextVariablesChanged.
            TypedContext.ResourcesNeeded += Context_ResourcesNeeded;
            TypedContext.ResourcesChanged += Context_ResourcesChanged;
            TypedContext.RuntimeVariableSet += Context_RuntimeVariableSet;
            TypedContext.CloudLabelsChanged += Context_CloudLabelsChanged;

            // The loader's ResourcesLoaded event is what eventually starts playback, through
            // HandleResourcesLoaded and Restart.
            ResourceLoader = new PlaylistPlayerResourceLoader(context);
            ResourceLoader.ResourcesLoaded += ResourceLoader_ResourcesLoaded;

            // Seeds the stall-check clock from the context time source, so HandleTimerElapsed runs
            // its first stall check only after MaxStallDuration has passed.
            _lastStallCheckTime = TypedContext.TimeSource.UtcNow;
            ParentPlayer = parentPlayer;
            PlaylistPlayerService = service ?? throw new ArgumentNullException("service");            
            // This shared container is created once; each executed script gets its own fresh one
            // from CreateEventDataContainer.
            Container = CreateEventDataContainer();
            _contentPlayerFactory = new ContentPlayerFactory();
            _isIdleTimerEnabled = false;

            // Built before the sequencer and the interruption handler because both take it.
            PlayConditionEvaluator = new ConditionEvaluator(ResourceLoader);

            _sequencer = new ContentSequencer<ScheduledContent>(Context, PlayConditionEvaluator);
            _sequencer.SetContents(playlist.ScheduledItems, false);
            _multicastHandler = new PlaylistPlayerMulticastHandler(this);
            IsPreviewing = false;
            ShowErrorMessages = false;

            TriggerHandler = new PlayerTriggerHandler(this, Container, playlist.Machine, null);
            InterruptionHandler = new PlaylistInterruptionHandler(_playlist, PlayConditionEvaluator, Context);
        }

        public IPlayer ParentPlayer { get; private set; }

        internal ContentPlayerFactory ContentPlayerFactory
        {
            get { return _contentPlayerFactory; }
        }

        /// <summary>
        /// Context and TypedContext are the same object. TypedContext exposes PlayerContext members
        /// such as SetGlobalRuntimeVariable and FindTemplateForApp that the interface lacks.
        /// </summary>
        public IPlayerContext Context { get { return TypedContext; } }

        public PlayerContext TypedContext { get; }

        #region IPlayer Members

        PlaylistPlayer IPlayer.PlaylistPlayer { get { return this; } }

        /// <summary>
        /// All thread marshalling in this class (loaded resources, timer ticks, property changes)
        /// goes through the service's synchronizer.
        /// </summary>
        public IPlayerSynchronizer Synchronizer
        {
            get { return PlaylistPlayerService.Synchronizer; }
        }

        #endregion

        #region IPlayerSynchronizer Members

        public virtual LiveDataContainer Container { get; }

        /// <summary>
        /// Virtual so a derived player can supply another container; the default binds it to this
        /// player's Context.
        /// </summary>
        public virtual LiveDataContainer CreateEventDataContainer()
        {
            return new LiveDataContainer { Context = Context };
        }

        private PlayerTriggerHandler TriggerHandler { get; set; }

        public bool CanInvoke
        {
            get { return Synchronizer.CanInvoke; }
        }

        public bool InvokeRequired
        {
            get { return Synchronizer.InvokeRequired; }
        }

        public void BeginInvoke(Delegate method)
        {
            Synchronizer.BeginInvoke(method);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            Synchronizer.BeginInvoke(method, args);
        }

        #endregion

        public TemplatePlayer TemplatePlayer
        {
            get { return _templatePlayer; }
        }

        internal PlaylistPlayerResourceLoader ResourceLoader { get; }

        public Apps.AppPlayer AppPlayer => _appPlayer;

        public bool IsDisposed { get; private set; }

        public Playlist Playlist => _playlist;

        internal PlaylistPlayerService PlaylistPlayerService { get; private set; }

        public bool IsPreviewing { get; set; }

        public IConditionEvaluator PlayConditionEvaluator { get; }

        private PlaylistInterruptionHandler InterruptionHandler { get; }

        public bool ShowErrorMessages { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, and InvokePropertyChanged
        /// marshals that notification to the synchronizer thread.
        /// </summary>
        public virtual bool IsActualSize
        {
            get { return _isActualSize; }
            set
            {
                if (_isActualSize != value)
                {
                    _isActualSize = value;
                    InvokePropertyChanged(IsActualSizePropertyName);
                }
            }
        }

        /// <summary>
        /// Both tests are needed. Being at the last candidate is not enough, because the last slot
        /// may hold another item than schItem; the comparison is by reference.
        /// </summary>
        public virtual bool IsLastCandidate(ScheduledContent schItem)
        {
            return _sequencer.AtLastCandidate && _sequencer.CandidateAt(_sequencer.CandidateIndex) == schItem;
        }

        /// <summary>
        /// The stopping hooks stay attached to an outgoing template player until
        /// SetScheduledTemplate finishes, so this can run for the replaced player too. IsDisposed
        /// is checked again after the event because a subscriber may dispose this player.
        /// </summary>
        private void TemplatePlayer_Stopping(object sender, TemplatePlayerStopEventArgs e)
        {
            if (IsDisposed) { return; }
            OnTemplatePlayerStopping(e);
            if (IsDisposed) { return; }

            // If interruption is "end of template", then set flag that playlist was interrupted.
            // This allows regions to hand off to different regions in the background during Set.
            if (_pendingInterruptionBehavior == RestartBehavior.WhenTemplateEnds &&
                e.RegionArgs.SetArgs.PlayerArgs != null)
            {
                e.RegionArgs.SetArgs.PlayerArgs.Result.PlaylistInterrupted = true;
            }
        }

        /// <summary>
        /// Decides what follows a template's end. TemplatePlayerStopHandler weighs the event, the
        /// sequencer and any pending interruption. An Interruption response consumes the pending
        /// request and raises Interrupted, and a request for the next candidate stops the region's
        /// categories and advances on schedule.
        /// </summary>
        private void TemplatePlayer_Stopped(object sender, TemplatePlayerStopEventArgs e)
        {
            if (IsDisposed) { return; }

            var stopHandler = new TemplatePlayerStopHandler(e, Playlist, _sequencer, _pendingInterruptionBehavior);
            if (stopHandler.Response == TemplatePlayerStoppedResponse.Interruption)
            {
                // Cleared before any event is raised, so the request is consumed here even if a
                // handler calls Interrupt again during the events below.
                _pendingInterruptionBehavior = null;
            }
            OnTemplatePlayerStopped(e);
            stopHandler.ComputePlayerArgsResult(ParentPlayer);

            if (stopHandler.Response == TemplatePlayerStoppedResponse.Interruption)
            {
                OnInterrupted(EventArgs.Empty);
            }

            if (stopHandler.WantNextCandidate)
            {
                // A NextIsSame response whose set ended with RegionEnded returns here, so neither
                // the categories stop nor NextCandidate happens for that stop.
                if (stopHandler.Response == TemplatePlayerStoppedResponse.NextIsSame &&
                    e.RegionArgs.SetArgs.Reason.HasValue &&
                    e.RegionArgs.SetArgs.Reason.Value == ContentSetPlayerSetEndReason.RegionEnded)
                {
                    return;
                }

                // Categories are closed with LastCandidateEnded before advancing, so subscribers
                // see the stop ahead of the next item's start.
                e.RegionArgs.RegionPlayer.RaiseCategoriesStop(ContentSetPlayerSetEndReason.LastCandidateEnded);
                NextCandidate(PlayReason.FromSchedule());
            }
        }

        /// <summary>
        /// Overwrites any earlier time, so stalling the same template again restarts its
        /// MaxStallDuration window.
        /// </summary>
        internal void StallTemplate(ScheduledFormatTemplate scheduledTemplate, DateTime utcNow)
        {
            _stalledTemplates[scheduledTemplate] = utcNow;
        }

        private void Unstall(ScheduledFormatTemplate scheduledTemplate)
        {
            _stalledTemplates.Remove(scheduledTemplate);
        }

        private void StallApp(ScheduledSignApp scheduledApp, DateTime utcNow)
        {
            _stalledApps[scheduledApp] = utcNow;
        }

        private void UnstallApp(ScheduledSignApp scheduledApp)
        {
            _stalledApps.Remove(scheduledApp);
        }

        /// <summary>
        /// Raised at once by Interrupt for immediate or stalled cases. Otherwise it comes later
        /// from TemplatePlayer_Stopped or TemplatePlayer_RegionPlayerContentPlayerStopped, when a
        /// deferred request comes due.
        /// </summary>
        public event EventHandler Interrupted;

        protected virtual void OnInterrupted(EventArgs e)
        {
            Interrupted?.Invoke(this, e);
        }

        public event EventHandler<Signage.PersistentVariables.PersistentVariableEventArgs> SetPersistentVariableReceived;

        public virtual void OnSetPersistentVariableReceived(Signage.PersistentVariables.PersistentVariableEventArgs e)
        {
            SetPersistentVariableReceived?.Invoke(this, e);
        }

        public event EventHandler<Signage.PersistentVariables.PersistentVariableEventArgs> UnsetPersistentVariableReceived;

        public virtual void OnUnsetPersistentVariableReceived(Signage.PersistentVariables.PersistentVariableEventArgs e)
        {
            UnsetPersistentVariableReceived?.Invoke(this, e);
        }

        public event EventHandler<RuntimeErrorEventArgs> RuntimeError;

        protected virtual void OnRuntimeError(RuntimeErrorEventArgs e)
        {
            RuntimeError?.Invoke(this, e);
        }

        private void Player_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
            OnRuntimeError(e);
        }

        /// <summary>
        /// An Immediate request, or any request while the template player is stalled, raises
        /// Interrupted now and drops any pending request. Other behaviors are stored for the stop
        /// handlers, and a later call replaces an earlier pending behavior.
        /// </summary>
        public void Interrupt(RestartBehavior behavior)
        {
            if (IsDisposed) { return; }
            if (behavior == RestartBehavior.Immediate || (TemplatePlayer != null && TemplatePlayer.IsStalled))
            {
                _pendingInterruptionBehavior = null;
                OnInterrupted(EventArgs.Empty);
            }
            else
            {
                _pendingInterruptionBehavior = behavior;
            }
        }

        /// <summary>
        /// Swaps the active template player. The old template and app players are detached, and a
        /// new TemplatePlayer is wired up and started with the old one handed in. TemplatePlayed,
        /// plus TopTemplatePlayed for a root player, then receive the previous player, which is
        /// disposed afterwards. A null scheduledTemplate just clears both players and leaves no
        /// timer running.
        /// </summary>
        private void SetScheduledTemplate(ScheduledFormatTemplate scheduledTemplate,
            ScheduledFormatTemplateRegion scheduledRegionToPlay, ScheduledContent scheduledContentToPlay)
        {
            // The timer is recreated by EnsureTimerStarted only when a new template player exists,
            // so clearing the template stops the ticks.
            DisposeTimer();
            TemplatePlayer prevTemplatePlayer = _templatePlayer;
            _templatePlayer = null;
            if (prevTemplatePlayer != null)
            {
                // Passing false keeps CategoryStop and RegionPlayerContentPlayerStopping attached
                // while the new player's Play below moves away from the old one. They are removed
                // further down, after the played events.
                UnhookTemplatePlayer(prevTemplatePlayer, false);
            }
            Apps.AppPlayer prevAppPlayer = _appPlayer;
            _appPlayer = null;
            if (prevAppPlayer != null)
            {
                UnhookAppPlayer(prevAppPlayer);
            }
            if (scheduledTemplate != null)
            {
                // The nine handlers attached here are exactly those removed by
                // UnhookTemplatePlayer together with UnhookTemplatePlayerStoppingEvents.
                _templatePlayer = new TemplatePlayer(this, scheduledTemplate);
                _templatePlayer.CategoryStart += TemplatePlayer_CategoryStart;
                _templatePlayer.CategoryStop += TemplatePlayer_CategoryStop;
                _templatePlayer.RegionPlayerContentPlayerStarting += TemplatePlayer_RegionPlayerContentPlayerStarting;
                _templatePlayer.RegionPlayerContentPlayerAfterStart += TemplatePlayer_RegionPlayerContentPlayerAfterStart;
                _templatePlayer.RegionPlayerContentPlayerStopping += TemplatePlayer_RegionPlayerContentPlayerStopping;
                _templatePlayer.RegionPlayerContentPlayerStopped += TemplatePlayer_RegionPlayerContentPlayerStopped;
                _templatePlayer.RuntimeError += Player_RuntimeError;
                _templatePlayer.Stopping += TemplatePlayer_Stopping;
                _templatePlayer.Stopped += TemplatePlayer_Stopped;

                // Points the sequencer at this template, which covers templates reached outside
                // normal advancing, such as by interruption or reader ID.
                _sequencer.Seek(scheduledTemplate);

                // Substitute scheduled stream ID for any template/app-dependent variables that will be needed when stream is preloaded and played.
                var resolver = new ResolveVariablesVisitor(new ScheduledContentContext(Context, scheduledTemplate));
                resolver.DynamicVisit(scheduledTemplate); // Must visit scheduled object before its parent,
                resolver.DynamicVisit(scheduledTemplate.Template); // in order to have ParentScheduledLevel value.
            }

            // Raised whether or not a new player was created, so bindings also learn when the
            // template was cleared.
            InvokePropertyChanged(TemplatePlayerPropertyName);

            if (_templatePlayer != null)
            {
                // The outgoing player is handed to the new one and stays undisposed until the
                // played events below have run.
                _templatePlayer.Play(scheduledRegionToPlay, scheduledContentToPlay, prevTemplatePlayer);
            }

            // Carries the previous template player, or the previous app player when there was
            // none; both may be null. It is disposed only after the handlers, so they can still
            // inspect it.
            FieldEventArgs<IAnyPlayer> args = FieldEventArgs.Create((IAnyPlayer)prevTemplatePlayer ?? prevAppPlayer);
            OnTemplatePlayed(args);
            // TopTemplatePlayed is raised only by a root playlist player, one with no
            // ParentPlayer.
            if (ParentPlayer == null)
            {
                OnTopTemplatePlayed(args);
            }
            (args.Value as IDisposable)?.Dispose();

            if (prevTemplatePlayer != null)
            {
                UnhookTemplatePlayerStoppingEvents(prevTemplatePlayer);
            }

            if (_templatePlayer != null)
            {
                EnsureTimerStarted();
            }
        }

        /// <summary>
        /// Creates the one-second timer on first use and starts it. Later calls reuse that timer
        /// until DisposeTimer clears the field.
        /// </summary>
        private void EnsureTimerStarted()
        {
            if (_timer == null)
            {
                _timer = new CoarseTimer(TimeSpan.FromSeconds(1));
                _timer.Elapsed += Timer_Elapsed;
            }
            _timer.Start();
        }

        /// <summary>
        /// Swaps to an app player. Unlike SetScheduledTemplate, the previous template player is
        /// fully detached at once, and the played event and timer start wait for the app's
        /// AppLoaded event. A null schApp just clears both players.
        /// </summary>
        private void SetScheduledApp(ScheduledSignApp schApp)
        {
            DisposeTimer();
            TemplatePlayer prevTemplatePlayer = _templatePlayer;
            _templatePlayer = null;
            if (prevTemplatePlayer != null)
            {
                UnhookTemplatePlayer(prevTemplatePlayer);
            }
            Apps.AppPlayer prevAppPlayer = _appPlayer;
            _appPlayer = null;
            if (prevAppPlayer != null)
            {
                UnhookAppPlayer(prevAppPlayer);
            }
            if (schApp != null)
            {
                InitialState initialState = new InitialState(this, schApp, IsPreviewing,
                    new ScheduledContentContext(Context, schApp));
                _appPlayer = new Apps.AppPlayer(schApp.App, initialState, this);
                _appPlayer.RuntimeError += Player_RuntimeError;
                _appPlayer.AfterStart += AppPlayer_AfterStart;
                _appPlayer.Stopping += AppPlayer_Stopping;
                _appPlayer.Stopped += AppPlayer_Stopped;
                _appPlayer.UnableToPlay += AppPlayer_UnableToPlay;
                _sequencer.Seek(schApp);
            }

            InvokePropertyChanged(AppPlayerPropertyName);

            // The previous player stays alive in _prevPlayer until AppPlayer_AppLoaded reports it
            // through AppPlayed.
            _prevPlayer = prevTemplatePlayer != null ? prevTemplatePlayer : prevAppPlayer;
            if (_appPlayer != null)
            {
                // AppLoaded is hooked apart from the other handlers because AppPlayer_AppLoaded
                // unhooks it after its first call.
                _appPlayer.AppLoaded += AppPlayer_AppLoaded;
                _appPlayer.Play();
            }
        }

        private void AppPlayer_AfterStart(object sender, AfterStartEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            OnAppPlayerAfterStart(e);
        }

        /// <summary>
        /// Chooses what follows an app's end. For a playlist nested in an AppPlayer that has just
        /// finished its last candidate, this playlist reloads and replays when the parent uses an
        /// exact duration; otherwise the parent is stopped with the same reason. In every other
        /// case the next candidate plays on schedule.
        /// </summary>
        private void AppPlayer_Stopped(object sender, StopEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            OnAppPlayerStopped(EventArgs.Empty);
            if (IsDisposed)
            {
                return;
            }

            if (ParentPlayer is Apps.AppPlayer parentAppPlayer)
            {
                if (_sequencer.AtLastCandidate)
                {
                    if (parentAppPlayer.UseExactDuration)
                    {
                        // Passes false for loadResourcesAsync; the ResourcesLoaded path then calls
                        // Restart, so the playlist plays again from its start.
                        StartInternal(false);
                    }
                    else
                    {
                        parentAppPlayer.Stop(e.Reason);
                    }
                }
                else
                {
                    NextCandidate(PlayReason.FromSchedule());
                }
            }
            else
            {
                NextCandidate(PlayReason.FromSchedule());
            }
        }

        private void AppPlayer_Stopping(object sender, StopEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            OnAppPlayerStopping(e);
        }

        /// <summary>
        /// One-shot handler. It unhooks itself, reports the previous player through AppPlayed and
        /// disposes it, starts the timer, and raises FirstContentItemStarting if this is the first
        /// content since StartInternal.
        /// </summary>
        private void AppPlayer_AppLoaded(object sender, EventArgs e)
        {
            _appPlayer.AppLoaded -= AppPlayer_AppLoaded;
            FieldEventArgs<IAnyPlayer> args = FieldEventArgs.Create(_prevPlayer);
            OnAppPlayed(args);
            _prevPlayer = null;
            (args.Value as IDisposable)?.Dispose();

            // Checked because AppPlayed handlers run first; the timer starts only if an app player
            // is still current.
            if (_appPlayer != null)
            {
                EnsureTimerStarted();
            }

            ConditionallyRaiseFirstContentItemStarting();
        }

        public event EventHandler<FieldEventArgs<IAnyPlayer>> TemplatePlayed;

        private void OnTemplatePlayed(FieldEventArgs<IAnyPlayer> e)
        {
            TemplatePlayed?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<IAnyPlayer>> TopTemplatePlayed;

        internal virtual void OnTopTemplatePlayed(FieldEventArgs<IAnyPlayer> e)
        {
            TopTemplatePlayed?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<IAnyPlayer>> AppPlayed;

        protected virtual void OnAppPlayed(FieldEventArgs<IAnyPlayer> e)
        {
            AppPlayed?.Invoke(this, e);
        }

        /// <summary>
        /// Starts the playlist over. The sequencer is reset and any active player is dropped. The
        /// playlist itself is pushed through RecordPlay, which throws InvalidOperationException if
        /// the play stack refuses it. Play triggers then fire and playlist variables are resolved.
        /// NextCandidate runs only when the sequencer reports no current candidate.
        /// </summary>
        internal void Restart(PlayReason reason)
        {
            if (IsDisposed)
            {
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Restarting playlist due to {reason}.");
            }

            _sequencer.Restart();
            
            // Clearing through SetScheduledTemplate also disposes the timer and raises
            // TemplatePlayed with the old player.
            SetScheduledTemplate(null, null, null);

            RecordPlay(_playlist, reason);
            TriggerHandler.InvokePlayTriggers();
            
            // Resolve playlist and child variables.
            new ResolveVariablesVisitor(Context).DynamicVisit(Playlist);

            if (!_sequencer.HasCandidate)
            {
                NextCandidate(reason);
            }
        }

        /// <summary>
        /// With canWrap false, Advance does nothing at the last candidate and Rewind does nothing
        /// at the first. Otherwise they step through NextCandidate or PreviousCandidate, which skip
        /// stalled or failing items.
        /// </summary>
        internal void Advance(bool canWrap, PlayReason reason)
        {
            if (!canWrap && _sequencer.AtLastCandidate)
            {
                return;
            }

            NextCandidate(reason);
        }

        internal void Rewind(bool canWrap, PlayReason reason)
        {
            if (!canWrap && _sequencer.AtFirstCandidate)
            {
                return;
            }

            PreviousCandidate(reason);
        }

        private UserActivityState UserActivityState
        {
            get { return PlaylistPlayerService.UserActivityState; }
        }

        /// <summary>
        /// ProgressiveDataManager.Startup runs on every Start call, before resources are requested.
        /// </summary>
        public void Start()
        {
            ProgressiveDataManager.Startup();
            StartInternal();
        }

        /// <summary>
        /// Throws ObjectDisposedException once disposed. Playback begins later, when the loader
        /// raises ResourcesLoaded. AppPlayer_Stopped passes false here to replay a nested playlist.
        /// </summary>
        internal void StartInternal(bool loadResourcesAsync = true)
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);

            _canRaiseFirstContentItemStartingEvent = true;

            ResourceLoader.LoadResources(Playlist, loadResourcesAsync);
        }

        public event EventHandler ResourcesLoaded;

        private void ResourceLoader_ResourcesLoaded(object sender, EventArgs e)
        {
            HandleResourcesLoaded();
        }

        /// <summary>
        /// When called off the synchronizer thread, re-posts itself, so ResourcesLoaded and Restart
        /// run on the synchronizer side. The IsDisposed check repeats when the posted call
        /// executes.
        /// </summary>
        private void HandleResourcesLoaded()
        {
            if (IsDisposed)
            {
                return;
            }

            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.BeginInvoke((Action)HandleResourcesLoaded);
                return;
            }

            ResourcesLoaded?.Invoke(this, EventArgs.Empty);

            // Start playing content.
            Restart(PlayReason.FromResourcesLoaded());
        }

        /// <summary>
        /// Script entry point for speech. args[0] is the text; later entries are options voice=,
        /// volume=, rate= or language=ssml|plain, with the prefix matched case-insensitively, and
        /// unknown options are ignored. Returns false, after logging, for no arguments or when
        /// speaking throws. For example ["Hello", "volume=50", "rate=x"] speaks at volume 50 and
        /// leaves the rate unchanged after a warning.
        /// </summary>
        internal bool SpeakFromScript(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                Logging.Logger.Error("Incorrect number of arguments passed to SpeakFromScript.");
                return false;
            }

            try
            {
                string text = args[0];

                // Parse options.
                string voice = null;
                // -1 and -100 are sentinels meaning "leave the synthesizer setting alone"; Speak
                // applies only values within 0..100 and -10..10.
                int volume = -1; // 0-100
                int rate = -100; // -10-10
                bool isSsml = false;

                foreach (var arg in args.Skip(1))
                {
                    if (arg.StartsWith("voice=", StringComparison.OrdinalIgnoreCase))
                    {
                        voice = arg.Substring("voice=".Length);
                    }
                    else if (arg.StartsWith("volume=", StringComparison.OrdinalIgnoreCase))
                    {
                        string volString = arg.Substring("volume=".Length).Trim();
                        // A failed TryParse leaves volume at 0, so the sentinel is restored;
                        // otherwise a bad value would silence the speech.
                        if (!int.TryParse(volString, out volume))
                        {
                            Logging.Logger.Warn("Player.Speak: Couldn't parse volume text \"" + volString + "\". Ignoring.");
                            volume = -1;
                        }
                    }
                    else if (arg.StartsWith("rate=", StringComparison.OrdinalIgnoreCase))
                    {
                        string ratString = arg.Substring("rate=".Length).Trim();
                        // Same reset for rate, where the 0 left by TryParse would otherwise be
                        // applied as a real rate.
                        if (!int.TryParse(ratString, out rate))
                        {
                            Logging.Logger.Warn("Player.Speak: Couldn't parse rate text \"" + ratString + "\". Ignoring.");
                            rate = -100;
                        }
                    }
                    else if (arg.StartsWith("language=", StringComparison.OrdinalIgnoreCase))
                    {
                        string langString = arg.Substring("language=".Length).Trim();
                        if (langString.Equals("ssml", StringComparison.OrdinalIgnoreCase))
                        {
                            isSsml = true;
                        }
                        else if (langString.Equals("plain", StringComparison.OrdinalIgnoreCase))
                        {
                            isSsml = false;
                        }
                        else
                        {
                            Logging.Logger.Warn("Player.Speak: Didn't understand language text \"" + langString + "\". Ignoring.");
                            // An unrecognized language value falls back to plain text.
                            isSsml = false;
                        }
                    }
                }

                Speak(text, voice, volume, rate, isSsml);

                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error while speaking.", ex);
                return false;
            }
        }

        /// <summary>
        /// Works only on Windows, because it uses System.Speech; elsewhere it logs and returns. One
        /// SpeechSynthesizer is created lazily and reused, so voice, volume and rate set by one
        /// call carry over to later calls that omit them. Speech runs asynchronously, and its
        /// completion errors surface in SpeechSynth_SpeakCompleted.
        /// </summary>
        private void Speak(string text, string voiceName = null, int volume = -1, int rate = -100, bool isSsml = false)
        {
            if (!OperatingSystem.IsWindows())
            {
                Logging.Logger.Error("Speak is only supported on Windows.");
                return;
            }

            if (_speechSynth == null)
            {
                _speechSynth = new SpeechSynthesizer();
                _speechSynth.SpeakCompleted += SpeechSynth_SpeakCompleted;
            }
            else if (_speechSynth.State != SynthesizerState.Ready)
            {
                // A synthesizer that is still speaking is cancelled so the new text replaces it.
                // The cancelled operations complete with OperationCanceledException, which
                // SpeechSynth_SpeakCompleted does not log.
                _speechSynth.SpeakAsyncCancelAll();
            }
            
            if (!string.IsNullOrWhiteSpace(voiceName))
            {
                try
                {
                    // An unknown voice only logs a warning, and the previously selected voice
                    // stays in use.
                    _speechSynth.SelectVoice(voiceName);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn("Player.Speak: Error while setting voice to \"" + voiceName + "\". Ignoring.", ex);
                }
            }

            // Out-of-range values are skipped without any warning, so volume=150 leaves the volume
            // as it was.
            if (volume >= 0 && volume <= 100)
            {
                try
                {
                    _speechSynth.Volume = volume;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn("Player.Speak: Error while setting volume. Ignoring.", ex);
                }
            }

            if (rate >= -10 && rate <= 10)
            {
                try
                {
                    _speechSynth.Rate = rate;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn("Player.Speak: Error while setting rate. Ignoring.", ex);
                }
            }

            if (isSsml)
            {
                // A fragment is wrapped in a speak root with xml:lang en-US. Text already starting
                // with "<?xml" or "<speak" is passed unchanged, so "Hi <break/> there" becomes a
                // full SSML document around that fragment.
                if (!text.StartsWith("<?xml") && !text.StartsWith("<speak"))
                {
                    text = "<?xml version=\"1.0\"?><speak version=\"1.0\" xml:lang=\"en-US\">" + text + "</speak>";
                }
                _speechSynth.SpeakSsmlAsync(text);
            }
            else
            {
                _speechSynth.SpeakAsync(text);
            }
        }

        /// <summary>
        /// Cancellation from SpeakAsyncCancelAll is expected and not logged; any other error is.
        /// </summary>
        private void SpeechSynth_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            if (e.Error != null && !(e.Error is OperationCanceledException))
            {
                Logging.Logger.Error("Error during text-to-speech.", e.Error);
            }
        }

        /// <summary>
        /// Disarms the idle timer and drops the tick timer, then stops the template player and any
        /// screen flush. Nothing is unhooked or disposed here, and StartInternal accepts a later
        /// start.
        /// </summary>
        public void Stop()
        {
            if (IsDisposed)
            {
                return;
            }
            _isIdleTimerEnabled = false;
            DisposeTimer();

            if (_templatePlayer != null && !_templatePlayer.IsDisposed)
            {
                _templatePlayer.Stop();
            }

            if (_screenFlushPlayer != null && !_screenFlushPlayer.IsDisposed)
            {
                _screenFlushPlayer.Stop(Contents.ContentPlayerStopReason.TemplateRequested);
            }
        }

        #region CoarseTimer event handling

        /// <summary>
        /// Posts the tick to the synchronizer. When Synchronizer.CanInvoke is false the tick is
        /// dropped rather than handled on the timer's thread.
        /// </summary>
        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            if (Synchronizer.CanInvoke)
            {
                Synchronizer.BeginInvoke((Action<CoarseTimerElapsedEventArgs>)HandleTimerElapsed, e);
            }
        }

        /// <summary>
        /// Handles a one-second tick in two phases. It first gathers decisions (idle restart,
        /// idle-timed content, interruption, stall skip), then acts with a fixed priority: restart
        /// alone; otherwise screen flush and idle-timed content, then an interruption, or else a
        /// stall skip. It returns at once when neither a template nor an app player is active.
        /// </summary>
        private void HandleTimerElapsed(CoarseTimerElapsedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            if (_templatePlayer == null && _appPlayer == null)
            {
                return;
            }

            bool wantRestart = false;
            IEnumerable<ContentAddress> idleTimedContentAddresses = null;
            bool wantSkipStalledContent = false;
            ScheduledContent scheduledContentToPlay = null;

            DateTime utcNow = Context.TimeSource.UtcNow;

            if (UserActivityState != null)
            {
                // The idle timer arms only when the activity tick count rises between two reads,
                // meaning activity happened since the last tick. A null count on either side
                // leaves the timer as it was.
                uint? prevUint = UserActivityState.LastActivityTickCount;
                uint? currUint = UserActivityState.Update();
                TimeSpan inactivityDuration = UserActivityState.InactivityDuration;

                if (HasIdleTimer && prevUint.HasValue && currUint.HasValue && currUint.Value > prevUint.Value)
                {
                    _isIdleTimerEnabled = true;
                }

                if (_isIdleTimerEnabled)
                {
                    // The channel idle timeout wins over idle-timed content. With
                    // IdleTimerDuration at 2 minutes and 2m 01s of inactivity, the playlist
                    // restarts and the idle timer stays off until new activity or ResetIdleTimer
                    // arms it.
                    if (HasChannelIdleTimer && inactivityDuration > Context.Channel.IdleTimerDuration)
                    {
                        _isIdleTimerEnabled = false;
                        wantRestart = true;
                    }
                    else if (currUint.HasValue && _templatePlayer != null)
                    {
                        // The window runs from the previous tick's inactivity to the current one,
                        // so each tick asks only about the span since the last tick.
                        idleTimedContentAddresses = _templatePlayer.IdleTimedContentsOccurring(_lastInactivityDuration, inactivityDuration);
                    }
                }

                _lastInactivityDuration = inactivityDuration;
            }

            if (!wantRestart)
            {
                // Check for late entry/exit content.
                // Must be done before stall checking, because stalled templates should resume playing when interruption is over.
                if (_playlist != null && e.HasPreviousSignalTime)
                {
                    if (_templatePlayer != null || _appPlayer != null)
                    {
                        ScheduledContent scheduledTemplateOrApp = _templatePlayer != null ? _templatePlayer.ScheduledTemplate : _appPlayer.ScheduledContent;
                        // Both timer signal times are converted through the context TimeSource,
                        // giving the span between the previous tick and this one that
                        // CheckForInterruption examines. The first tick has no previous time, so
                        // this block is skipped on it.
                        DateTime prevUtc = Context.TimeSource.Convert(e.PreviousSignalTime);
                        DateTime utc = Context.TimeSource.Convert(e.SignalTime);
                        scheduledContentToPlay = InterruptionHandler.CheckForInterruption(scheduledTemplateOrApp, prevUtc, utc);
                    }
                }

                // Still check if template is stalled even if we're playing an interruption.
                if (scheduledContentToPlay == null && utcNow - _lastStallCheckTime > MaxStallDuration)
                {
                    // The check clock moves only when a check runs, so checks come at most once
                    // per MaxStallDuration. A template that stalls just after one check may be
                    // skipped only close to two minutes later, because its stall must exceed one
                    // minute at a check.
                    _lastStallCheckTime = utcNow;
                    if (_templatePlayer != null && _templatePlayer.IsStalled)
                    {
                        if (_templatePlayer.StallDuration(utcNow) > MaxStallDuration)
                        {
                            wantSkipStalledContent = true;
                        }
                    }
                }

                // Unlike the throttled stall test above, this condition is evaluated on every tick
                // that does not restart.
                wantSkipStalledContent |= _templatePlayer != null && _templatePlayer.ScheduledTemplate == null && !_templatePlayer.IsStalled;
            }

            // A restart is handled alone; no flush, idle content, interruption or skip is
            // processed on that tick.
            if (wantRestart)
            {
                Restart(PlayReason.FromUserInactivity());
            }
            else
            {
                // The screen flush check runs on every non-restart tick, whether or not an
                // interruption is due.
                CheckScreenFlush(utcNow);

                if (idleTimedContentAddresses != null)
                {
                    foreach (ContentAddress address in idleTimedContentAddresses)
                    {
                        // Each idle-timed content address is played inside the current template
                        // player.
                        _templatePlayer.PlayScheduledContent(address, null, false, null);
                    }
                }

                if (scheduledContentToPlay != null)
                {
                    // A due interruption takes precedence over skipping a stalled template on the
                    // same tick.
                    PlaySpecificItem(scheduledContentToPlay, PlayReason.FromInterruption());
                }
                else if (wantSkipStalledContent)
                {
                    NextCandidate(PlayReason.FromSchedule());
                }
            }            
        }

        /// <summary>
        /// Apps go to PlayApp, and anything else is cast to ScheduledFormatTemplate, so another
        /// content type throws InvalidCastException.
        /// </summary>
        private void PlaySpecificItem(ScheduledContent schedItem, PlayReason reason)
        {
            if (schedItem is ScheduledSignApp schApp)
            {
                PlayApp(schApp, reason);
            }
            else
            {
                Play((ScheduledFormatTemplate)schedItem, null, null, reason);
            }
        }

        /// <summary>
        /// Pushes content onto the play stack with the context time. When TryRecord refuses it, a
        /// template or app is marked stalled at that time, and InvalidOperationException is thrown
        /// in all refused cases. Inside CandidateChecked that message contains no "recursion", so
        /// it is caught and reported as a runtime error.
        /// </summary>
        private void RecordPlay(ExternallyReferencedLevel content, PlayReason reason)
        {
            var now = TypedContext.TimeSource.UtcNow;
            if (!_playStack.TryRecord(content, reason, now))
            {
                bool canStall = true;
                if (content is ScheduledFormatTemplate schTemplate)
                {
                    StallTemplate(schTemplate, now);
                }
                else if (content is ScheduledSignApp schApp)
                {
                    StallApp(schApp, now);
                }
                else
                {
                    canStall = false;
                }
                throw new InvalidOperationException(string.Format("Infinite play loop. {0} \"{1}\".", (canStall ? " Stalling" : ""), content));
            }
        }

        /// <summary>
        /// Clears any stall on the template first, so an explicit play overrides it, then records
        /// the play. The current player is reused only for the same ScheduledTemplate instance when
        /// it did not transition out on its previous play. With a region and content given, only
        /// that content starts in it; otherwise a new player is built.
        /// </summary>
        internal void Play(ScheduledFormatTemplate scheduledTemplate, ScheduledFormatTemplateRegion scheduledRegion,
            ScheduledContent scheduledContent, PlayReason reason)
        {
            if (IsDisposed)
            {
                return;
            }

            Unstall(scheduledTemplate);
            RecordPlay(scheduledTemplate, reason);

            if (_templatePlayer != null && _templatePlayer.ScheduledTemplate == scheduledTemplate && !_templatePlayer.TransitionedOutOnPreviousPlay)
            {
                if (scheduledRegion != null && scheduledContent != null)
                {
                    _templatePlayer.PlaySpecificContent(scheduledRegion, scheduledContent);
                }
                else
                {
                    // Replays the whole template in the existing player, with no previous player
                    // to move away from.
                    _templatePlayer.Play(null, null, null);
                }
            }
            else
            {
                SetScheduledTemplate(scheduledTemplate, scheduledRegion, scheduledContent);
            }
        }

        /// <summary>
        /// Always builds a new AppPlayer through SetScheduledApp, even for the app already playing.
        /// As in Play, the stall is cleared before the play is recorded.
        /// </summary>
        private void PlayApp(ScheduledSignApp schApp, PlayReason reason)
        {
            if (IsDisposed)
            {
                return;
            }
            UnstallApp(schApp);
            RecordPlay(schApp, reason);
            SetScheduledApp(schApp);
        }

        /// <summary>
        /// Starts a screen flush when three conditions hold: the channel defines a valid flush,
        /// more than ScreenFlushInterval has passed since the last flush ended, and the recurrence
        /// occurs now. With a 10-minute interval and a 30-second duration, a flush starting at t
        /// ends at t+30s, and the next may start only after t+10m30s.
        /// </summary>
        private void CheckScreenFlush(DateTime utcNow)
        {
            if (HasScreenFlush)
            {
                Recurrence rec = Context.Channel.ScreenFlushRecurrence;
                TimeSpan interval = Context.Channel.ScreenFlushInterval;
                TimeSpan duration = Context.Channel.ScreenFlushDuration;
                DynamicUrl dynamicUrl = Context.Channel.ScreenFlushImageUrl;

                if (utcNow - _lastScreenFlushStartUtc > interval &&
                    Recurrence.ScheduleOccursOn(new List<Recurrence> { rec }, utcNow))
                {
                    _lastScreenFlushStartUtc = utcNow + duration;
                
                    var flashContent = new FlashContent
                    {
                        DynamicUrl = dynamicUrl,
                        SuggestedRecurrence = rec,
                        Duration = Context.Channel.ScreenFlushDuration
                    };

                    var initialState = new InitialState(this, null, IsPreviewing, Context);
                    if (_screenFlushPlayer != null)
                    {
                        // Only one flush player is kept; the previous one is disposed before it is
                        // replaced.
                        _screenFlushPlayer.Dispose();
                    }
                    _screenFlushPlayer = new ScreenFlushPlayer(flashContent, initialState);

                    // Subscribers receive the new player before Play is called on it.
                    OnScreenFlushRequested(new ScreenFlushRequestedEventArgs(_screenFlushPlayer));

                    _screenFlushPlayer.Play();
                }
            }
        }
        #endregion

        public event EventHandler<ContentSetStartEventArgs> CategoryStart;

        /// <summary>
        /// Both category events are suppressed once this player is disposed.
        /// </summary>
        internal void OnCategoryStart(ContentSetStartEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            CategoryStart?.Invoke(this, e);
        }

        private void TemplatePlayer_CategoryStart(object sender, ContentSetStartEventArgs e)
        {
            OnCategoryStart(e);
        }

        private void TemplatePlayer_CategoryStop(object sender, ContentSetStopEventArgs e)
        {
            OnCategoryStop(e);
        }

        public event EventHandler<ContentSetStopEventArgs> CategoryStop;

        internal protected virtual void OnCategoryStop(ContentSetStopEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            CategoryStop?.Invoke(this, e);
        }

        public void ExecuteScriptFromCommand(string script)
        {
            ExecuteScript(script, PlayReason.FromCommand());
        }

        public void ExecuteScriptFromHotSpot(string script)
        {
            ExecuteScript(script, PlayReason.FromHotSpot());
        }

        /// <summary>
        /// Each script gets its own event data container rather than the shared Container.
        /// </summary>
        private void ExecuteScript(string script, PlayReason reason)
        {
            ScriptExecutor executor = new ScriptExecutor(script, this, CreateEventDataContainer(), reason);
            executor.Execute();
        }

        public event EventHandler<ScriptEventArgs> ScriptRequested;

        protected virtual void OnScriptRequested(ScriptEventArgs e)
        {
            ScriptRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Returns whatever a ScriptRequested handler set in DidInvoke; with no subscriber, the
        /// args keep their initial value.
        /// </summary>
        internal bool RaiseScriptRequested(ScriptStatement statement)
        {
            ScriptEventArgs args = new ScriptEventArgs(statement);
            OnScriptRequested(args);
            return args.DidInvoke;
        }

        #region templatePlayer event handling

        private void TemplatePlayer_RegionPlayerContentPlayerStarting(object sender, RegionPlayerStartEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            OnRegionPlayerContentPlayerStarting(e);
        }

        /// <summary>
        /// The flag makes FirstContentItemStarting fire once per StartInternal, from whichever
        /// happens first: a region content's AfterStart or an app's AppLoaded.
        /// </summary>
        private void ConditionallyRaiseFirstContentItemStarting()
        {
            if (_canRaiseFirstContentItemStartingEvent)
            {
                _canRaiseFirstContentItemStartingEvent = false;
                OnFirstContentItemStarting();
            }
        }

        /// <summary>
        /// AfterStart is forwarded before the first-content check, so subscribers see the region
        /// start ahead of FirstContentItemStarting.
        /// </summary>
        private void TemplatePlayer_RegionPlayerContentPlayerAfterStart(object sender, RegionPlayerStartEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            OnRegionPlayerContentPlayerAfterStart(e);
            ConditionallyRaiseFirstContentItemStarting();
        }

        /// <summary>
        /// The second IsDisposed check covers a subscriber that disposes this player while handling
        /// the forwarded event.
        /// </summary>
        private void TemplatePlayer_RegionPlayerContentPlayerStopping(object sender, RegionPlayerStopEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            OnRegionPlayerContentPlayerStopping(e);
            if (IsDisposed)
            {
                return;
            }

            // If interruption is "end of media", then set flag that playlist was interrupted.
            // This allows regions to hand off to different regions in the background during Set.
            if (_pendingInterruptionBehavior == RestartBehavior.WhenSequenceRegionContentEnds &&
                e.RegionPlayer.IsSequencePlayer &&
                e.SetArgs.PlayerArgs != null)
            {
                e.SetArgs.PlayerArgs.Result.PlaylistInterrupted = true;
            }
        }

        /// <summary>
        /// Second half of the sequence-region interruption. Interrupted is raised only when the
        /// result already carries PlaylistInterrupted, as set during stopping, and the pending
        /// request is then cleared.
        /// </summary>
        private void TemplatePlayer_RegionPlayerContentPlayerStopped(object sender, RegionPlayerStopEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            OnRegionPlayerContentPlayerStopped(e);
            if (IsDisposed)
            {
                return;
            }

            if (_pendingInterruptionBehavior == RestartBehavior.WhenSequenceRegionContentEnds &&
                e.RegionPlayer.IsSequencePlayer &&
                e.SetArgs.PlayerArgs != null &&
                e.SetArgs.PlayerArgs.Result.PlaylistInterrupted)
            {
                _pendingInterruptionBehavior = null;
                OnInterrupted(EventArgs.Empty);
            }
        }

        public event EventHandler FirstContentItemStarting;

        protected virtual void OnFirstContentItemStarting()
        {
            FirstContentItemStarting?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<RegionPlayerStartEventArgs> RegionPlayerContentPlayerStarting;

        protected virtual void OnRegionPlayerContentPlayerStarting(RegionPlayerStartEventArgs e)
        {
            RegionPlayerContentPlayerStarting?.Invoke(this, e);
        }

        public event EventHandler<RegionPlayerStartEventArgs> RegionPlayerContentPlayerAfterStart;

        internal protected virtual void OnRegionPlayerContentPlayerAfterStart(RegionPlayerStartEventArgs e)
        {
            RegionPlayerContentPlayerAfterStart?.Invoke(this, e);
        }

        public event EventHandler<RegionPlayerStopEventArgs> RegionPlayerContentPlayerStopping;

        internal protected virtual void OnRegionPlayerContentPlayerStopping(RegionPlayerStopEventArgs e)
        {
            RegionPlayerContentPlayerStopping?.Invoke(this, e);
        }

        public event EventHandler<RegionPlayerStopEventArgs> RegionPlayerContentPlayerStopped;

        protected virtual void OnRegionPlayerContentPlayerStopped(RegionPlayerStopEventArgs e)
        {
            RegionPlayerContentPlayerStopped?.Invoke(this, e);
        }

        public event EventHandler<TemplatePlayerStopEventArgs> TemplatePlayerStopping;

        protected virtual void OnTemplatePlayerStopping(TemplatePlayerStopEventArgs e)
        {
            TemplatePlayerStopping?.Invoke(this, e);
        }
        public event EventHandler<TemplatePlayerStopEventArgs> TemplatePlayerStopped;

        protected virtual void OnTemplatePlayerStopped(TemplatePlayerStopEventArgs e)
        {
            TemplatePlayerStopped?.Invoke(this, e);
        }

        #endregion

        #region appPlayer event handling

        public event EventHandler<AfterStartEventArgs> AppPlayerAfterStart;

        internal protected virtual void OnAppPlayerAfterStart(AfterStartEventArgs e)
        {
            AppPlayerAfterStart?.Invoke(this, e);
        }

        public event EventHandler<StopEventArgs> AppPlayerStopping;

        internal protected virtual void OnAppPlayerStopping(StopEventArgs e)
        {
            AppPlayerStopping?.Invoke(this, e);
        }

        public event EventHandler AppPlayerStopped;

        protected virtual void OnAppPlayerStopped(EventArgs e)
        {
            AppPlayerStopped?.Invoke(this, e);
        }

        #endregion

        public event EventHandler<ScreenFlushRequestedEventArgs> ScreenFlushRequested;

        private void OnScreenFlushRequested(ScreenFlushRequestedEventArgs e)
        {
            ScreenFlushRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Plays the template or app named by a ContentAddress. A non-empty TemplateId is looked up
        /// as a template, an app, a template holding that app, and finally a scheduled item in this
        /// playlist; an empty ID replays what is active now. When nothing is found, the playlist
        /// stops and restarts instead, and a stalled target is refused with a warning.
        /// </summary>
        internal void PlaySpecificTemplate(ContentAddress address, PlayReason reason)
        {
            ScheduledContent scheduledTemplateOrApp = null;
            if (IsDisposed)
            {
                return;
            }

            if (!Forms.IsNullOrEmptyGuid(address.TemplateId))
            {
                // Guid's string constructor throws FormatException when TemplateId is not GUID
                // text.
                Guid templateOrAppId = new Guid(address.TemplateId);

                Content templateOrApp = Context.DataHelper.FindTemplate(templateOrAppId);
                if (templateOrApp == null)
                {
                    templateOrApp = Context.DataHelper.FindApp(templateOrAppId);
                }

                if (templateOrApp == null)
                {
                    templateOrApp = TypedContext.FindTemplateForApp(templateOrAppId);
                }

                if (templateOrApp == null)
                {
                    // With no content match, the ID is treated as a scheduled item's ID. A
                    // scheduled template is used directly; otherwise this looks for the scheduled
                    // template that holds a scheduled app with that ID.
                    scheduledTemplateOrApp =
                        _playlist.FindScheduledContent(templateOrAppId) is ScheduledFormatTemplate schTemplate
                            ? schTemplate
                            : TypedContext.FindScheduledTemplateForScheduledApp(templateOrAppId, _playlist);
                }
                else
                {
                    // TemplateIndex picks among several scheduled uses of the same content, and an
                    // index past the end keeps the last match. With matches A, B, C, index 1 gives
                    // B, while index 5 or a negative index gives C.
                    int index = 0;
                    foreach (ScheduledContent scheduledTemplate in
                        _playlist.Nodes.Where(cst => ((ScheduledContent)cst).ContentUniqueId == templateOrApp.UniqueId).Cast<ScheduledContent>())
                    {
                        scheduledTemplateOrApp = scheduledTemplate;
                        if (address.TemplateIndex == index)
                        {
                            break;
                        }
                        index++;
                    }
                }
                if (scheduledTemplateOrApp == null)
                {
                    Logging.Logger.Warn("Unable to find template or app to play with ID \"" + address.TemplateId + "\". Restarting sequence instead.");
                }
            }
            else
            {
                // An empty TemplateId means the active template, or the active app when no
                // template is playing.
                scheduledTemplateOrApp = TemplatePlayer == null ? AppPlayer?.ScheduledContent : TemplatePlayer.ScheduledTemplate;
            }

            if (scheduledTemplateOrApp == null)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Restarting sequence.");
                }

                // Restart afterwards resets the sequencer and picks a candidate only when none is
                // current.
                Stop();
                Restart(reason);
                return; // No template to start.
            }

            if (IsTemplateOrAppStalled(scheduledTemplateOrApp))
            {
                Logging.Logger.Warn($"Unable to play stalled template or app {(scheduledTemplateOrApp != null ? scheduledTemplateOrApp.Content.ToString() : "<empty>")}.");
                return;
            }

            // Tells the current template why it is ending before another item replaces it.
            if (TemplatePlayer != null && TemplatePlayer.ScheduledTemplate != scheduledTemplateOrApp)
            {
                TemplatePlayer.SetStopReason(Contents.ContentPlayerStopReason.TemplateRequested);
            }

            if (scheduledTemplateOrApp is ScheduledFormatTemplate scheduledTemplate2)
            {
                // When replaying the current template, the player is cleared first; otherwise Play
                // would reuse the running TemplatePlayer instead of starting a fresh one.
                if (Forms.IsNullOrEmptyGuid(address.TemplateId) && TemplatePlayer != null)
                {
                    SetScheduledTemplate(null, null, null);
                }
                Play(scheduledTemplate2, null, null, reason);
            }
            else
            {
                // Anything that is not a template is treated as an app here.
                PlayApp((ScheduledSignApp)scheduledTemplateOrApp, reason);
            }
        }

        private bool IsTemplateOrAppStalled(ScheduledContent scheduledTemplateOrApp)
        {
            return (scheduledTemplateOrApp is ScheduledFormatTemplate sft && IsTemplateStalled(sft)) ||
                (scheduledTemplateOrApp is ScheduledSignApp sapp && IsAppStalled(sapp));
        }

        /// <summary>
        /// A stall lasts MaxStallDuration from when it was recorded. A template stalled at time t
        /// reads as stalled until just before t+1m and as playable after that, although its map
        /// entry stays.
        /// </summary>
        private bool IsTemplateStalled(ScheduledFormatTemplate sft)
        {
            DateTime valid;
            if (_stalledTemplates.TryGetValue(sft, out valid))
            {
                DateTime utcNow = Context.TimeSource.UtcNow;
                return utcNow - valid < MaxStallDuration;
            }
            return false;
        }

        /// <summary>
        /// Uses the same window as IsTemplateStalled, measured against DateTime.UtcNow.
        /// </summary>
        private bool IsAppStalled(ScheduledSignApp schApp)
        {
            DateTime valid;
            if (_stalledApps.TryGetValue(schApp, out valid))
            {
                DateTime utcNow = DateTime.UtcNow;
                return utcNow - valid < MaxStallDuration;
            }
            return false;
        }

        /// <summary>
        /// Advances until a candidate plays. The first check also seeds firstCandidateIndex with
        /// CandidateCount - 1, and further checks run while the sequencer index differs from it,
        /// which gives the loop a stopping point when nothing can play. After the loop, whether it
        /// ended with a play or by giving up, a parent AppPlayer is stopped with Elapsed. A success
        /// on the very first check returns before that.
        /// </summary>
        private void NextCandidate(PlayReason reason)
        {
            int firstCandidateIndex;
            if (FirstNextCandidateChecked(reason, out firstCandidateIndex))
            {
                return;
            }
            bool validCandidateChecked;
            do
            {
                if (IsDisposed)
                {
                    return;
                }
                int currCandidateIndex;
                if (NextCandidateChecked(reason, ref firstCandidateIndex, out currCandidateIndex))
                {
                    break;
                }
                validCandidateChecked = (firstCandidateIndex != currCandidateIndex);
            }
            while (validCandidateChecked);
            if (IsDisposed)
            {
                return;
            }
            if (ParentPlayer is Apps.AppPlayer parentAppPlayer)
            {
                parentAppPlayer.Stop(Contents.ContentPlayerStopReason.Elapsed);
            }
        }

        /// <summary>
        /// Starts from -1, which CandidateChecked replaces with CandidateCount - 1, for example 3
        /// in a four-item playlist.
        /// </summary>
        private bool FirstNextCandidateChecked(PlayReason reason, out int firstCandidateIndex)
        {
            int candidateIndex = -1;
            return NextCandidateChecked(reason, ref candidateIndex, out firstCandidateIndex);
        }

        private bool NextCandidateChecked(PlayReason reason, ref int firstCandidateIndex, out int currCandidateIndex)
        {
            return CandidateChecked(reason, delegate
            {
                _sequencer.Advance();
            }, ref firstCandidateIndex, out currCandidateIndex);
        }

        /// <summary>
        /// Mirrors NextCandidate but steps backwards and never stops a parent AppPlayer.
        /// </summary>
        private void PreviousCandidate(PlayReason reason)
        {
            int firstCandidateIndex;
            if (FirstPreviousCandidateChecked(reason, out firstCandidateIndex))
            {
                return;
            }
            bool validCandidateChecked;
            do
            {
                if (IsDisposed)
                {
                    return;
                }
                int currCandidateIndex;
                if (PreviousCandidateChecked(reason, ref firstCandidateIndex, out currCandidateIndex))
                {
                    break;
                }
                validCandidateChecked = (firstCandidateIndex != currCandidateIndex);
            }
            while (validCandidateChecked);
        }

        private bool FirstPreviousCandidateChecked(PlayReason reason, out int firstCandidateIndex)
        {
            int candidateIndex = -1;
            return PreviousCandidateChecked(reason, ref candidateIndex, out firstCandidateIndex);
        }

        private bool PreviousCandidateChecked(PlayReason reason, ref int firstCandidateIndex,
            out int currCandidateIndex)
        {
            return CandidateChecked(reason, delegate
            {
                _sequencer.Rewind();
            }, ref firstCandidateIndex, out currCandidateIndex);
        }

        /// <summary>
        /// Moves the sequencer one step with directionAction, then plays the current item unless it
        /// is stalled. Returns true when Play or PlayApp ran without error. A stalled item or a
        /// caught exception raises RuntimeError and returns false, so the caller tries the next
        /// step. Only an InvalidOperationException whose message contains "recursion" escapes.
        /// </summary>
        private bool CandidateChecked(PlayReason reason, Action directionAction, ref int firstCandidateIndex,
            out int currCandidateIndex)
        {
            currCandidateIndex = -1;
            RuntimeError runtimeError = null;
            if (IsDisposed)
            {
                return false;
            }
            try
            {
                directionAction();
                // Normalizes the caller's reference index: with four candidates, -1 becomes 3 and
                // 7 becomes 0.
                if (firstCandidateIndex < 0)
                {
                    firstCandidateIndex = _sequencer.CandidateCount - 1;
                }
                else if (firstCandidateIndex >= _sequencer.CandidateCount)
                {
                    firstCandidateIndex = 0;
                }
                // Read after the move, so the caller compares the newly reached index against the
                // reference.
                currCandidateIndex = _sequencer.CandidateIndex;
                ScheduledContent scheduledContent = _sequencer.Current;
                if (scheduledContent == null)
                {
                    // When there is no current item, the template player is cleared; the exception
                    // thrown next is caught below and becomes a runtime error.
                    SetScheduledTemplate(null, null, null);
                    throw new InvalidOperationException("No template to play.");
                }
                ScheduledFormatTemplate scheduledTemplate = scheduledContent as ScheduledFormatTemplate;
                if (scheduledTemplate != null)
                {
                    if (IsTemplateStalled(scheduledTemplate))
                    {
                        runtimeError = new RuntimeError(string.Format("Template \"{0}\" ({1}) is stalled.", scheduledTemplate.Name, scheduledTemplate.UniqueId));
                    }
                    else
                    {
                        Play(scheduledTemplate, null, null, reason);
                    }
                }
                else
                {
                    ScheduledSignApp scheduledSignApp = scheduledContent as ScheduledSignApp;
                    if (scheduledSignApp != null)
                    {
                        if (IsAppStalled(scheduledSignApp))
                        {
                            runtimeError = new RuntimeError(string.Format("App \"{0}\" ({1}) is stalled.", scheduledSignApp.Name, scheduledSignApp.UniqueId));
                        }
                        else
                        {
                            PlayApp(scheduledSignApp, reason);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("Unexpected content: " + scheduledContent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown so a recursion error reaches the caller instead of becoming a skipped
                // candidate; every other exception is logged and reported.
                if (ex is InvalidOperationException && ex.Message.Contains("recursion"))
                {
                    throw;
                }
                Logging.Logger.Error("Unexpected error while checking candidates to play.", ex);
                runtimeError = new RuntimeError(ex);
            }
            if (runtimeError == null)
            {
                return true;
            }
            OnRuntimeError(new RuntimeErrorEventArgs(runtimeError));
            return false;
        }

        /// <summary>
        /// Reports 0 once disposed instead of reading the sequencer.
        /// </summary>
        internal int CandidateCount
        {
            get
            {
                return IsDisposed ? 0 : _sequencer.CandidateCount;
            }
        }

        /// <summary>
        /// Adds the current app player and any app player active in a region of the current
        /// template. It then recurses into the playlists those app players own, so the list covers
        /// every nested level.
        /// </summary>
        private void CollectAppPlayers(ICollection<Apps.AppPlayer> appPlayers)
        {
            if (_appPlayer != null)
            {
                appPlayers.Add(_appPlayer);
                if (_appPlayer.PlaylistPlayer != null)
                {
                    _appPlayer.PlaylistPlayer.CollectAppPlayers(appPlayers);
                }
            }
            if (_templatePlayer != null)
            {
                // Recurse each child app player, too.
                foreach (RegionPlayer regionPlayer in _templatePlayer.RegionPlayers)
                {
                    if (regionPlayer.ActiveContentPlayer is Apps.AppPlayer appPlayer)
                    {
                        appPlayers.Add(appPlayer);
                        if (appPlayer.PlaylistPlayer != null)
                        {
                            appPlayer.PlaylistPlayer.CollectAppPlayers(appPlayers);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes a scanned code through the player tree: nested app playlists first, then this
        /// playlist's reader-ID table, then templates reached through an app's reader ID. The idle
        /// timer is reset first. Returns true if any level handled the code, and only a call with
        /// logIfNotFound raises a not-found runtime error.
        /// </summary>
        public bool SendBarcode(string barcode, bool logIfNotFound)
        {
            if (IsDisposed)
            {
                return false;
            }

            Logging.Logger.InfoFormat("Sending reader ID \"{0}\".", barcode);
            
            bool wasHandled = false;

            ResetIdleTimer();

            // Send to app players.
            var appPlayers = new List<Apps.AppPlayer>();
            CollectAppPlayers(appPlayers);

            foreach (Apps.AppPlayer appPlayer in appPlayers)
            {
                if (appPlayer != null && appPlayer.PlaylistPlayer != null)
                {
                    // Nested calls pass false, so only the outermost call can report a missing ID;
                    // their results are ORed in.
                    wasHandled |= appPlayer.PlaylistPlayer.SendBarcode(barcode, false);
                }
            }

            // Search this playlist.
            Playlist.ReaderIdSearchResult searchResults = _playlist.FindContentsByReaderId(barcode);
            if (searchResults != null)
            {
                wasHandled = true;
                // The code is stored in the keyboard system variable before any matched content
                // plays.
                Context.SetRuntimeVariable(Channel.SystemVariableNameKeyboard, barcode);
                foreach (Tuple<ScheduledFormatTemplateRegion, ScheduledContent> item in searchResults.RegionAndContents)
                {
                    // Plays every matched region and content pair of the matched template; later
                    // pairs reuse the player whenever Play's reuse test passes.
                    Play(searchResults.ScheduledTemplate, item.Item1, item.Item2, PlayReason.FromReaderId());
                }
            }
            else
            {
                // Search all other templates.
                FormatTemplate template = TypedContext.FindTemplateForAppReaderId(barcode);
                // Only a template scheduled in this playlist is played, and the first scheduled
                // use of it is chosen.
                var scheduledTemplate = (template != null ? _playlist.ScheduledFormatTemplates.FirstOrDefault(sft => sft.Template.UniqueId == template.UniqueId) : null);
                if (scheduledTemplate != null)
                {
                    wasHandled = true;
                    Play(scheduledTemplate, null, null, PlayReason.FromReaderId());
                }
                else if (logIfNotFound && !wasHandled)
                {
                    var runtimeError = new RuntimeErrorEventArgs(new RuntimeError("Reader ID \"" + barcode + "\" was not found."));
                    OnRuntimeError(runtimeError);
                }
            }

            return wasHandled;
        }

        /// <summary>
        /// Each statement gets a new script handler, whose persistent-variable events are relayed
        /// through SetPersistentVariableReceived and UnsetPersistentVariableReceived. Returns false
        /// once disposed.
        /// </summary>
        internal bool ExecuteScript(ScriptStatement statement, PlayReason reason)
        {
            if (IsDisposed)
            {
                return false;
            }

            PlaylistPlayerScriptHandler scriptHandler = new PlaylistPlayerScriptHandler(this, reason);
            scriptHandler.SetPersistentVariableReceived += ScriptHandler_SetPersistentVariableReceived;
            scriptHandler.UnsetPersistentVariableReceived += ScriptHandler_UnsetPersistentVariableReceived;
            return scriptHandler.Execute(statement);
        }

        private void ScriptHandler_SetPersistentVariableReceived(object sender, Signage.PersistentVariables.PersistentVariableEventArgs e)
        {
            OnSetPersistentVariableReceived(e);
        }

        private void ScriptHandler_UnsetPersistentVariableReceived(object sender, Signage.PersistentVariables.PersistentVariableEventArgs e)
        {
            OnUnsetPersistentVariableReceived(e);
        }

        public void SetGlobalVariable(string name, string value)
        {
            TypedContext.SetGlobalRuntimeVariable(name, value);
        }

        public void SetDomainVariable(Guid domain, string name, string value)
        {
            TypedContext.SetDomainRuntimeVariableValue(domain, name, value);
        }

        /// <summary>
        /// Each call builds a fresh PlayerVariableHandler over TypedContext and returns its result.
        /// </summary>
        public bool SetVariable(string name, string value)
        {
            PlayerVariableHandler handler = new PlayerVariableHandler(TypedContext);
            return handler.SetVariable(name, value);
        }

        public bool UnsetVariable(string name)
        {
            PlayerVariableHandler handler = new PlayerVariableHandler(TypedContext);
            return handler.UnsetVariable(name);
        }

        internal PlaylistPlayerPluginManager PluginManager { get; private set; }

        /// <summary>
        /// Creates the plugin manager once, handing it the machine's variables and the view. Later
        /// calls are ignored until DisposePlugins clears it.
        /// </summary>
        public void InitializePlugins(IPlaylistPlayerView playerView, IEnumerable<string> catalogDirectories,
            string dllDirectory)
        {
            if (PluginManager == null)
            {
                PluginManager = new PlaylistPlayerPluginManager
                {
                    CatalogDirectories = catalogDirectories,
                    DllDirectory = dllDirectory
                };
                PluginManager.Initialize(Playlist.Machine.Variables, playerView);
            }
        }

        public void DisposePlugins()
        {
            if (PluginManager != null)
            {
                PluginManager.Dispose();
                PluginManager = null;
            }
        }

        /// <summary>
        /// Without InitializePlugins, plugin scripts are refused with a warning and false.
        /// </summary>
        public bool ExecuteScriptForPlugin(ScriptStatement statement)
        {
            if (PluginManager == null)
            {
                Logging.Logger.Warn("ExecuteScriptForPlugin: plugin manager not created.");
                return false;
            }
            return PluginManager.ExecuteScript(statement);
        }

        /// <summary>
        /// Finds the requestedIndex-th scheduled template whose name matches exactly,
        /// case-sensitive. With fewer matches, the last match is returned and actualIndex counts
        /// the matches: two matches and requestedIndex 5 give the second match with actualIndex 2.
        /// No match gives null and 0.
        /// </summary>
        internal ScheduledFormatTemplate FindScheduledTemplate(string templateName, int requestedIndex,
            out int actualIndex)
        {
            ScheduledFormatTemplate scheduledTemplate = null;
            int index = 0;
            foreach (ScheduledFormatTemplate tempScheduledTemplate in Playlist.ScheduledFormatTemplates)
            {
                if (tempScheduledTemplate.Name == templateName)
                {
                    scheduledTemplate = tempScheduledTemplate;
                    if (index >= requestedIndex)
                    {
                        break;
                    }
                    index++;
                }
            }
            actualIndex = index;
            return scheduledTemplate;
        }

        /// <summary>
        /// Follows the same index rules, but a scheduled app matches by its own name or its app's
        /// name, ignoring case.
        /// </summary>
        internal ScheduledSignApp FindScheduledApp(string appName, int requestedIndex,
            out int actualIndex)
        {
            ScheduledSignApp scheduledApp = null;
            int index = 0;
            foreach (ScheduledSignApp tempScheduledApp in Playlist.ScheduledApps)
            {
                if (string.Equals(tempScheduledApp.Name, appName, StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(tempScheduledApp.App.Name, appName, StringComparison.InvariantCultureIgnoreCase))
                {
                    scheduledApp = tempScheduledApp;
                    if (index >= requestedIndex)
                    {
                        break;
                    }
                    index++;
                }
            }
            actualIndex = index;
            return scheduledApp;
        }

        private void Context_ResourcesNeeded(object sender, ResourcesNeededEventArgs e)
        {
            // PlaylistPlayer only concerns itself with the playlist's context (i.e., not the content of the
            // playlist, because that will be handled by either a template or app player).
            if (_resourceRetriever == null)
            {
                // The retriever is built from the first request's context only, and later requests
                // return without setting Resources.
                _resourceRetriever = new ResourceVariableRetriever(e.Context, Settings.DownloadService);
            }
            else
            {
                return;
            }

            e.Resources = _resourceRetriever.Retrieve();
        }

        #region Context event handling

        private void Context_RuntimeVariableSet(object sender, VariableSetEventArgs e)
        {
            OnContextVariablesChanged(EventArgs.Empty);
        }

        private void Context_ResourcesChanged(object sender, EventArgs e)
        {
            OnContextVariablesChanged(EventArgs.Empty);
        }

        private void Context_CloudLabelsChanged(object sender, EventArgs e)
        {
            OnContextVariablesChanged(EventArgs.Empty);
        }

        #endregion

        public event EventHandler ContextVariablesChanged;

        /// <summary>
        /// Runs for runtime-variable, resource and cloud-label changes. After subscribers are
        /// notified, the current template is resolved again. A changed PlayerBackColor raises
        /// RedrawBackgroundColor, and a changed BackColor is pushed to the template player as ARGB.
        /// </summary>
        protected virtual void OnContextVariablesChanged(EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            ContextVariablesChanged?.Invoke(this, EventArgs.Empty);

            FormatTemplate template = TemplatePlayer?.ScheduledTemplate?.Template;
            if (template != null)
            {
                // Resolve template again, since a variable could change colors, states, etc.
                Color backColor = template.PlayerBackColor;
                Color colorRef = template.BackColor;
                new ResolveVariablesVisitor(Context).DynamicVisit(template);
                if (template.PlayerBackColor != backColor)
                {
                    OnRedrawBackgroundColor();
                }
                if (template.BackColor != colorRef)
                {
                    TemplatePlayer.BackgroundColorArgb = template.BackColor.ToArgb();
                }
            }
        }

        public event EventHandler RedrawBackgroundColor;

        public virtual void OnRedrawBackgroundColor()
        {
            RedrawBackgroundColor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts a new idle period. The last inactivity drops to zero, so the next idle-timed
        /// window starts from zero, and the idle timer is armed only when the channel or the
        /// current template has one.
        /// </summary>
        public void ResetIdleTimer()
        {
            if (IsDisposed)
            {
                return;
            }

            _lastInactivityDuration = TimeSpan.Zero;
            if (HasIdleTimer && UserActivityState != null)
            {
                UserActivityState.Reset();
                _isIdleTimerEnabled = true;
            }
        }

        private bool HasChannelIdleTimer
        {
            get
            {
                return Context.Channel != null && Context.Channel.IdleTimerDuration > TimeSpan.Zero;
            }
        }

        /// <summary>
        /// True when the channel has a positive idle duration or the current template has
        /// idle-timed contents.
        /// </summary>
        private bool HasIdleTimer
        {
            get
            {
                return HasChannelIdleTimer || (_templatePlayer != null && _templatePlayer.HasIdleTimedContents);
            }
        }

        private bool HasScreenFlush
        {
            get
            {
                return Context.Channel != null && ContentManager.DataModel.ScreenFlushProperties.IsScreenFlushValid(Context.Channel);
            }
        }

        /// <summary>
        /// Posts itself to the synchronizer when called off its thread, so PropertyChanged reaches
        /// subscribers there.
        /// </summary>
        protected void InvokePropertyChanged(string propertyName)
        {
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.BeginInvoke((Action<string>)InvokePropertyChanged, propertyName);
                return;
            }
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public bool TryGetVariableValue(string name, out string value)
        {
            return Context.TryGetVariableValue(name, out value);
        }

        public string FindFileOrDirectory(string path, bool canFindFile, bool canFindDirectory)
        {
            return DynamicUrlUtil.FindFileOrDirectory(path, Context, canFindFile, canFindDirectory);
        }

        public IScheduledAny ScheduledItem
        {
            get { return _sequencer == null ? null : _sequencer.Current; }
        }

        #region Multicast (NetSync)
        
        /// <summary>
        /// The multicast members delegate to PlaylistPlayerMulticastHandler, which is created in
        /// the constructor and disposed in Dispose(true).
        /// </summary>
        public SyncType NetSyncRole(RegionPlayer regionPlayer)
        {
            return _multicastHandler.SyncRoleFromRootSet(regionPlayer);
        }

        public int NetSyncTtl { get { return _multicastHandler.Ttl; } }

        public IPAddress NetSyncIPAddress { get { return _multicastHandler.IPAddress; } }

        public int NetSyncPort { get { return _multicastHandler.Port; } }

        internal void CheckRegionForNetSync(RegionPlayer regionPlayer)
        {
            _multicastHandler.CheckRegion(regionPlayer);
        }

        internal void UnregisterNetSyncRegionPlayer(RegionPlayer regionPlayer)
        {
            _multicastHandler.UnregisterRegionPlayer(regionPlayer);
        }
        
        internal Task<int> SendNetSyncMessage(PlayerCommandMessage message)
        {
            return _multicastHandler.SendPlayerCommandMessage(message);
        }
        
        internal Task<int> SendNetSyncMessage(ExecuteScriptMessage message)
        {
            return _multicastHandler.SendExecuteScriptMessage(message);
        }

        /// <summary>
        /// TTL precedence is a parseable NetSync_TTL variable, then a non-zero ttl argument, then
        /// 3. The variable "5" gives 5, marked as coming from the variable. "abc" with ttl 0 gives
        /// 3 plus a warning, and no variable with ttl 8 gives 8.
        /// </summary>
        public void UpdateMulticastConfigurationFromDeviceSettings(string syncTypeExpr, string iPAddressExpr, string portExpr, int ttl)
        {
            // Default ttl = 3
            int ttl2 = 3;
            bool ttlIsFromVariable = false;
            TryGetVariableValue("NetSync_TTL", out string ttlString);
            if (!string.IsNullOrEmpty(ttlString) && int.TryParse(ttlString, out int parsedTtl))
            {
                ttl2 = parsedTtl;
                ttlIsFromVariable = true;
            }
            else if (ttl != 0)
            {
                ttl2 = ttl;
            }
            if (!string.IsNullOrEmpty(ttlString) && !ttlIsFromVariable)
            {
                Logging.Logger.Warn($"Failed to parse value for variable NetSync_TTL; using value of {ttl2} from the Leader player's properties settings, instead.");
            }

            _multicastHandler.UpdateSettings(syncTypeExpr, iPAddressExpr, portExpr, ttl2, ttlIsFromVariable);
        }

        /// <summary>
        /// Accepts "leader" or "master" for Leader, "follower" or "slave" for Follower, and "none",
        /// all ignoring case. Anything else, including null, returns false with None.
        /// </summary>
        public static bool TryParseSyncType(string text, out SyncType result)
        {
            if (string.Equals(text, "master", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(text, "leader", StringComparison.InvariantCultureIgnoreCase))
            {
                result = SyncType.Leader;
                return true;
            }
            if (string.Equals(text, "slave", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(text, "follower", StringComparison.InvariantCultureIgnoreCase))
            {
                result = SyncType.Follower;
                return true;
            }
            if (string.Equals(text, "none", StringComparison.InvariantCultureIgnoreCase))
            {
                result = SyncType.None;
                return true;
            }
            result = SyncType.None;
            return false;
        }
        #endregion
        #region IDisposable and implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PlaylistPlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose is idempotent through IsDisposed, which is set only at the end, so handlers
        /// triggered while players are torn down still run. The context is disposed on both the
        /// Dispose and the finalizer paths. Unhooking and disposing the owned players, timer,
        /// plugins, speech and loader happen only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (Context is IDisposable disposableContext)
            {
                disposableContext.Dispose();
            }

            if (disposing)
            {
                TypedContext.ResourcesNeeded -= Context_ResourcesNeeded;
                TypedContext.ResourcesChanged -= Context_ResourcesChanged;
                TypedContext.RuntimeVariableSet -= Context_RuntimeVariableSet;
                TypedContext.CloudLabelsChanged -= Context_CloudLabelsChanged;

                _multicastHandler.Dispose();
                DisposePlugins();
                DisposeTimer();
                _isIdleTimerEnabled = false;

                if (_resourceRetriever != null)
                {
                    _resourceRetriever.Dispose();
                }

                // The app player is unhooked before disposal, so none of its events reach this
                // player's handlers, which could otherwise advance the sequence.
                Apps.AppPlayer prevAppPlayer = _appPlayer;
                _appPlayer = null;
                if (prevAppPlayer != null)
                {
                    UnhookAppPlayer(prevAppPlayer);
                    prevAppPlayer.Dispose();
                }
                TemplatePlayer prevTemplatePlayer = _templatePlayer;
                _templatePlayer = null;
                if (prevTemplatePlayer != null)
                {
                    // The stopping events stay attached while the template player disposes and are
                    // removed afterwards, as in SetScheduledTemplate. Stopped is already detached,
                    // so disposal cannot reach NextCandidate.
                    UnhookTemplatePlayer(prevTemplatePlayer, false);
                    prevTemplatePlayer.Dispose();
                    UnhookTemplatePlayerStoppingEvents(prevTemplatePlayer);
                }

                ScreenFlushPlayer prevScreenFlushPlayer = _screenFlushPlayer;
                _screenFlushPlayer = null;
                if (prevScreenFlushPlayer != null)
                {
                    prevScreenFlushPlayer.Dispose();
                }

                SpeechSynthesizer prevSpeechSynth = _speechSynth;
                _speechSynth = null;
                // Speak creates the synthesizer only on Windows, and this check also guards the
                // Windows-only API calls.
                if (OperatingSystem.IsWindows() && prevSpeechSynth != null)
                {
                    prevSpeechSynth.SpeakCompleted -= SpeechSynth_SpeakCompleted;
                    prevSpeechSynth.Dispose();
                }

                // Disposes a player still waiting in _prevPlayer because its successor never
                // raised AppLoaded.
                IAnyPlayer prevPlayer = _prevPlayer;
                _prevPlayer = null;
                if (prevPlayer is IDisposable disposablePlayer)
                {
                    disposablePlayer.Dispose();
                }

                ResourceLoader.ResourcesLoaded -= ResourceLoader_ResourcesLoaded;
                ResourceLoader.Dispose();
            }

            IsDisposed = true;
        }

        /// <summary>
        /// An app that cannot play is reported, registered as a fatal error for its content, and
        /// stalled, and the sequence moves on. The stall makes CandidateChecked skip that app for
        /// MaxStallDuration.
        /// </summary>
        private void AppPlayer_UnableToPlay(object sender, UnableToPlayEventArgs playerArgs)
        {
            if (IsDisposed)
            {
                return;
            }
            RuntimeError runtimeError = new RuntimeError(playerArgs.Message);
            OnRuntimeError(new RuntimeErrorEventArgs(runtimeError));
            ContentPlayer.RegisterFatalError(playerArgs.Content, runtimeError.Message, null);
            if (playerArgs.ScheduledContent is ScheduledSignApp scheduledApp)
            {
                StallApp(scheduledApp, DateTime.UtcNow);
            }
            NextCandidate(PlayReason.FromSchedule());
        }

        /// <summary>
        /// With includeStoppingEvents false, CategoryStop and RegionPlayerContentPlayerStopping
        /// stay attached. The caller must later call UnhookTemplatePlayerStoppingEvents, as
        /// SetScheduledTemplate and Dispose do.
        /// </summary>
        private void UnhookTemplatePlayer(TemplatePlayer templatePlayer, bool includeStoppingEvents = true)
        {
            templatePlayer.CategoryStart -= TemplatePlayer_CategoryStart;
            templatePlayer.RegionPlayerContentPlayerStarting -= TemplatePlayer_RegionPlayerContentPlayerStarting;
            templatePlayer.RegionPlayerContentPlayerAfterStart -= TemplatePlayer_RegionPlayerContentPlayerAfterStart;
            templatePlayer.RegionPlayerContentPlayerStopped -= TemplatePlayer_RegionPlayerContentPlayerStopped;
            templatePlayer.RuntimeError -= Player_RuntimeError;
            templatePlayer.Stopping -= TemplatePlayer_Stopping;
            templatePlayer.Stopped -= TemplatePlayer_Stopped;

            if (includeStoppingEvents)
            {
                UnhookTemplatePlayerStoppingEvents(templatePlayer);
            }
        }

        private void UnhookTemplatePlayerStoppingEvents(TemplatePlayer templatePlayer)
        {
            templatePlayer.CategoryStop -= TemplatePlayer_CategoryStop;
            templatePlayer.RegionPlayerContentPlayerStopping -= TemplatePlayer_RegionPlayerContentPlayerStopping;
        }

        /// <summary>
        /// Removes every handler attached in SetScheduledApp except AppLoaded, which
        /// AppPlayer_AppLoaded removes itself.
        /// </summary>
        private void UnhookAppPlayer(Apps.AppPlayer appPlayer)
        {
            appPlayer.RuntimeError -= Player_RuntimeError;
            appPlayer.AfterStart -= AppPlayer_AfterStart;
            appPlayer.Stopping -= AppPlayer_Stopping;
            appPlayer.Stopped -= AppPlayer_Stopped;
            appPlayer.UnableToPlay -= AppPlayer_UnableToPlay;
        }

        /// <summary>
        /// Unhooks before disposing and clears the field, so EnsureTimerStarted builds a new timer
        /// next time.
        /// </summary>
        private void DisposeTimer()
        {
            if (_timer != null)
            {
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }
        }       

        #endregion
    }
}
