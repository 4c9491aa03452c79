/*
 * Plays one scheduled format template by keeping a dictionary of region players keyed by
 * scheduled-region content ID. It creates a region player on demand, either when a region's
 * schedule occurs or when a behavior or script asks for specific content. Play clears stall state,
 * makes sure every active region has a player, then picks for each player whether it plays
 * specific content, takes over content from a spanning region of the previous template, or
 * restarts its sequence, and finally fires play triggers. A one-second coarse timer, marshalled
 * through the playlist player's synchronizer, resumes stalled regions, starts regions that become
 * scheduled and checks interruptions while playing. Region-player events are re-raised;
 * sequence-region stops and root-set ends become template-level Stopping and Stopped, and when
 * every region stalls the template is reported stalled to the playlist player.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Contents;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Wayfinding;
using Signage.Apps;
using Signage.Contents;
using Signage.Playlists;
using Signage.Regions;
using static Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using ContentSetPlayerSetEndReason = Signage.ContentSets.ContentSetPlayerSetEndReason;
using ContentSetPlayerStopEventArgs = Signage.ContentSets.ContentSetPlayerStopEventArgs;
using ContentSetEndedEventArgs = Signage.ContentSets.ContentSetEndedEventArgs;
using ContentSetStartEventArgs = Signage.ContentSets.ContentSetStartEventArgs;
using ContentSetStopEventArgs = Signage.ContentSets.ContentSetStopEventArgs;
using RegionPlayerStartEventArgs = Signage.Regions.RegionPlayerStartEventArgs;
using RegionPlayerStopEventArgs = Signage.Regions.RegionPlayerStopEventArgs;
using RegionPlayerTransitionOutEventArgs = Signage.Regions.RegionPlayerTransitionOutEventArgs;

namespace Signage.Templates
{
    public class TemplatePlayer : ITemplatePlayer, IPlayerSynchronizer, INotifyPropertyChanged, IDisposable, IPlayer
    {
        /// <summary>
        /// Handed to every region player on each timer tick while the template itself is not
        /// stalled, so a region stalled for longer than one minute can be resumed by
        /// ResumeIfStallTimeoutExpired.
        /// </summary>
        private static readonly TimeSpan StallTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Created and started in the constructor with a one-second period. DisposeTimer, run from
        /// both Stop and Dispose, sets it to null, and Play does not recreate it.
        /// </summary>
        private CoarseTimer _timer;
        /// <summary>
        /// Cached delegate to HandleTimerElapsed, so each tick posts the same delegate instance
        /// through BeginInvoke.
        /// </summary>
        private readonly Action<CoarseTimerElapsedEventArgs> _timerElapsedCallback;
        /// <summary>
        /// True from Play until Stop, or until RootSetEnded finds every region stalled. The timer
        /// starts newly scheduled regions and checks interruptions only while this is true.
        /// </summary>
        private bool _playing;
        /// <summary>
        /// UTC time from Context.TimeSource at which every region was found stalled; null means not
        /// stalled. Play resets it to null.
        /// </summary>
        private DateTime? _whenStalled;
        private readonly ScheduledFormatTemplate _scheduledTemplate;
        #region Stranded, Idle-Timed Contents

        /// <summary>
        /// Built once in the constructor: one entry for each scheduled content, in any region,
        /// whose "IdleTimeout" variable reads as a TimeSpan, paired with that timeout.
        /// </summary>
        private readonly IEnumerable<Tuple<ContentAddress, TimeSpan>> _idleTimedContents;

        #endregion
        #region Left

        public const string LeftPropertyName = "Left";

        private double _left;

        #endregion

        #region Top

        public const string TopPropertyName = "Top";

        private double _top;

        #endregion

        /// <summary>
        /// Width and height are copied from the template at construction and never change
        /// afterwards.
        /// </summary>
        private readonly double _originalWidth;
        private readonly double _originalHeight;
        /// <summary>
        /// Keyed by the scheduled region's ContentUniqueId. Entries are added only by
        /// EnsureRegionPlayerExists and removed only in Dispose; Stop leaves them in place.
        /// </summary>
        private readonly IDictionary<Guid, RegionPlayer> _regionPlayers;
        private readonly PlaylistPlayer _playlistPlayer;
        #region BackgroundColorArgb

        public const string BackgroundColorArgbPropertyName = "BackgroundColorArgb";

        /// <summary>
        /// Starts as opaque black, then the constructor overwrites it with the template's computed
        /// background.
        /// </summary>
        private int _backgroundColorArgb;

        #endregion

        /// <summary>
        /// Rewritten on every TransitioningOut notification from a region player. It is true only
        /// when a sequence region was stopping and out-transition data was found.
        /// </summary>
        public bool TransitionedOutOnPreviousPlay;
        /// <summary>
        /// Each entry is a three-element array [contentName, regionName, contentArgumentText],
        /// pushed by PushContent and replayed last-in first-out by PopContent.
        /// </summary>
        private readonly Stack<string[]> _contentStack;
        private ContentPlayerStopReason _stopReason;
        /// <summary>
        /// Exposed through ActiveControlKeys; this class only creates the map and does not fill it.
        /// </summary>
        private readonly IDictionary<RegionPlayer, IList<KeyboardEventBehavior.KeyType>> _activeControlKeysMap;
        /// <summary>
        /// Created in the constructor with an event data container bound to Context. Play triggers
        /// fire at the end of Play, variable triggers fire on real runtime-variable changes, and
        /// its PerformerExecute is re-raised by this player.
        /// </summary>
        private readonly PlayerTriggerHandler _triggerHandler;

        /// <summary>
        /// Both arguments are required and throw ArgumentNullException when null. Context must be
        /// assigned before CreateEventDataContainer runs at the end, because the container copies
        /// Context.
        /// </summary>
        public TemplatePlayer(PlaylistPlayer playlistPlayer, ScheduledFormatTemplate scheduledTemplate)
        {
            _regionPlayers = new Dictionary<Guid, RegionPlayer>();
            _backgroundColorArgb = Color.Black.ToArgb();
            _contentStack = new Stack<string[]>();
            _activeControlKeysMap = new Dictionary<RegionPlayer, IList<KeyboardEventBehavior.KeyType>>();
            _playlistPlayer = playlistPlayer ?? throw new ArgumentNullException(nameof(playlistPlayer));
            _scheduledTemplate = scheduledTemplate ?? throw new ArgumentNullException(nameof(scheduledTemplate));
            Context = new ScheduledContentContext(playlistPlayer.Context, scheduledTemplate);

            #region stranded, idle-timed contents

            List<Tuple<ContentAddress, TimeSpan>> idleTimedContents = new List<Tuple<ContentAddress, TimeSpan>>();
            foreach (ScheduledFormatTemplateRegion scheduledFormatTemplateRegion in scheduledTemplate.ScheduledContents)
            {
                foreach (ScheduledContent scheduledContent in scheduledFormatTemplateRegion.ScheduledContents)
                {
                    // A content is recorded only when its "IdleTimeout" variable can be read as a
                    // TimeSpan; every other content is skipped.
                    if (scheduledContent.TryGetTypedVariable("IdleTimeout", false, out TimeSpan idleTimeout))
                    {
                        // RegionId holds the scheduled region's ContentUniqueId, the same key
                        // region players are stored under, so PlayScheduledContent can resolve
                        // this address directly.
                        ContentAddress address = new ContentAddress
                        {
                            ContentId = scheduledContent.ContentUniqueId.ToString(),
                            RegionId = scheduledFormatTemplateRegion.ContentUniqueId.ToString(),
                            TemplateId = scheduledTemplate.ContentUniqueId.ToString()
                        };
                        idleTimedContents.Add(new Tuple<ContentAddress, TimeSpan>(address, idleTimeout));
                    }
                }
            }
            _idleTimedContents = idleTimedContents;

            #endregion
            // The timer ticks from construction onward, before Play. Until Play sets _playing,
            // HandleTimerElapsed only runs the stall-resume step.
            _timer = new CoarseTimer(TimeSpan.FromSeconds(1));
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
            _timerElapsedCallback = HandleTimerElapsed;

            // Left and Top start at 0, so because their setters notify only on change, these
            // assignments raise no PropertyChanged.
            Left = 0;
            Top = 0;
            _originalWidth = _scheduledTemplate.Template.Width;
            _originalHeight = _scheduledTemplate.Template.Height;
            // Computed once here; Play recomputes it to force a change notification.
            Color bgColor = ComputeBackgroundColor(_scheduledTemplate.Template);
            _backgroundColorArgb = bgColor.ToArgb();
            RuntimeProperties = new TemplatePlayerPropertySet(_scheduledTemplate);

            _triggerHandler = new PlayerTriggerHandler(this, CreateEventDataContainer(), _scheduledTemplate, null);
            _triggerHandler.PerformerExecute += TriggerHandler_PerformerExecute;
        }

        public TemplatePlayerPropertySet RuntimeProperties { get; }

        public IPlayerContext Context { get; }

        public ScheduledFormatTemplate ScheduledTemplate => _scheduledTemplate;

        #region stranded, idle-timed contents

        public bool HasIdleTimedContents => _idleTimedContents.Any();

        /// <summary>
        /// Compute addresses of content that will idle out.
        /// </summary>
        /// <param name="t1">Lesser-value end of the time interval</param>
        /// <param name="t2">Greater-value end of the time interval</param>
        /// <returns>addresses of the content resident in this template player whose idle timeout equals a value in the specified time interval</returns>
        /// <remarks>
        /// <para><paramref name="t1"/> and <paramref name="t2"/> are used to specify a half-open interval, an interval that is open at the lesser bound and closed at the greater bound.</para>
        /// </remarks>
        public IEnumerable<ContentAddress> IdleTimedContentsOccurring(TimeSpan t1, TimeSpan t2)
        {
            // Half-open interval (t1, t2]. Example: with contents timing out at 30s and 60s, (30s,
            // 60s] yields only the 60s one and (0, 30s] only the 30s one, so adjacent intervals
            // report each content once.
            return _idleTimedContents.Where(tuple => t1 < tuple.Item2 && tuple.Item2 <= t2).Select(tuple => tuple.Item1);
        }

        #endregion

        public double Left
        {
            get { return _left; }
            set
            {
                // Notifies only on a real change; InvokePropertyChanged may post the notification
                // to the synchronizer thread.
                if (_left != value)
                {
                    _left = value;
                    InvokePropertyChanged(LeftPropertyName);
                }
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    InvokePropertyChanged(TopPropertyName);
                }
            }
        }

        public double OriginalWidth { get { return _originalWidth; } }

        public double OriginalHeight { get { return _originalHeight; } }

        /// <summary>
        /// Set true when a sequence region reports stopping or stopped, and never cleared in this
        /// class. The next template reads it through prevTemplatePlayer in ComputePlayersToStart to
        /// refuse content transfer from an ended sequence region.
        /// </summary>
        internal bool DidSequenceRegionEnd { get; private set; }

        public IEnumerable<RegionPlayer> RegionPlayers
        {
            // Returns a snapshot list, so callers can enumerate it while players are added or the
            // dictionary is cleared.
            get { return _regionPlayers.Values.ToList(); }
        }

        IEnumerable<IRegionPlayer> ITemplatePlayer.RegionPlayers
        {
            get { return RegionPlayers; }
        }

        private RegionPlayer RegionPlayerByRegion(FormatTemplateRegion region)
        {
            // A null region yields null without any lookup; otherwise it looks up by the region's
            // UniqueId.
            return region != null ? RegionPlayerByRegionId(region.UniqueId) : null;
        }

        /// <summary>
        /// Get active region player, if any, hosting content within identified region.
        /// </summary>
        /// <param name="regionId">ID of the region whose active region player is requested</param>
        /// <returns>Region player hosting content within identified scheduled region; <b>null</b> if no such region player exists</returns>
        internal RegionPlayer RegionPlayerByRegionId(Guid regionId)
        {
            // When the ID is absent, TryGetValue leaves the out value at its default, so null is
            // returned.
            _regionPlayers.TryGetValue(regionId, out RegionPlayer regionPlayer);
            return regionPlayer;
        }

        internal bool TryGetRegionPlayerByRegionId(Guid regionId, out RegionPlayer regionPlayer)
        {
            // Tries the ID directly as a dictionary key first; only on a miss does it fall back to
            // scheduled-item IDs.
            bool result = _regionPlayers.TryGetValue(regionId, out regionPlayer);
            if (!result)
            {
                // The region player hosting "nested" content (e.g. content in a RegionSwitcher)
                // is exposed through its host scheduled region. So lookup through region to get
                // the root-level region player.
                foreach (ScheduledContent sourceScheduledContent in _scheduledTemplate.ScheduledContents)
                {
                    // Matches the scheduled item's UniqueId, then retries with its
                    // ContentUniqueId. It stops at the first match, so the result reflects only
                    // that single retry.
                    if (sourceScheduledContent.UniqueId == regionId)
                    {
                        result = _regionPlayers.TryGetValue(sourceScheduledContent.ContentUniqueId, out regionPlayer);
                        break;
                    }
                }
            }
            return result;
        }

        internal bool TryGetRegionPlayer(string regionName, out RegionPlayer regionPlayer)
        {
            // Name match comes first. Only if no name matches is regionName parsed as a GUID and
            // used as a dictionary key. Example: "Main" finds a region named "MAIN"; a GUID string
            // naming no region is looked up by ID.
            regionPlayer = RegionPlayerByRegionName(regionName);
            if (regionPlayer != null)
                return true;
            return Guid.TryParse(regionName, out Guid id) && _regionPlayers.TryGetValue(id, out regionPlayer);
        }

        ///<summary>Find region player by region name. Return null if not found</summary>
        public RegionPlayer RegionPlayerByRegionName(string regionName)
        { 
            RegionPlayer regionPlayer = null;
            // Null or whitespace names never match. When several regions share a name, the first
            // in dictionary enumeration order wins.
            if (!string.IsNullOrWhiteSpace(regionName))
                regionPlayer = _regionPlayers.Values.FirstOrDefault(rp => regionName.Equals(rp.ScheduledRegion.Region.Name, StringComparison.CurrentCultureIgnoreCase));
            return regionPlayer;
        }

        public event EventHandler<FieldEventArgs<RegionPlayer>> RegionPlayerRemoved;
        protected virtual void OnRegionPlayerRemoved(FieldEventArgs<RegionPlayer> e)
        {
            RegionPlayerRemoved?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<RegionPlayer>> RegionPlayerAdded;
        protected virtual void OnRegionPlayerAdded(FieldEventArgs<RegionPlayer> e)
        {
            RegionPlayerAdded?.Invoke(this, e);
        }

        internal LiveDataContainer CreateEventDataContainer()
        {
            // Called from the constructor after Context is set, so the container is bound to this
            // template's scheduled context.
            return new LiveDataContainer { Context = Context };
        }

        public bool IsStalled => _whenStalled != null;

        /// <summary>
        /// How long this template player has been stalled.
        /// </summary>
        /// <param name="utcNow">Current date and time, UTC</param>
        /// <returns>Time span of stall</returns>
        public TimeSpan StallDuration(DateTime utcNow)
        {
            // Example: stalled at 10:00:00 UTC, with utcNow 10:00:45, gives 45 seconds; when not
            // stalled the result is zero.
            if (_whenStalled == null)
                return TimeSpan.Zero;
            return utcNow - _whenStalled.Value;
        }

        public PlaylistPlayer PlaylistPlayer => _playlistPlayer;

        private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
        {
            // Runs on the timer's thread. It ignores ticks after disposal and otherwise posts the
            // tick to the synchronizer, passing e as the single argument.
            if (IsDisposed)
                return;
            BeginInvoke(_timerElapsedCallback, [e]);
        }

        private void HandleTimerElapsed(CoarseTimerElapsedEventArgs e)
        {
            // Checked again because disposal can happen between posting the tick and running it.
            if (IsDisposed)
                return;

            // Snapshot taken once per tick. Players created later in this tick are missing from
            // it, so they get no interruption check until the next tick.
            IEnumerable<RegionPlayer> regionPlayers = RegionPlayers;

            if (!IsStalled)
            {
                // Stall resumption works on UTC, while schedule checks below use the signal time
                // converted to local time.
                DateTime utcNow = Context.TimeSource.UtcNow;
                foreach (RegionPlayer regionPlayer in regionPlayers)
                {
                    regionPlayer.ResumeIfStallTimeoutExpired(StallTimeout, utcNow);
                }
            }

            DateTime localNow = Context.TimeSource.Convert(e.SignalTime);
            if (_playing)
            {
                foreach (ScheduledFormatTemplateRegion scheduledRegion in _scheduledTemplate.ScheduledContents)
                {
                    // Only scheduled regions without a player (matched by ContentUniqueId) are
                    // considered. Those whose schedule occurs now are created and started; regions
                    // that already have a player are left as they are.
                    if (regionPlayers.FirstOrDefault(rp => scheduledRegion.ContentUniqueId == rp.ScheduledRegion.ContentUniqueId) == null)
                    {
                        if (Recurrence.ScheduleOccursOn(scheduledRegion, localNow))
                        {
                            RegionPlayer regionPlayer = EnsureRegionPlayerExists(scheduledRegion);
                            regionPlayer.Play(true);
                        }
                    }
                }

                // The first tick has no previous signal time. Later ticks let each region check
                // for interruptions between the previous and the current signal times, both
                // converted to local.
                if (e.HasPreviousSignalTime)
                {
                    DateTime localPrev = Context.TimeSource.Convert(e.PreviousSignalTime);
                    foreach (RegionPlayer regionPlayer in regionPlayers)
                    {
                        regionPlayer.CheckForInterruption(localPrev, localNow);
                    }
                }
            }
        }

        /// <summary>
        /// Compute a presentation-background color (usable by GDI+) from a template.
        /// </summary>
        /// <param name="template">Template whose background color to compute</param>
        /// <returns>Computed background color</returns>
        public static Color ComputeBackgroundColor(FormatTemplate template)
        {
            // Only a fully opaque back color takes the template's Opacity as alpha. Example:
            // BackColor (255, 0, 0, 255) with Opacity 128 becomes (128, 0, 0, 255); a back color
            // that already has alpha 200 keeps it.
            Color result = template.BackColor;
            if (result.A == 255)
                result = Color.FromArgb(template.Opacity, result);
            return result;
        }

        public int BackgroundColorArgb
        {
            get { return _backgroundColorArgb; }
            set
            {
                if (_backgroundColorArgb != value)
                {
                    _backgroundColorArgb = value;
                    InvokePropertyChanged(BackgroundColorArgbPropertyName);
                }
            }
        }

        /// <summary>
        /// Resolves the region by ID, including nested scheduled-item IDs. If that fails it finds
        /// the scheduled region in the template and creates a player for it without starting it.
        /// Returns false with a warning when neither works; otherwise the region player's result is
        /// returned. new Guid throws FormatException for a malformed RegionId.
        /// </summary>
        internal bool PlayScheduledContent(ContentAddress address, QueryContainer arguments, bool doPush, Event sourceEvent)
        {
            Guid regionId = new Guid(address.RegionId);
            if (!TryGetRegionPlayerByRegionId(regionId, out RegionPlayer regionPlayer))
            {
                // If the found item is not a scheduled region, the cast yields null and the
                // warning path below is taken.
                ScheduledFormatTemplateRegion scheduledRegion = ScheduledTemplate.FindScheduledContent(regionId) as ScheduledFormatTemplateRegion;
                if (scheduledRegion != null)
                    regionPlayer = EnsureRegionPlayerExists(scheduledRegion);
            }
            if (regionPlayer == null)
            {
                Logging.Logger.Warn("No region player could be found or created for region ID \"" + regionId + "\".");
                return false;
            }

            // The message is built only when debug logging is on, so disabled logging costs no
            // string work.
            if (Logging.IsDebugEnabled)
            {
                string message = "Play content behavior activated";
                if (doPush)
                    message += " from push";
                message += ". Play specific content \"" + address.RegionId + "\".";
                Logging.Logger.Debug(message);
            }

            return regionPlayer.PlayScheduledContent(address, arguments, doPush, sourceEvent);
        }

        private RegionPlayer EnsureRegionPlayerExists(ScheduledFormatTemplateRegion scheduledRegion)
        {
            // Repeated calls return the same player. A new player is hooked before it is stored
            // and announced, so RegionPlayerAdded subscribers see a player whose events already
            // route to this template. The lookup uses the region's UniqueId while storage uses the
            // scheduled region's ContentUniqueId.
            RegionPlayer regionPlayer = RegionPlayerByRegion(scheduledRegion.Region);
            if (regionPlayer == null)
            {
                regionPlayer = new RegionPlayer(this, scheduledRegion);
                HookRegionPlayer(regionPlayer);
                _regionPlayers.Add(scheduledRegion.ContentUniqueId, regionPlayer);
                OnRegionPlayerAdded(FieldEventArgs.Create(regionPlayer));
            }
            return regionPlayer;
        }

        /// <summary>
        /// Attaches nine handlers; UnhookRegionPlayer detaches the same nine and is called only
        /// from Dispose.
        /// </summary>
        private void HookRegionPlayer(RegionPlayer regionPlayer)
        {
            regionPlayer.RuntimeError += RegionPlayer_RuntimeError;
            regionPlayer.RootSetEnded += RegionPlayer_RootSetEnded;
            regionPlayer.ContentPlayerStarting += RegionPlayer_ContentPlayerStarting;
            regionPlayer.ContentPlayerAfterStart += RegionPlayer_ContentPlayerAfterStart;
            regionPlayer.CategoryStart += RegionPlayer_CategoryStart;
            regionPlayer.CategoryStop += RegionPlayer_CategoryStop;
            regionPlayer.ContentPlayerTransitioningOut += RegionPlayer_ContentPlayerTransitioningOut;
            regionPlayer.ContentPlayerStopping += RegionPlayer_ContentPlayerStopping;
            regionPlayer.ContentPlayerStopped += RegionPlayer_ContentPlayerStopped;
        }

        private void RegionPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
            OnRuntimeError(e);
        }

        private void UnhookRegionPlayer(RegionPlayer regionPlayer)
        {
            regionPlayer.RuntimeError -= RegionPlayer_RuntimeError;
            regionPlayer.RootSetEnded -= RegionPlayer_RootSetEnded;
            regionPlayer.CategoryStart -= RegionPlayer_CategoryStart;
            regionPlayer.CategoryStop -= RegionPlayer_CategoryStop;
            regionPlayer.ContentPlayerStarting -= RegionPlayer_ContentPlayerStarting;
            regionPlayer.ContentPlayerAfterStart -= RegionPlayer_ContentPlayerAfterStart;
            regionPlayer.ContentPlayerTransitioningOut -= RegionPlayer_ContentPlayerTransitioningOut;
            regionPlayer.ContentPlayerStopping -= RegionPlayer_ContentPlayerStopping;
            regionPlayer.ContentPlayerStopped -= RegionPlayer_ContentPlayerStopped;
        }

        private void RegionPlayer_CategoryStart(object sender, ContentSetStartEventArgs e)
        {
            // After disposal, category starts are no longer forwarded.
            if (IsDisposed)
                return;
            OnCategoryStart(e);
        }

        private void RegionPlayer_ContentPlayerStarting(object sender, RegionPlayerStartEventArgs e)
        {
            OnRegionPlayerContentPlayerStarting(e);
        }

        public event EventHandler<RegionPlayerStartEventArgs> RegionPlayerContentPlayerStarting;

        private void OnRegionPlayerContentPlayerStarting(RegionPlayerStartEventArgs e)
        {
            RegionPlayerContentPlayerStarting?.Invoke(this, e);
        }

        private void RegionPlayer_ContentPlayerAfterStart(object sender, RegionPlayerStartEventArgs e)
        {
            OnRegionPlayerContentPlayerAfterStart(e);
        }

        public event EventHandler<RegionPlayerStartEventArgs> RegionPlayerContentPlayerAfterStart;

        private void OnRegionPlayerContentPlayerAfterStart(RegionPlayerStartEventArgs e)
        {
            RegionPlayerContentPlayerAfterStart?.Invoke(this, e);
        }

        internal event EventHandler<ContentSetStartEventArgs> CategoryStart;

        private void OnCategoryStart(ContentSetStartEventArgs e)
        {
            CategoryStart?.Invoke(this, e);
        }

        private void RegionPlayer_ContentPlayerTransitioningOut(object sender, RegionPlayerTransitionOutEventArgs e)
        {
            // Only a stopping sequence region can produce a template-level out-transition. Its
            // player times itself for non-fade transitions and not for fades, and the player's
            // Duration is reported as the transition interval. Every other notification resets
            // TransitionedOutOnPreviousPlay to false.
            bool wouldHaveTransitioned = false;
            if (e.IsSequenceRegionStopping)
            {
                TransitionData transitionOutData = ComputeOutTransitionData();
                if (transitionOutData != null)
                {
                    // Force early stop
                    e.SetArgs.PlayerArgs.PlayerShouldTime = !transitionOutData.IsFade;
                    TimeSpan interval = e.SetArgs.PlayerArgs.Duration;
                    OnTransitioningOut(new TemplatePlayerTransitionOutEventArgs(this, DateTime.UtcNow, interval, e));
                    wouldHaveTransitioned = true;
                }
            }
            TransitionedOutOnPreviousPlay = wouldHaveTransitioned;
        }

        private void RegionPlayer_ContentPlayerStopping(object sender, RegionPlayerStopEventArgs e)
        {
            // The region-level event is always forwarded first; template-level Stopping is raised
            // only for the sequence region.
            OnRegionPlayerContentPlayerStopping(e);
            if (e.IsSequenceRegionStopping)
            {
                if (Logging.IsDebugEnabled)
                {
                    string message = "Template player for template \"" + ScheduledTemplate.Name + "\" received sequence stopping message for region \"" + e.RegionPlayer.ScheduledRegion.Name + "\"";
                    if (e.SetArgs.PlayerArgs != null)
                        message += " at " + e.SetArgs.PlayerArgs.EndTime;
                    Logging.Logger.Debug(message);
                }
                // Recorded here as well as on Stopped, because the next template may inspect this
                // flag before the stop completes.
                DidSequenceRegionEnd = true;

                OnStopping(new TemplatePlayerStopEventArgs(this, e));
            }
        }

        private void RegionPlayer_ContentPlayerStopped(object sender, RegionPlayerStopEventArgs e)
        {
            OnRegionPlayerContentPlayerStopped(e);
            if (e.IsSequenceRegionStopping)
            {
                if (Logging.IsDebugEnabled)
                {
                    string message = "Template player for template \"" + ScheduledTemplate.Name + "\" received sequence stopped message for region \"" + e.RegionPlayer.ScheduledRegion.Name + "\"";
                    if (e.SetArgs.PlayerArgs != null)
                        message += " at " + e.SetArgs.PlayerArgs.EndTime;
                    Logging.Logger.Debug(message);
                }

                // Besides the template flag, the flag is written into the player's result when
                // player args exist.
                DidSequenceRegionEnd = true;
                if (e.SetArgs.PlayerArgs != null)
                    e.SetArgs.PlayerArgs.Result.DidSequenceRegionEnd = true;

                // Every region closes its categories with LastCandidateEnded before Stopped
                // subscribers run.
                foreach (RegionPlayer regionPlayer in _regionPlayers.Values)
                    regionPlayer.RaiseCategoriesStop(ContentSetPlayerSetEndReason.LastCandidateEnded);

                OnStopped(new TemplatePlayerStopEventArgs(this, e));
            }
        }

        public event EventHandler<RegionPlayerStopEventArgs> RegionPlayerContentPlayerStopping;

        private void OnRegionPlayerContentPlayerStopping(RegionPlayerStopEventArgs e)
        {
            RegionPlayerContentPlayerStopping?.Invoke(this, e);
        }

        public event EventHandler<RegionPlayerStopEventArgs> RegionPlayerContentPlayerStopped;

        private void OnRegionPlayerContentPlayerStopped(RegionPlayerStopEventArgs e)
        {
            RegionPlayerContentPlayerStopped?.Invoke(this, e);
        }

        /// <summary>
        /// True for an empty dictionary as well. It returns false at the first region player that
        /// is not stalled.
        /// </summary>
        private bool AreAllRegionPlayersStalled()
        {
            bool allStalled = true;
            foreach (RegionPlayer regionPlayer in _regionPlayers.Values)
            {
                if (!regionPlayer.IsStalled)
                {
                    allStalled = false;
                    break;
                }
            }
            return allStalled;
        }

        private void RegionPlayer_CategoryStop(object sender, ContentSetStopEventArgs e)
        {
            OnCategoryStop(e);
        }

        public event EventHandler<ContentSetStopEventArgs> CategoryStop;

        protected virtual void OnCategoryStop(ContentSetStopEventArgs e)
        {
            // After disposal, category stops are no longer forwarded.
            if (IsDisposed)
                return;
            CategoryStop?.Invoke(this, e);
        }

        private void RegionPlayer_RootSetEnded(object sender, ContentSetEndedEventArgs e)
        {
            if (IsDisposed)
                return;

            // The cast relies on this handler being attached only to region players by
            // HookRegionPlayer.
            RegionPlayer regionPlayer = (RegionPlayer)sender;
            bool liftTemplatePlayerLevelNotification = false;
            // NoCandidates with every region stalled stalls the whole template and notifies.
            // NoCandidates while some region still plays does nothing. Any other end reason
            // notifies only for the sequence player, while a non-sequence region ending for a
            // reason other than RegionEnded only logs a warning.
            if (e.EndReason == ContentSetPlayerSetEndReason.NoCandidates)
            {
                if (AreAllRegionPlayersStalled())
                {
                    _playing = false;
                    _whenStalled = Context.TimeSource.UtcNow;
                    // Clearing _playing stops the timer from starting regions. The playlist player
                    // receives the same timestamp that StallDuration measures from.
                    _playlistPlayer.StallTemplate(ScheduledTemplate, _whenStalled.Value);
                    liftTemplatePlayerLevelNotification = true;
                }
            }
            else if (regionPlayer.IsSequencePlayer)
            {
                liftTemplatePlayerLevelNotification = true;
            }
            else if (e.EndReason != ContentSetPlayerSetEndReason.RegionEnded)
            {
                Logging.Logger.Warn("Non-sequence region reported a root content set failure without stalling.");
            }

            // No content player event accompanies a root-set end, so Stopping and Stopped are
            // raised back to back with one args object built from the end reason.
            if (liftTemplatePlayerLevelNotification)
            {
                // Notify player of root-set end and properly stop categories
                ContentSetPlayerStopEventArgs ctsPlayerStopArgs = new ContentSetPlayerStopEventArgs(e.EndReason);
                RegionPlayerStopEventArgs regionPlayerStopArgs = new RegionPlayerStopEventArgs(regionPlayer, ctsPlayerStopArgs);
                TemplatePlayerStopEventArgs playerStopArgs = new TemplatePlayerStopEventArgs(this, regionPlayerStopArgs);
                OnStopping(playerStopArgs);
                OnStopped(playerStopArgs);
            }
        }

        public event EventHandler<RuntimeErrorEventArgs> RuntimeError;

        protected virtual void OnRuntimeError(RuntimeErrorEventArgs e)
        {
            RuntimeError?.Invoke(this, e);
        }

        /// <summary>
        /// Both arguments are required. Unlike PlayScheduledContent, this creates no region player:
        /// it warns and returns false when the region has none.
        /// </summary>
        internal bool PlaySpecificContent(ScheduledFormatTemplateRegion scheduledRegion, ScheduledContent scheduledContent)
        {
            if (scheduledRegion == null)
                throw new ArgumentNullException(nameof(scheduledRegion));
            if (scheduledContent == null)
                throw new ArgumentNullException(nameof(scheduledContent));
            if (TryGetRegionPlayerByRegionId(scheduledRegion.ContentUniqueId, out RegionPlayer regionPlayer))
                return regionPlayer.PlayScheduledContent(scheduledContent.ContentUniqueId, null, false, null);
            Logging.Logger.Warn("Template player: Request to play region \"" + scheduledRegion.Name + "\" and content \"" + scheduledContent + "\" failed because a region with matching IDwasn't found in the current template \"" + _scheduledTemplate.Name + "\".");
            return false;
        }

        /// <summary>
        /// Start playing template players and region players of a template player and its ancestors.
        /// </summary>
        /// <param name="specificRegion">Region to which to limit playing of specific content; <b>null</b> to prevent limiting</param>
        /// <param name="specificContent">Content to play in limited region; <b>null</b> to prevent limiting</param>
        /// <param name="prevTemplatePlayer">Previous template player of a type whose content should transition out; <b>null</b> if none is available</param>
        public void Play(ScheduledFormatTemplateRegion specificRegion, ScheduledContent specificContent, TemplatePlayer prevTemplatePlayer)
        {
            // Play on a disposed player is ignored.
            if (IsDisposed)
                return;

            // The stall is cleared before anything starts, so timer ticks and callers see the
            // template as running.
            _whenStalled = null;
            _playing = true;

            // This forces re-rendering of the host presentation and the background transition animations
            BackgroundColorArgb = ComputeBackgroundColor(_scheduledTemplate.Template).ToArgb();

            // Context handlers are attached on every Play, but they are detached only in Dispose.
            // Playing the same instance twice still leaves a single attached handler.
            HookContextEvents();
            // Only creates players for regions active now; which of them start is decided next.
            EnsureAllActiveScheduledRegionsHavePlayers();

            // The full list is computed before any player starts, because starting may reenter
            // this template.
            foreach (RegionPlayer regionPlayer in ComputePlayersToStart(specificRegion, specificContent, prevTemplatePlayer))
                regionPlayer.Play(true);

            // Play triggers fire after the region players have been started.
            _triggerHandler.InvokePlayTriggers();
        }

        /// <summary>
        /// Compute the set of region players to start during a Play by a template player.
        /// </summary>
        /// <param name="specificRegion">Region to which to limit playing of specific content; <b>null</b> to prevent limiting</param>
        /// <param name="specificContent">Content to play in limited region; <b>null</b> to prevent limiting</param>
        /// <param name="prevTemplatePlayer">Previous template player of a type whose content should transition out; <b>null</b> if none is available</param>
        /// <returns>
        /// Region players to start.
        /// </returns>
        private IList<RegionPlayer> ComputePlayersToStart(ScheduledFormatTemplateRegion specificRegion, ScheduledContent specificContent, TemplatePlayer prevTemplatePlayer)
        {
            // Per player: the region matching specificRegion first tries the specific content, and
            // if that succeeds it is neither transferred nor started. Otherwise the previous
            // template's spanning player hands over its content. Failing that, the sequence is
            // reset and the player is queued to start.
            IList<RegionPlayer> result = new List<RegionPlayer>(_regionPlayers.Values.Count);
            foreach (RegionPlayer regionPlayer in _regionPlayers.Values.ToArray()) // Making a copy since template play may cause reentrance
            {
                // If content specific or region specific playing, do it and only it.
                // Otherwise transfer prev template region player and its contents (or transfer spanned) or play region and its contents.
                // Note: if a spanning scheduled content and a spanned scheduled content have intersecting contents, they will be needlessly restarted.
                if (specificRegion == null || specificContent == null || specificRegion.ContentUniqueId != regionPlayer.ScheduledRegion.ContentUniqueId || !regionPlayer.PlayScheduledContent(specificContent.ContentUniqueId, null, false, null))
                {
                    if (prevTemplatePlayer != null)
                    {
                        RegionPlayer contentTransferRegionPlayer = prevTemplatePlayer.FindSpanningRegionPlayer(regionPlayer.ScheduledRegion.Region);
                        if (contentTransferRegionPlayer != null)
                        {
                            // Transfer content from the existing spanning region of the previous template to a region to be played by this template.
                            if (!contentTransferRegionPlayer.IsSequencePlayer || !prevTemplatePlayer.DidSequenceRegionEnd)
                            {
                                contentTransferRegionPlayer.TransferContentPlayer(regionPlayer);
                                continue;
                            }
                        }
                    }
                    // Templates must be self-sustaining.
                    // If region has no root content player, reset and try it from its initial state. If there's still no root, it has no data.
                    // This resetting is done because some regions lack a root, and the players of those regions may be still marked as playing 
                    // and/or have their sequences in states other than PreStart.
                    regionPlayer.ResetSequence();
                    // Players that are disposed by the time ResetSequence returns are not started.
                    if (!regionPlayer.IsDisposed)
                        result.Add(regionPlayer);
                }
            }
            return result;
        }

        private void EnsureAllActiveScheduledRegionsHavePlayers()
        {
            // The template's own schedule is evaluated once, using local time, and reused for
            // every inheriting region.
            DateTime now = Context.TimeSource.Now;
            bool scheduleOccursOn = Recurrence.ScheduleOccursOn(_scheduledTemplate, now);
            foreach (ScheduledFormatTemplateRegion scheduledRegion in _scheduledTemplate.ScheduledContents)
            {
                // A region that inherits recurrences is created whenever the template's own
                // schedule occurs now, as well as whenever its own schedule occurs now.
                if ((scheduledRegion.InheritRecurrences && scheduleOccursOn) || Recurrence.ScheduleOccursOn(scheduledRegion, now))
                    EnsureRegionPlayerExists(scheduledRegion);
            }
        }

        /// <summary>
        /// Called on the previous template. Returns the first of its players whose region's
        /// SpanRegionName equals the given region's Name, compared case-insensitively with
        /// invariant culture, or null.
        /// </summary>
        private RegionPlayer FindSpanningRegionPlayer(FormatTemplateRegion region)
        {
            foreach (KeyValuePair<Guid, RegionPlayer> pair in _regionPlayers)
            {
                if (string.Equals(pair.Value.ScheduledRegion.Region.SpanRegionName, region.Name, StringComparison.InvariantCultureIgnoreCase))
                    return pair.Value;
            }
            return null;
        }

        public void Stop()
        {
            // A call after disposal is logged with the current stack trace and otherwise ignored.
            if (IsDisposed)
            {
                Logging.Logger.Error("TemplatePlayer.Stop called after it was already disposed of. Stack trace: " + Environment.StackTrace);
                return;
            }

            // Region players stay in the dictionary and stay hooked; only their content stops. The
            // timer is then disposed.
            foreach (RegionPlayer regionPlayer in RegionPlayers)
            {
                regionPlayer?.Stop(ContentPlayerStopReason.TemplateRequested);
            }
            DisposeTimer();
            _playing = false;
        }

        #region TransitioningOut

        public event EventHandler<TemplatePlayerTransitionOutEventArgs> TransitioningOut;

        protected virtual void OnTransitioningOut(TemplatePlayerTransitionOutEventArgs e)
        {
            TransitioningOut?.Invoke(this, e);
        }

        #endregion

        #region Stopping

        public event EventHandler<TemplatePlayerStopEventArgs> Stopping;

        protected virtual void OnStopping(TemplatePlayerStopEventArgs e)
        {
            Stopping?.Invoke(this, e);
        }

        #endregion

        #region Stopped

        public event EventHandler<TemplatePlayerStopEventArgs> Stopped;

        protected virtual void OnStopped(TemplatePlayerStopEventArgs e)
        {
            Stopped?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Returns the first region whose active content player is a TvPlayer, in dictionary
        /// enumeration order, or null.
        /// </summary>
        public Signage.TV.TvPlayer FindTvPlayer()
        {
            Signage.TV.TvPlayer result = null;
            foreach (RegionPlayer regionPlayer in RegionPlayers)
            {
                result = (regionPlayer.ActiveContentPlayer as Signage.TV.TvPlayer);
                if (result != null)
                    break;
            }
            return result;
        }

        internal bool ExecuteScript(Scripts.ScriptStatement statement, PlayReason reason)
        {
            // A new handler is made for each statement, carrying the play reason.
            TemplatePlayerScriptHandler command = new TemplatePlayerScriptHandler(this, reason);
            return command.Execute(statement);
        }

        /// <summary>
        /// Play the named content within the named region.
        /// </summary>
        /// <param name="contentName">Name of the content to be played</param>
        /// <param name="regionName">Name of the region within which to play content</param>
        /// <param name="contentArgumentText">Serialized content arguments; use <b>null</b> to prevent from passing arguments</param>
        /// <returns>True if region with the specified name is found; false otherwise</returns>
        internal bool PlayContent(string contentName, string regionName, string contentArgumentText)
        {
            // Looks up by name only, with no GUID fallback. Null or empty argument text passes
            // null arguments.
            RegionPlayer regionPlayer = RegionPlayerByRegionName(regionName);
            if (regionPlayer == null)
            {
                Logging.Logger.Error("Script error. Unable to play content. Region '" + regionName + "' not found.");
                return false;
            }
            QueryContainer contentArguments = string.IsNullOrEmpty(contentArgumentText) ? null : QueryContainer.FromString(contentArgumentText);
            return regionPlayer.PlayScheduledContent(contentName, contentArguments, null);
        }

        /// <summary>
        /// Remember content for later playing.
        /// </summary>
        /// <param name="contentName">Name of the content to be played</param>
        /// <param name="regionName">Name of the region within which to play content</param>
        /// <param name="contentArgumentText">Serialized content arguments; use <b>null</b> to prevent from passing arguments</param>
        /// <returns>True</returns>
        internal bool PushContent(string contentName, string regionName, string contentArgumentText)
        {
            // Always succeeds; the names are not checked until the entry is popped.
            _contentStack.Push([contentName, regionName, contentArgumentText]);
            return true;
        }

        /// <summary>
        /// Play the highest, currently not played content identified thru calls to <see cref="PushContent"/>.
        /// </summary>
        /// <returns>True when there is content to play</returns>
        internal bool PopContent()
        {
            // Example: pushing A and then B makes the first pop play B. The entry is removed
            // before playing, so a failed play does not put it back.
            if (_contentStack.Count == 0)
            {
                Logging.Logger.Error("Script error. Unable to pop content: stack is empty.");
                return false;
            }
            string[] poppedItem = _contentStack.Pop();
            string contentName = poppedItem[0];
            string regionName = poppedItem[1];
            string argumentList = poppedItem[2];
            return PlayContent(contentName, regionName, argumentList);
        }

        public TransitionData ComputeInTransitionData()
        {
            return ScheduledTemplate.InTransition;
        }

        public TransitionData ComputeOutTransitionData()
        {
            // The template's own out-transition is used only when the playlist has more than one
            // candidate. If none applies and the playlist's parent is an app player, that app's
            // out-transition is used when this template is the last candidate. Example: a
            // single-template playlist inside an app uses the app's transition. Otherwise the
            // result is null.
            TransitionData transitionOutData = null;
            if (PlaylistPlayer.CandidateCount > 1)
                transitionOutData = ScheduledTemplate.OutTransition;
            if (transitionOutData == null)
            {
                AppPlayer appPlayer = PlaylistPlayer.ParentPlayer as AppPlayer;
                if (appPlayer != null)
                {
                    if (PlaylistPlayer.IsLastCandidate(ScheduledTemplate))
                    {
                        transitionOutData = appPlayer.ComputeOutTransitionData();
                    }
                }
            }
            return transitionOutData;
        }

        public void SetStopReason(ContentPlayerStopReason stopReason)
        {
            _stopReason = stopReason;
        }

        internal IDictionary<RegionPlayer, IList<KeyboardEventBehavior.KeyType>> ActiveControlKeys
        {
            get { return _activeControlKeysMap; }
        }

        #region IPlayerSynchronizer members

        /// <summary>
        /// Every synchronizer member forwards to the playlist player's synchronizer, so this
        /// template and its playlist share one invocation thread.
        /// </summary>
        public bool CanInvoke
        {
            get { return _playlistPlayer.Synchronizer.CanInvoke; }
        }

        public bool InvokeRequired
        {
            get { return _playlistPlayer.Synchronizer.InvokeRequired; }
        }

        public void BeginInvoke(Delegate method)
        {
            _playlistPlayer.Synchronizer.BeginInvoke(method);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            _playlistPlayer.Synchronizer.BeginInvoke(method, args);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Off the synchronizer thread it re-posts itself, so PropertyChanged is raised only where
        /// InvokeRequired is false.
        /// </summary>
        protected void InvokePropertyChanged(string propertyName)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<string>(InvokePropertyChanged), [propertyName]);
            else
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        #endregion

        #region Disposable members

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer skips managed cleanup: it only marks the player disposed and raises
        /// Disposed.
        /// </summary>
        ~TemplatePlayer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer goes first so no further ticks get posted. The dictionary is cleared before
        /// the players are stopped, so lookups made during stop callbacks find nothing. Each player
        /// is stopped before it is unhooked, so its stop events still reach this template.
        /// IsDisposed is set only after the loop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                DisposeTimer();
                _triggerHandler.PerformerExecute -= TriggerHandler_PerformerExecute;
                UnhookContextEvents();
                List<RegionPlayer> disposalArray = _regionPlayers.Values.ToList();
                _regionPlayers.Clear();
                foreach (RegionPlayer regionPlayer in disposalArray)
                {
                    regionPlayer.Stop(ContentPlayerStopReason.TemplateRequested);
                    UnhookRegionPlayer(regionPlayer);
                    OnRegionPlayerRemoved(FieldEventArgs.Create(regionPlayer));
                    regionPlayer.Dispose();
                }
            }
            IsDisposed = true;
            OnDisposed(EventArgs.Empty);
        }

        private void DisposeTimer()
        {
            // Safe to call repeatedly; after the first call the null check skips everything.
            if (_timer != null)
            {
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }
        }

        public event EventHandler Disposed;
        protected virtual void OnDisposed(EventArgs e)
        {
            Disposed?.Invoke(this, e);
        }

        #endregion

        #region ITemplate Members

        public IScheduledAny ScheduledItem => ScheduledTemplate;

        #endregion

        #region Context events

        /// <summary>
        /// Hook events raised by the player context.
        /// </summary>
        private void HookContextEvents()
        {
            if (Context != null)
            {
                Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
                Context.RuntimeVariableSet += Context_RuntimeVariableSet;
            }
        }

        /// <summary>
        /// Unhook events raised by the player context.
        /// </summary>
        private void UnhookContextEvents()
        {
            if (Context != null)
            {
                Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
            }
        }

        /// <summary>
        /// Context events may arrive on another thread and are marshalled to the synchronizer
        /// before handling; events after disposal are dropped.
        /// </summary>
        private void Context_RuntimeVariableSet(object sender, VariableSetEventArgs e)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new Action<VariableSetEventArgs>(HandleRuntimeVariableSet), e);
            else
                HandleRuntimeVariableSet(e);
        }

        /// <summary>
        /// Handle "value changed" event identifying change of a runtime variable.
        /// </summary>
        /// <param name="e">Arguments of the event being handled</param>
        protected virtual void HandleRuntimeVariableSet(VariableSetEventArgs e)
        {
            if (IsDisposed)
                return;
            // Events that report no actual value change are ignored.
            if (e.DidValueChange)
            {
                // Invalidate measures and evals from runtime variable properties
                new ResolveVariablesVisitor(Context).DynamicVisit(_scheduledTemplate);

                // Variable triggers run after the visitor has re-resolved the template.
                _triggerHandler.InvokeVariableTriggers(e);
            }
        }

        #endregion

        #region PerformerExecute

        /// <summary>
        /// Re-raised with this template as the sender.
        /// </summary>
        private void TriggerHandler_PerformerExecute(object sender, FieldEventArgs<Signage.Performers.InteractionPerformer> e)
        {
            OnPerformerExecute(e);
        }

        public event EventHandler<FieldEventArgs<Signage.Performers.InteractionPerformer>> PerformerExecute;

        protected virtual void OnPerformerExecute(FieldEventArgs<Signage.Performers.InteractionPerformer> e)
        {
            PerformerExecute?.Invoke(this, e);
        }

        #endregion

    }
}
