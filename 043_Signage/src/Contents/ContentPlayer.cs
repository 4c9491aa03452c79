using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;

using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;

using Signage.Assets;
using Signage.Performers;
using Signage.Playlists;
using Signage.Regions;
using Signage.Scripts;

using Timer = System.Timers.Timer;

namespace Signage.Contents {
	
	
	///
	/// Player for a single Content instance.
	/// 
	public class ContentPlayer : ZalvaTro.Contracts.Players.IContentPlayer, ZalvaTro.Contracts.Players.IAnyPlayer, ZalvaTro.Contracts.PlayerViews.IPlayerSynchronizer, INotifyPropertyChanged, IPlayer {
		
		/// <summary>
		/// Set once in the constructor; the player is bound to this one content for its lifetime.
		/// </summary>
		private readonly Content _content;
		private readonly IPlayer _hostPlayer;
		private readonly ScheduledContent _scheduledContent;
		
		///
		/// Tracks the play state of the player and its transitions.
		/// 
		private readonly ContentPlayerState _playState;
		private BaseAssets _assets;
		private bool _userActivityDetected;
		
		protected bool _stopRequested;
		private Timer _idleTimer;
		private Timer _durationTimer;
		
		///
		/// Exactness of the current duration timer, if any.
		/// 
		private bool _isDurationTimerExact;
		
		private Timer _pageTimer;
		private TimeSpan? _overridingContentDuration;
		private bool _didDurationNaturallyElapse;
		
		public const String BackgroundImagePropertyName = "BackgroundImage";
		public const String SourceEventPropertyName = "SourceEvent";
		private Event _sourceEvent;
		
		static ContentErrorRepository ErrorRepository {
			get;
		} = new ContentErrorRepository();

		private const String TEMPLATEINDEXSPECIFICATION = @"^(.+?)\s*(\((\d+)\))?\s*$";
		
		private static readonly Regex _templateIndexMatcher = new Regex(TEMPLATEINDEXSPECIFICATION, RegexOptions.Compiled);
		
		private bool _allowOverrideAfterConstruction = true;
		
		///
		/// Gets the time for the amount of time before Fatal() is attempted to be called again.
		/// 
		///
		/// Time for the amount of time before Fatal() is attempted to be called again.
		/// 
		public static readonly TimeSpan FatalErrorRetryInterval = ContentErrorRepository.FatalErrorRetryInterval;
		
		/// <summary>
		/// Builds the player for one content. The order matters: Context must be set before the
		/// container is created, and the out transition is computed once here rather than on each
		/// read.
		/// </summary>
		public ContentPlayer(Content content, InitialState state) {
			_playState = new ContentPlayerState(this);
			_content = content;
			_hostPlayer = state.HostPlayer;
			_scheduledContent = state.ScheduledContent;

			// Resolve Context
			var context = state.Context;
			if (context == null && state.HostPlayer != null) {
				context = state.HostPlayer.Context;
			}

			// When there is a scheduled content, the host context is wrapped so lookups can see
			// that scheduled item; otherwise the resolved context is used as is and may be null.
			Context = (_scheduledContent != null) ?
				new ScheduledContentContext(context, _scheduledContent) :
				context;

			// Set mostly read-only properties
			Arguments = state.Arguments;
			IsPreviewing = state.IsPreviewing;
			PausedState = state.PausedState;
			
			// Create Container (assumes Context is already set)
			Container = CreateEventDataContainer();
			
			// Transition out data
			var transitionData = ComputeOutTransitionData(out bool isFromTemplate);
			// OutTransition stays null when nothing in the lookup chain defines one, and
			// HasOutTransitionPhase relies on that.
			if (transitionData != null) {
				OutTransition = transitionData;
				IsOutTransitionFromTemplate = isFromTemplate;
			}
			
			// Construct trigger handler
			TriggerHandler = new PlayerTriggerHandler(_hostPlayer, Container, _scheduledContent, state);
			TriggerHandler.PerformerExecute += TriggerHandler_PerformerExecute;
			
			// Apply overriding duration afterward in case of any side effects that mutate _overridingContentDuration
			if (state.OverrideDuration > TimeSpan.Zero) {
				_overridingContentDuration = state.OverrideDuration;
				_allowOverrideAfterConstruction = false;
			}
		}
		
		public Content Content {
			get { return _content; }
		}
		
		///
		/// Gets the region player that's hosting this content, if applicable.
		/// 
		public RegionPlayer HostRegionPlayer {
			get { return _hostPlayer as RegionPlayer; }
		}
		
		///
		/// Gets the host player, which could be a region player or playlist player.
		/// 
		/// The host, or null.
		public IPlayer HostPlayer {
			get { return _hostPlayer; }
		}

		/// <summary>
		/// The playlist player of the host, or null without a host.
		/// </summary>
		PlaylistPlayer IPlayer.PlaylistPlayer {
			get { return _hostPlayer?.PlaylistPlayer; }
		}
		
		///
		/// Gets the content set transaction GUID, if this player is a region player hosting its own content set and not the root set.
		/// 
		public Guid ContentSetTransactionGuid {
			// Guid.Empty means either no region host or a region playing its root set.
			get {
				var guid = Guid.Empty;
				if (HostRegionPlayer != null && !HostRegionPlayer.IsRootSetActive) {
					guid = HostRegionPlayer.ActiveSetPlayer.TransactionGuid;
				}
				return guid;
			}
		}
		
		public ScheduledContent ScheduledContent {
			get { return _scheduledContent; }
		}

		///
		/// Gets the attarched scheduled content, if any.
		/// 
		/// The scheduled content.
		ZalvaTro.Contracts.Contents.IScheduledContent ZalvaTro.Contracts.Players.IContentPlayer.ScheduledContent {
			get { return ScheduledContent; }
		}
		
		public QueryContainer Arguments { get; private set; }
		
		public IDictionary<object, object> PausedState { get; private set; }
		
		
		///
		/// Gets the data container.
		/// 
		public LiveDataContainer Container { get; }
		
		///
		/// Gets any evaluated transition data to be used during the content
		/// out transition phase.
		/// 
		public TransitionData OutTransition { get; private set; }
		
		///
		/// Determines whether the out transition is from a template.
		/// 
		public bool IsOutTransitionFromTemplate { get; private set; }
		
		///
		/// Gets the adjusted out transition.
		/// 
		///
		/// Duration of the out transition.
		/// 
		public TimeSpan OutTransitionDuration {
			// Clamps the out transition into what remains of the content duration after the in
			// transition. With 10s content and a 2s in transition, a 3s out stays 3s and a 9s out
			// becomes 8s. A 12s in transition leaves no room, so the result is zero. A zero or
			// negative content duration means no limit, and the raw duration is returned.
			get {
				if (OutTransition == null) return TimeSpan.Zero;
				var result = OutTransition.Duration;
				// Reconcile with overall duration allocation
				var duration = ContentDuration;
				if (duration > TimeSpan.Zero) {
					duration -= InTransitionDuration;
					if (duration <= TimeSpan.Zero) {
						result = TimeSpan.Zero;
					} else if (result > duration) {
						result = duration;
					}
				}
				return result;
			}
		}
		
		///
		/// Gets the in transition duration.
		/// 
		///
		/// The in transition duration.
		/// 
		TimeSpan InTransitionDuration {
			// The in transition is recomputed on every read, because its lookup depends on the
			// host region's current candidate position.
			get {
				var args = ComputeInTransitionData(out bool isAssigned);
				if (args != null) {
					return args.Duration;
				}
				return TimeSpan.Zero;
			}
		}
		
		public Guid TransactionGuid {
			get { return _playState.TransactionGuid; }
		}
		
		///
		/// Determines whether the player is playing.
		/// 
		public bool IsPlaying {
			get { return _playState.IsPlaying; }
		}
		
		protected bool HasStopped {
			get { return _playState.HasStopped; }
		}
		
		///
		/// Gets the disk assets handler.
		/// 
		///
		/// 
		/// The disk assets.
		/// 
		protected BaseAssets Assets {
			get { return _assets; }
		}
		
		///
		/// Sets the assets downloader manager.
		/// 
		///
		/// The disk assets.
		/// 
		protected void SetAssets(BaseAssets assets) {
			// Assigning the current instance again is a no-op. Otherwise the previous assets are
			// unhooked and disposed here, so this player owns whatever it is given.
			if (assets == _assets) return;
			HandleAssetsChanging();
			UnhookAssetEvents();
			if (_assets != null) {
				_assets.Dispose();
			}
			_assets = assets;
			HookAssetEvents();
			HandleAssetsChanged();
		}
		
		///
		/// Handles when Assets is about to change.
		/// 
		protected virtual void HandleAssetsChanging() {
		}
		
		///
		/// Handles when Assets has changed.
		/// 
		protected virtual void HandleAssetsChanged() {
		}
		
		public IPlayerContext Context { get; }
		
		///
		/// Creates an event data container based on the player and other settings.
		/// 
		///
		/// A LiveData.LiveDataContainer suitable for the markup of the player.
		/// 
		public virtual LiveDataContainer CreateEventDataContainer() {
			return new LiveDataContainer {
				Context = Context
			};
		}
		
		///
		/// Determines whether the host player next candidate is different than the
		/// scheduled content of this player.
		/// 
		///
		/// true if the next candidate is different; false if the next candidate is the same for the host player.
		/// 
		protected bool IsNextCandidateDifferent {
			get {
				var hostRegion = HostRegionPlayer;
				// False when not hosted in a region, even if a playlist host would move on.
				return hostRegion != null && _scheduledContent != hostRegion.PeekCandidate();
			}
		}
		
		///
		/// Determines whether the next candidate is different *or* the host player is a sequence, regardless of whether
		/// the next candidate is the same as the scheduled content.
		/// 
		///
		/// true if the next candidate is different or the host region is in a sequence mode.
		/// 
		protected bool IsNextCandidateDifferentOrIsSequenceRegion {
			get {
				if (IsNextCandidateDifferent) return true;
				var hostRegion = HostRegionPlayer;
				return hostRegion != null && hostRegion.IsSequencePlayer;
			}
		}
		
		///
		/// Determines whether a duration timer is used.
		/// 
		protected bool IsUsingDurationTimer {
			get { return _durationTimer != null; }
		}
		
		///
		/// Overrides the content duration.
		/// 
		///
		/// The duration.
		/// 
		public void OverrideContentDuration(TimeSpan duration) {
			// Ignored once a constructor override has been applied, so that value always wins.
			if (_allowOverrideAfterConstruction) {
				_overridingContentDuration = duration;
			}
		}
		
		protected TimeSpan ContentDuration {
			// An override takes precedence over the content's own duration, including an override
			// of zero.
			get { return _overridingContentDuration ?? _content.Duration; }
		}
		
		///
		/// Determines whether all tracked URLs must signal they've downloaded.
		/// Allowing a graceful timeout could be disallowed if the content duration had been overriden
		/// with a custom value, such as when a player container is performing its own overall duration
		/// handling.
		/// 
		protected virtual bool ContentUseExactDuration {
			// True whenever the constructor applied an override, whatever the content's own
			// setting is.
			get { return !_allowOverrideAfterConstruction || _content.UseExactDuration; }
		}

		protected TimeSpan ActualContentDuration {
			get { return _content.Duration; }
		}
		
		
		/// <summary>
		/// Does nothing after disposal. The sign of the duration is dropped, and zero removes any
		/// page timer.
		/// </summary>
		protected void StartPageTimer(TimeSpan duration) {
			// Return if already disposed
			if (IsDisposed) return;
			
			// Convert to positive and check that it's not zero (otherwise nothing to do)
			duration = duration.Duration();
			if (duration == TimeSpan.Zero) {
				DisposePageTimer();
				return;
			}

			// Update existing timer, if any, otherwise create a new timer
			if (_pageTimer == null) {
				// AutoReset keeps the timer firing every interval until it is reset or disposed.
				_pageTimer = new Timer() {
					AutoReset = true
				};
				_pageTimer.Elapsed += PageTimer_Elapsed;
			}

			// Disabling before changing the interval restarts the countdown from the new value,
			// not from the old start.
			_pageTimer.Enabled = false;
			// System.Timers.Timer rejects intervals above int.MaxValue milliseconds (about 24.8
			// days), so longer durations are capped.
			_pageTimer.Interval = Math.Min(duration.TotalMilliseconds, int.MaxValue);
			_pageTimer.Enabled = true;
		}

		/// <summary>
		/// A zero or negative duration leaves any existing idle timer untouched.
		/// </summary>
		protected void StartIdleTimer(TimeSpan duration) {
			if (duration > TimeSpan.Zero) {
				var addedMillis = TimeSpan.FromMilliseconds(100.0);
				// The idle period is capped just past the content's own duration, so the deferred
				// stop lands right after it. With 5s content and 30s idle, the timer runs 5.1s.
				// The cap uses Content.Duration, so an override does not change it, and a zero
				// content duration leaves the idle period as given.
				if (Content.Duration != TimeSpan.Zero && Content.Duration < duration + addedMillis) {
					duration = Content.Duration + addedMillis;
				}
				if (_idleTimer == null) {
					_idleTimer = new Timer();
					_idleTimer.Elapsed += IdleTimer_Elapsed;
				}
				_idleTimer.Interval = Math.Min(duration.TotalMilliseconds, int.MaxValue);
				// The idle timer does not auto-reset by default, so it fires once per reset.
				ResetIdleTimer();
			}
		}

		private void ResetPageTimer() {
			// Toggling Enabled restarts the countdown from a full interval.
			if (_pageTimer != null) {
				_pageTimer.Enabled = false;
				_pageTimer.Enabled = true;
			}
		}
		
		private void ResetIdleTimer() {
			if (_idleTimer != null) {
				_idleTimer.Enabled = false;
				_idleTimer.Enabled = true;
			}
		}
		
		/// <summary>
		/// Timer events arrive on a thread-pool thread and are marshalled to the host's thread when
		/// needed.
		/// </summary>
		private void IdleTimer_Elapsed(Object sender, ElapsedEventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new Action(HandleIdleTimerElapsed));
			} else  {
				HandleIdleTimerElapsed();
			}
		}
		
		///
		/// Handles idle or stop timer.
		/// 
		protected virtual void HandleIdleTimerElapsed() {
			if (IsDisposed) return;
			// _stopRequested is set only when a non-exact duration elapsed while an idle timer
			// existed, so this tick carries out that deferred stop.
			var stop = _stopRequested;
			bool userActivityDetected;
			if (stop) {
				userActivityDetected = false;
				// Timers are torn down before Stop, so no further ticks can re-enter.
				DisposeAllTimers();
			} else {
				userActivityDetected = _userActivityDetected;
				// The activity flag is consumed per idle tick, so a reset is requested at most
				// once per interaction burst.
				_userActivityDetected = false;
			}
			if (Logging.IsDebugEnabled) {
				Logging.Logger.DebugFormat("ContentPlayer.HandleIdleTimerElapsed wantStop={0} userActivityDetected={1}", stop, userActivityDetected);
			}
			if (stop) {
				Stop(ContentPlayerStopReason.Elapsed);
			} else if (userActivityDetected) {
				OnResetRequested(EventArgs.Empty);
			}
		}
		
		public event EventHandler ResetRequested;
		protected virtual void OnResetRequested(EventArgs e) {
			ResetRequested?.Invoke(this, e);
		}
		
		/// <summary>
		/// Starts only once per player. A second call only logs a warning and keeps the first
		/// timer.
		/// </summary>
		protected virtual void StartDurationTimer(bool isExact) {
			if (IsDisposed) return;
			if (_durationTimer != null) {
				Logging.Logger.Warn(this + ": Attempted to start duration timer when it was already started.");
				return;
			}
			var duration = ContentDuration;
			// A zero or negative content duration means no duration timer at all; the player then
			// runs until stopped some other way.
			if (duration > TimeSpan.Zero) {
				_isDurationTimerExact = isExact;
				// The timer covers only the time before the out transition. With 10s content and a
				// 3s out transition, it fires at 7s and the transition fills the rest.
				if (HasOutTransitionPhase) {
					// There's an out transition, so take this interval to run that first before stopping
					duration -= OutTransitionDuration;
				}
				if (duration > TimeSpan.Zero) {
					// Created disabled and enabled only after the handler is attached, so no tick
					// can be lost.
					_durationTimer = new Timer(Math.Min(duration.TotalMilliseconds, int.MaxValue)) {
						AutoReset = true,
						Enabled = false
					};
					_durationTimer.Elapsed += DurationTimer_Elapsed;
					_durationTimer.Enabled = true;
				} else {
					// Over-budgeted duration. Skip out transition and stop.
					BeginTransitionOutOrStop();
				}
			}
		}
		
		///
		/// Executes the duration timer elapsed event with custom isExact for platforms that
		/// don't depend on a timer to be at parity with their decoding duration.
		/// 
		///
		/// true if exact; false if duration probably needs further extension.
		/// 
		protected void ExecuteDurationTimerElapsed(bool isExact) {
			// Sets the exactness flag that HandleDurationElapsed reads, then runs the same path as
			// a real timer tick.
			_isDurationTimerExact = isExact;
			HandleDurationTimerElapsed();
		}
		
		private void DurationTimer_Elapsed(Object sender, EventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new Action(HandleDurationTimerElapsed));
				return;
			}
			HandleDurationTimerElapsed();
		}
		
		private void HandleDurationTimerElapsed() {
			if (IsDisposed) return;
			// When a non-exact duration elapses while an idle timer runs, the stop is deferred to
			// the next idle tick, giving interaction time to finish.
			HandleDurationElapsed(_isDurationTimerExact, out bool wantStop);
			if (wantStop) {
				BeginTransitionOutOrStop();
			} else if (_idleTimer != null) {
				// Schedule player stop on next idle timer elapsed event
				_stopRequested = true;
				// The duration timer is removed so it cannot fire again while the stop waits on
				// the idle timer.
				DisposeDurationTimer();
			}
		}
		
		private void DisposeDurationTimer() {
			if (_durationTimer != null) {
				_durationTimer.Elapsed -= DurationTimer_Elapsed;
				_durationTimer.Dispose();
				_durationTimer = null;
			}
		}

		private void DisposePageTimer() {
			if (_pageTimer != null) {
				_pageTimer.Elapsed -= PageTimer_Elapsed;
				_pageTimer.Dispose();
				_pageTimer = null;
			}
		}

		private void DisposeIdleTimer() {
			if (_idleTimer != null) {
				_idleTimer.Elapsed -= IdleTimer_Elapsed;
				_idleTimer.Dispose();
				_idleTimer = null;
			}
		}
		
		///
		/// Either starts the transition out timer or raises the stop event, depending
		/// on certain allocated values.
		/// 
		public void BeginTransitionOutOrStop() {
			// Consider whether the out transition applies
			var outTrans = HasOutTransitionPhase ? OutTransitionDuration : TimeSpan.Zero;
			if (outTrans > TimeSpan.Zero) {
				BeginTransitionOut(outTrans);
			} else {
				Stop(ContentPlayerStopReason.Elapsed);
			}
		}
		
		/// <summary>
		/// async void: exceptions after the await are not observed by any caller. It waits out the
		/// transition and then stops, but only when the event args ask the player to time it.
		/// </summary>
		private async void BeginTransitionOut(TimeSpan outTransDuration) {
			// Guards against a second transition-out, for example a duration tick racing a manual
			// call.
			if (!_playState.CanTransitionToTransitioningOut) {
				Logging.Logger.Error("BeginTransitionOut: Cannot transition to transitioning out for content \"" + Content.Name + "\".");
				return;
			}
			var args = _playState.TransitionToTransitioningOut(outTransDuration);

			// Timers are cleared first so none of them can stop the player in the middle of the
			// transition.
			DisposeAllTimers();
			
			OnTransitioningOut(args);
			
			if (args.PlayerShouldTime) {
				// Try to stop based on delay
				await Task.Delay(outTransDuration);
				// May have disposed while we're waiting
				if (IsDisposed) return;
				Stop(ContentPlayerStopReason.Elapsed);
			}
		}
		
		///
		/// Handles when the preview duration has elapsed.
		/// 
		///
		/// true if want stop.
		/// 
		protected virtual void HandleDurationElapsed(bool isExact, out bool wantStop) {
			// Stops immediately when the duration is exact, when no idle timer can carry a
			// deferred stop, or when one was already requested.
			wantStop = isExact || _idleTimer == null || _stopRequested;
		}
		
		private void PageTimer_Elapsed(Object sender, ElapsedEventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new Action(HandlePageTimerElapsed));
			} else  {
				HandlePageTimerElapsed();
			}
		}
		
		private void HandlePageTimerElapsed() {
			if (IsDisposed) return;
			HandlePageElapsed(out bool wantStop);
			if (wantStop) {
				Stop(ContentPlayerStopReason.Elapsed);
			}
		}
		
		///
		/// Handles when the preview page has elapsed and a new instance of this content
		/// is requested.
		/// 
		///
		/// true if want stop.
		/// 
		protected virtual void HandlePageElapsed(out bool wantStop) {
			// The base class never stops on a page tick; derived players decide.
			wantStop = false;
		}
		
		///
		/// Resets the duration timer.
		/// 
		public void ResetDurationTimer() {
			if (IsDisposed) return;
			// Only a running timer is restarted; a stopped or absent one stays as it is.
			if (_durationTimer != null && _durationTimer.Enabled) {
				_durationTimer.Enabled = false;
				_durationTimer.Enabled = true;
			}
		}

		public void InvokeRuntimeError(RuntimeErrorEventArgs ea) {
			if (IsDisposed) return;
			if (InvokeRequired) {
				BeginInvoke(new Action<RuntimeErrorEventArgs>(OnRuntimeErrorInvoked), ea);
			} else {
				OnRuntimeErrorInvoked(ea);
			}
		}
		
		protected void OnRuntimeErrorInvoked(RuntimeErrorEventArgs ea) {
			RuntimeError?.Invoke(this, ea);
		}
		
		///
		/// Invokes unable to play to mimic scenarios where content does not or cannot download
		/// within its playback time available.
		/// 
		public void InvokeUnableToPlay(Exception ex) {
			InvokeUnableToPlay(ex.Message);
		}
		
		///
		/// Invokes unable to play to mimic scenarios where content does not or cannot download
		/// within its playback time available.
		/// 
		///
		/// The message.
		/// 
		public void InvokeUnableToPlay(string message, String dynamicUrlPath = null, bool isFatal = true) {
			if (InvokeRequired) {
				BeginInvoke(new Action<String, String, bool>(RaiseUnableToPlay), message, dynamicUrlPath, isFatal);
				return;
			}
			RaiseUnableToPlay(message, dynamicUrlPath, isFatal);
		}
		
		private void RaiseUnableToPlay(string message, String dynamicUrlPath, bool isFatal) {
			// Checked after marshalling, because the player may have been disposed while the call
			// was queued.
			if (IsDisposed) return;
			// Captures whether the listener-ready wait timed out, so handlers can tell a slow
			// start from other failures.
			var ea = new UnableToPlayEventArgs(_content, _scheduledContent, TriggerHandler.PlayBehaviors, message, dynamicUrlPath, _playState.DidListenerReadyTimeout, isFatal);
			UnableToPlay?.Invoke(this, ea);
		}

		private void HookAssetEvents() {
			if (Assets != null) {
				Assets.Error += Assets_Error;
				Assets.BackgroundImageRetrieved += Assets_BackgroundImageRetrieved;
			}
		}
		
		private void UnhookAssetEvents() {
			if (Assets != null) {
				Assets.Error -= Assets_Error;
				Assets.BackgroundImageRetrieved -= Assets_BackgroundImageRetrieved;
			}
		}
		
		private void Assets_Error(Object sender, AssetsErrorEventArgs e) {
			HandleAssetsFatalError(e);
		}
		
		///
		/// Handles a fatal error from the composition assets downloader.
		/// Ignores non-fatal errors from the assets downloader.
		/// 
		///
		/// The event arguments.
		/// 
		protected virtual void HandleAssetsFatalError(AssetsErrorEventArgs e) {
			// For content "Menu" with an error message "timeout", the log reads: Unable to play
			// content "Menu" (id): timeout. With an empty message it ends with a period.
			var msg = "Unable to play content \"" + _content.Name + "\" (" + _content.UniqueId + ")";
			msg += String.IsNullOrEmpty(e.RuntimeError.Message) ? "." : ": " + e.RuntimeError.Message;
			Logging.Logger.Warn(msg, e.RuntimeError.Exception);
			InvokeUnableToPlay(e.RuntimeError.Message, e.DynamicUrlPath, e.RuntimeError.IsFatal);
		}

		private void Assets_BackgroundImageRetrieved(Object sender, EventArgs e) {
			InvokePropertyChanged(BackgroundImagePropertyName);
		}
		
		///
		/// Gets any promoted background image.
		/// </summary>
		/// <value>
		/// The disk document, if found, otherwise null.
		/// </value>
		public CachedDocument BackgroundImage {
			get { return _assets?.BackgroundImage; }
		}

		private void HookContextEvents() {
			if (Context != null) {
				Context.RuntimeVariableSet += Context_RuntimeVariableSet;
				Context.ResourcesChanged += Context_ResourcesChanged;
				Context.CloudLabelsChanged += Context_CloudLabelsChanged;
			}
		}
		
		private void UnhookContextEvents() {
			if (Context != null) {
				Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
				Context.ResourcesChanged -= Context_ResourcesChanged;
				Context.CloudLabelsChanged -= Context_CloudLabelsChanged;
			}
		}
		
		///
		/// Use only in special cases to ensure this instance is not referenced.
		/// 
		///
		/// 
		protected void ForcefullyUnhookPlayerEvents() {
			// Clearing the delegates drops every subscriber's reference, so outside listeners no
			// longer keep this player alive and receive no further events.
			Starting = null;
			AfterStart = null;
			TransitioningOut = null;
			Stopping = null;
			Stopped = null;
			Pausing = null;
			Paused = null;
		}
		
		///
		/// Handles when a named runtime variable is changed.
		/// 
		///
		/// The event arguments.
		/// 
		protected virtual void HandleRuntimeVariableSet(VariableSetEventArgs e) {
			if (IsDisposed) return;
			// Triggers fire only on a real change; the language hook below still runs on every
			// set.
			if (e.DidValueChange) {
				TriggerHandler.InvokeVariableTriggers(e);
			}

			// Catch language variable
			if (e.IsName(Channel.SystemVariableNameLanguage)) {
				HandleLanguageChanged(e.NewValue);
			}
		}
		
		private void Context_RuntimeVariableSet(Object sender, VariableSetEventArgs e) {
			if (IsDisposed) return;
			if (InvokeRequired) {
				BeginInvoke(new Action<VariableSetEventArgs>(HandleRuntimeVariableSet), e);
			} else  {
				HandleRuntimeVariableSet(e);
			}
		}
		
		///
		/// Executed when the language variable is changed.
		/// 
		/// 2-letter country code.
		internal virtual void HandleLanguageChanged(String newLanguage) {
		}

		private void Context_CloudLabelsChanged(Object sender, EventArgs e) {
			if (IsDisposed) return;
			if (InvokeRequired) {
				BeginInvoke(new Action(HandleCloudLabelsChanged));
			} else  {
				HandleCloudLabelsChanged();
			}
		}
		
		internal virtual void HandleCloudLabelsChanged() {
		}
		
		private void Context_ResourcesChanged(Object sender, EventArgs e) {
			if (IsDisposed) return;
			if (InvokeRequired) {
				BeginInvoke(new Action(HandleResourcesChanged));
			} else  {
				HandleResourcesChanged();
			}
		}
		
		internal virtual void HandleResourcesChanged() {
		}
		
		///
		/// Pushes the content from the content host (if any).
		/// 
		///
		/// 
		/// Already-resolved content.
		/// 
		internal protected void PushContent(Content c, ScheduledContent sc, QueryContainer arguments, Event sourceEvent) {
			var ea = new PushEventArgs(this, c, sc, arguments, sourceEvent);
			OnPushRequested(ea);
		}
		
		///
		/// Pauses the player.
		/// 
		///
		/// 
		/// State object to save for future Continue call or null to pass through to the subclass and ultimately
		/// the ResumableDocument in the renderer.
		/// 
		public IDictionary<object, object> Pause() {
			// The same args go to Pausing and Paused, so state saved by a Pausing handler is what
			// gets returned.
			var ea = new PauseEventArgs(this);
			OnPausing(ea);
			OnPaused(ea);
			return ea.State;
		}
		
		public event EventHandler<PushEventArgs> PushRequested;
		protected virtual void OnPushRequested(PushEventArgs e) {
			PushRequested?.Invoke(this, e);
		}
		
		public event EventHandler<PauseEventArgs> Pausing;
		protected virtual void OnPausing(PauseEventArgs e) {
			Pausing?.Invoke(this, e);
		}
		
		public event EventHandler<PauseEventArgs> Paused;
		protected virtual void OnPaused(PauseEventArgs e) {
			Paused?.Invoke(this, e);
		}
		
		
		///
		/// Stops the playback.
		/// 
		///
		/// 
		public StopResult Stop(ContentPlayerStopReason reason) {
			// Clear assets first in case there was an underlying error (trying to avoid asset downloaders firing oldschool error events)
			SetAssets(null);
			if (IsDisposed) {
				// Don't even raise Stopping or Stopped in this case, because they don't exist any more
				return new StopResult { PlayerDisposed = true };
			}
			// Stop is idempotent; later calls report DuplicateCall and raise nothing.
			if (HasStopped) {
				// Duplicate call
				return new StopResult { DuplicateCall = true };
			}
			
			if (reason == ContentPlayerStopReason.Elapsed) {
				// Remembered for the stop triggers, which can behave differently for natural
				// completion and for interruption.
				_didDurationNaturallyElapse = true;
			}
			
			var args = _playState.TransitionToStopped(reason);
		
			// Timers go before the events, so no tick can re-enter Stop while its handlers run.
			DisposeAllTimers();
			OnStopping(args);
			TriggerHandler.InvokeStopTriggers(_didDurationNaturallyElapse);
			OnStopped(args);
			return args.Result;
		}
		
		///
		/// Schedules a call to this.Stop.
		/// 
		///
		/// The reason.
		/// 
		/// This deferred invocation accounts for if this player is already performing a stop operation, e.g. if the player
		/// schedules a stop from BeginInvoke within an event raised from within Stop itself.
		/// 
		public void PostStopMessage(ContentPlayerStopReason reason) {
			// Running on a task and then BeginInvoke delays Stop past the current call stack, so
			// it cannot nest inside a running Stop.
			Task.Factory.StartNew(() => {
				if (CanInvoke) {
					BeginInvoke(new Func<ContentPlayerStopReason, StopResult>(Stop), reason);
				}
			});
		}
		
		///
		/// Simulates a client-server type of operation by providing the player a query container via URL syntax.
		/// This replaces any existing arguments on the player.
		/// 
		///
		/// 
		public virtual void SendMessage(QueryContainer arguments) {
			if (IsDisposed) return;
			Arguments = arguments;
		}
		
		
		///
		/// Occurs before playback begins.
		/// 
		public event EventHandler<BeforeStartEventArgs> BeforeStart;
		
		///
		/// Raises the before start event.
		/// 
		///
		/// The <see cref="BeforeStartEventArgs" /> instance containing the event data.
		/// 
		protected virtual void OnBeforeStart(BeforeStartEventArgs e) {
			BeforeStart?.Invoke(this, e);
		}
		
		
		///
		/// Occurs on play after animating the into presentation.
		/// 
		public event EventHandler<StartingEventArgs> Starting;
		
		///
		/// Raises the starting event.
		/// 
		///
		/// The <see cref="StartingEventArgs">StartingEventArgs</see> instance containing the event data.
		/// 
		protected virtual void OnStarting(StartingEventArgs e) {
			Starting?.Invoke(this, e);
		}
		
		///
		/// Occurs after playing finishes.
		/// 
		public event EventHandler<AfterStartEventArgs> AfterStart;
		
		///
		/// Raises the after play event.
		/// 
		///
		/// The <see cref="AfterStartEventArgs">PlayedEventArgs</see> instance containing the event data.
		/// 
		protected virtual void OnAfterStart(AfterStartEventArgs e) {
			AfterStart?.Invoke(this, e);
		}
		
		
		protected bool CanInterruptPlayback {
			get { return _playState.CanTransitionToPlaying; }
		}
		
		///
		/// Runs the content's playback through a timer.
		/// 
		protected void Start() {
			// Start runs once; any other state logs an error and does nothing.
			if (!_playState.CanTransitionToPlaying) {
				Logging.Logger.Error("Internal error. Unexpected play state.");
				return;
			}
			var beforeStart = _playState.TransitionToBeforeStart();
			// A throwing BeforeStart handler cancels the start instead of propagating.
			try {
				OnBeforeStart(beforeStart);
			} catch (Exception ex) {
				_playState.StartOperation.Cancel(this + " raised unhandled exception in BeforeStart event.", ex);
			}
			if (_playState.StartOperation.State == StartOperationState.Canceled) {
				var errorMsg = $"{GetType().Name}: Start operation was canceled: {ScheduledContent}. URL: {_content.DynamicUrl}";
				Logging.Logger.Error(errorMsg);
				InvokeUnableToPlay(errorMsg);
				return;
			}
			// Starting waits for sync when requested; HandleStartOperationSyncCompleted resumes
			// it.
			if (_playState.StartOperation.WantWaitForSync) {
				_playState.StartOperation.BeginWaitingForSync(HandleStartOperationSyncCompleted);
				return;
			}
			RaiseStarting();
		}

		private void HandleStartOperationSyncCompleted(StartOperation op) {
			if (IsDisposed) return;
			// A callback from a replaced start operation is stale and ignored.
			if (op != _playState.StartOperation) {
				Logging.Logger.Error("ContentPlayer.HandleStartOperationSyncCompleted: start operation mismatch.");
				return;
			}
			if (op.State == StartOperationState.Ready) {
				RaiseStarting();
				return;
			}
			var errorMsg = op.State == StartOperationState.Canceled ?
				$"{GetType().Name}: Start operation was canceled: {ScheduledContent}. URL: {_content.DynamicUrl}" :
				$"ContentPlayer.HandleStartOperationSyncCompleted: unexpected op state {op.State}.";
			Logging.Logger.Error(errorMsg);
			InvokeUnableToPlay(errorMsg);
		}

		private void RaiseStarting() {
			// An exact duration counts from before Starting, so listener setup time is part of the
			// duration. A non-exact duration starts only in RaiseAfterStart.
			if (ContentUseExactDuration) {
				StartDurationTimer(true);
			}
			var starting = _playState.TransitionToStarting();
			try {
				OnStarting(starting);
			} catch (Exception ex) {
				_playState.StartOperation.Cancel(this + " raised unhandled exception in Starting event.", ex);
			}
			// Ready and Canceled finish now; any other state waits for listeners to call
			// ListenerReady or for the wait to expire.
			switch (_playState.StartOperation.State) {
				case StartOperationState.Ready:
					RaiseAfterStart();
					return;
				case StartOperationState.Canceled:
					HandleStartOperationCanceled();
					return;
			}
			_playState.StartOperation.BeginWaitingForListeners(HandleStartOperationCompleted);
		}
		
		private void HandleStartOperationCanceled() {
			// The exact-mode timer started in RaiseStarting must not stop a player that never
			// started.
			DisposeDurationTimer();
			var errorMessage = _playState.StartOperation.CancelMessage;
			var errorException = _playState.StartOperation.CancelException;
			Logging.Logger.Error(this + " was unable to start: " + errorMessage, errorException);
			if (errorException != null) {
				InvokeUnableToPlay(errorException);
				return;
			}
			InvokeUnableToPlay(errorMessage);
		}
		
		private void HandleStartOperationCompleted(StartOperation op) {
			if (IsDisposed) return;
			if (op != _playState.StartOperation) {
				Logging.Logger.Error("ContentPlayer.HandleStartOperationCompleted: start operation mismatch.");
				return;
			}
			switch (op.State) {
				case StartOperationState.Ready:
					// Turn around and call AfterStart
					RaiseAfterStart();
					break;
				case StartOperationState.Canceled: {
					// Application notification
					var errorMsg = $"{GetType().Name}: Start operation was canceled: {ScheduledContent}. URL: {_content.DynamicUrl}";
					Logging.Logger.Error(errorMsg);
					InvokeUnableToPlay(errorMsg);
					break;
				}
				case StartOperationState.Expired: {
					var errorMsg = $"{GetType().Name}: Timeout elapsed before ListenerReady was called for content: {ScheduledContent}. URL: {_content.DynamicUrl}";
					Logging.Logger.Error(errorMsg);
					InvokeUnableToPlay(errorMsg);
					break;
				}
			}
		}

		///
		/// Readies the listener.
		/// 
		///
		/// The token.
		/// 
		public void ListenerReady(object token) {
			if (IsDisposed) return;
			if (_playState.StartOperation == null) {
				Logging.Logger.Warn("ContentPlayer.ListenerReady: no start operation.");
				return;
			}
			_playState.StartOperation.ListenerReady(token);
		}
		
		private void RaiseAfterStart() {
			if (IsDisposed) return;
			
			// The start operation is released before triggers run, so a late ListenerReady finds
			// none.
			_playState.DisposeStartOperation();
			
			TriggerHandler.InvokePlayTriggers();
			// Check for ensuring derived class hasn't summarily stopped the player in response to play triggers.
			if (IsDisposed) return;
			
			// Fails when the state already moved on, for example a stop during the triggers.
			if (!_playState.TryTransitionToAfterStart(out AfterStartEventArgs ea)) return;
			
			// Start page timer
			if (!ContentUseExactDuration) {
				StartDurationTimer(false);
			}
			OnAfterStart(ea);
		}
		
		private protected PlayerTriggerHandler TriggerHandler {
			get;
		}
		
		public IEnumerable<TriggeredBehavior> InteractionTriggers {
			get { return TriggerHandler.InteractionTriggers; }
		}
		
		public IEnumerable<TriggeredBehavior> Triggers {
			get { return TriggerHandler.Triggers; }
		}
		
		///
		/// Performs the behavior for the specified LcTriggerBehavior.
		/// 
		///
		/// 
		/// 
		/// 
		public void PerformInteractivityBehavior(InteractiveClickBehavior behavior, LiveDataContainer container) {
			TriggerHandler.PerformBehavior(behavior, container, PlayReason.FromInteractivity());
		}
		
		private void TriggerHandler_PerformerExecute(Object sender, ContentManager.Util.FieldEventArgs<InteractionPerformer> e) {
			OnPerformerExecute(e);
		}
		
		public event EventHandler<ContentManager.Util.FieldEventArgs<InteractionPerformer>> PerformerExecute;
		protected virtual void OnPerformerExecute(ContentManager.Util.FieldEventArgs<InteractionPerformer> e) {
			PerformerExecute?.Invoke(this, e);
		}
		
		public event EventHandler<TransitionOutEventArgs> TransitioningOut;
		protected virtual void OnTransitioningOut(TransitionOutEventArgs e) {
			TransitioningOut?.Invoke(this, e);
		}
		
		public event EventHandler<StopEventArgs> Stopping;
		protected virtual void OnStopping(StopEventArgs e) {
			Stopping?.Invoke(this, e);
		}
		
		public event EventHandler<StopEventArgs> Stopped;
		protected virtual void OnStopped(StopEventArgs e) {
			Stopped?.Invoke(this, e);
		}

		///
		/// Fires when an error was encountered that at a minimum requires a reset (restart of content).
		/// 
		public event EventHandler<RuntimeErrorEventArgs> RuntimeError;
		
		public event EventHandler<UnableToPlayEventArgs> UnableToPlay;
		
		///
		/// Determines whether the player is previewing.
		/// 
		public bool IsPreviewing { get; private set; }
		
		///
		/// Populates the player and gets ready to start playback.
		/// 
		public bool Play() {
			// Start hooking context events
			try {
				// Context events are hooked only on Play, so a player that never plays gets no
				// context callbacks.
				HookContextEvents();
				var result = HandlePlayRequested();
				if (result == PlayRequestResult.Start) {
					Start();
				}
			} catch (Exception ex) {
				Logging.Logger.Error("Unexpected exception while playing content.", ex);
				// False only for an exception; a derived class that declines to start still
				// returns true.
				return false;
			}
			return true;
		}
		
		///
		/// Handles when Play is requested.
		/// 
		///
		/// 
		protected virtual PlayRequestResult HandlePlayRequested() {
			return PlayRequestResult.Start;
		}
		
		private void DisposeAllTimers() {
			DisposeDurationTimer();
			DisposePageTimer();
			DisposeIdleTimer();
		}

		///
		/// To be called by derived classes upon receiving user interaction that results in some visible change.
		/// This will cause the idle timer to reset as well as the duration timer so as to grant more time before
		/// leaving the content, as a convenience to the end-user.
		/// 
		public void RegisterUserInteraction() {
			// Flag for when idle timer resets
			_userActivityDetected = true;
			
			// Reset duration - can't hurt in case we do support user interaction
			ResetDurationTimer();
			
			// Reset page timer
			ResetPageTimer();
			
			// And... because users expect things to "stay awake" and restart their idle countdown...
			ResetIdleTimer();
		}
		
		///
		/// Determines whether an invoke operation can be performed on the host player.
		/// 
		public bool CanInvoke {
			// These forwarders require a host player; they dereference it directly.
			get { return HostPlayer.CanInvoke; }
		}
		
		///
		/// Determines whether an invoke is required on the host player.
		/// 
		public virtual bool InvokeRequired {
			get { return HostPlayer.InvokeRequired; }
		}
		
		///
		/// Forwards to the host player.
		/// 
		///
		/// The method.
		/// 
		public virtual void BeginInvoke(Delegate method) {
			HostPlayer.BeginInvoke(method);
		}
		
		///
		/// Forwards to the host player.
		/// 
		///
		/// The method.
		/// 
		///
		/// The arguments.
		/// 
		public void BeginInvoke(Delegate method, params Object[] args) {
			HostPlayer.BeginInvoke(method, args);
		}
		
		///
		/// Gets or sets the source event.
		/// 
		public Event SourceEvent {
			get { return _sourceEvent; }
			set {
				// A same-value assignment raises nothing and leaves the trigger handler as it is.
				if (_sourceEvent != value) {
					_sourceEvent = value;
					TriggerHandler.SourceEvent = value;
					InvokePropertyChanged(SourceEventPropertyName);
				}
			}
		}

		///
		/// Executes a script statement.
		/// 
		///
		/// The statement.
		/// 
		/// true if executed; false if not.
		/// 
		internal virtual bool ExecuteScript(ScriptStatement statement, PlayReason reason) {
			var h = new ScriptHandler(this, reason);
			return h.Execute(statement);
		}
		
		///
		/// Runs a script from the embedded browser instance handling interactive content,
		/// excluding actual playing or previewing.
		/// 
		///
		/// The script.
		/// 
		public void RunScriptFromBrowser(String script) {
			var executor = new ScriptExecutor(script, HostRegionPlayer, Container, PlayReason.FromBrowser());
			executor.Execute();
		}
		
		public event EventHandler<PrintFromScriptEventArgs> PrintRequested;
		protected virtual void OnPrintRequested(PrintFromScriptEventArgs e) {
			PrintRequested?.Invoke(this, e);
		}
		
		///
		/// Performs printing from a script.
		/// 
		///
		/// The arguments.
		/// 
		/// true if successful.
		public virtual bool PrintFromScript(String[] args) {
			if (IsDisposed) return false;
			var ea = new PrintFromScriptEventArgs(args);
			OnPrintRequested(ea);
			return ea.Result;
		}
		
		internal bool Seek(ScriptStatement statement) {
			return SeekFromScript(statement.Args);
		}
		
		protected virtual bool SeekFromScript(String[] args) {
			return false;
		}
		
		///
		/// Accesses the provided URL. The URL may be a wildcard URL containing keywords parseable by the Wildcard class.
		/// 
		///
		/// The URL.
		/// 
		///
		/// The contents of that URL.
		/// 
		internal virtual String AccessUrl(ContentManager.DataModel.DynamicUrl url) {
			using (var d = new DynamicUrlDownloader(url, Context, Settings.DownloadService)) {
				var result = d.Execute();
				try {
					// The result stream is disposed in the finally block even when reading it
					// fails.
					using (var sr = new StreamReader(result.Stream)) {
						return sr.ReadToEnd();
					}
				} finally {
					result.Stream.Dispose();
				}
			}
		}
		
		///
		/// Accesses the provided URL. The URL may be a wildcard URL containing keywords parseable by the Wildcard class.
		/// 
		///
		/// The URL.
		/// 
		internal virtual void AccessUrlAsync(ContentManager.DataModel.DynamicUrl url) {
			// The downloader is released in both the Completed and FatalError handlers, and the
			// fetched content is discarded.
			var d = new DynamicUrlDownloader(url, Context, Settings.DownloadService);
			d.Completed += AccessUrlAsync_Completed;
			d.FatalError += AccessUrlAsysnc_FatalError;
			d.PerformAsyncExecution();
		}

		void AccessUrlAsync_Completed(Object sender, ContentManager.Util.FieldEventArgs<DynamicUrlDownloadResult> e) {
			var downloader = (DynamicUrlDownloader)sender;
			DisposeAccessUrlDownloader(downloader);
		}

		void AccessUrlAsysnc_FatalError(Object sender, ContentManager.Util.FieldEventArgs<DynamicUrlDownloadException> e) {
			Logging.Logger.Error("AccessUrlAsync: error downloading.", e.Value);
			var downloader = (DynamicUrlDownloader)sender;
			DisposeAccessUrlDownloader(downloader);
		}

		void DisposeAccessUrlDownloader(DynamicUrlDownloader downloader) {
			// Disposal errors are logged and swallowed, because this runs inside the downloader's
			// own event.
			try {
				downloader.Completed -= AccessUrlAsync_Completed;
				downloader.FatalError -= AccessUrlAsysnc_FatalError;
				downloader.Dispose();
			} catch (Exception ex) {
				Logging.Logger.Error($"{nameof(ContentPlayer)}: Error disposing AccessUrlAsync downloader.", ex);
			}
		}
		
		///
		/// Sets an argument value.
		/// 
		///
		/// The name.
		/// 
		///
		/// The value.
		/// 
		///
		/// true if argument has been accepted.
		/// 
		public bool SetArgument(String name, String value) {
			// Arguments is created on first use; an existing value for the name is replaced.
			if (Arguments == null) {
				Arguments = new QueryContainer();
			}
			Arguments.Pairs[name] = value;
			HandleSetArgument(name, value);
			return true;
		}
		
		protected virtual void HandleSetArgument(String name, String value) {
		}
		
		protected String AppResourcesPath {
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}
		
		public TransitionData ComputeInTransitionData(out bool isFromTemplate) {
			TransitionData args = null;
			isFromTemplate = false;
			
			// Start by attempting to get the transition from the scheduled content...
			if (ScheduledContent != null) {
				args = ScheduledContent.InTransition;
			}
			// Try scheduled parent playlist, if any
			if (args == null && ScheduledContent != null) {
				var parentCategory = ScheduledContent.Parent as ScheduledCategory;
				while (parentCategory != null) {
					args = parentCategory.InTransition;
					if (args != null) break;
					parentCategory = parentCategory.Parent as ScheduledCategory;
				}
			}
			// Try and inherit $zone's transitions if this is a $zone content
			if (args == null) {
				var regionPlayer = HostRegionPlayer;
				if (regionPlayer != null) {
					args = regionPlayer.ScheduledRegion.InTransition;
					if (args == null && regionPlayer.AtFirstCandidate) {
						args = regionPlayer.TemplatePlayer.ComputeInTransitionData();
						if (args != null) {
							isFromTemplate = true;
						}
					}
				}
			}
			return args;
		}
		
		public TransitionData ComputeOutTransitionData(out bool transTemplateNotContent) {
			TransitionData args = null;
			transTemplateNotContent = false;
			
			// Start by attempting to get the transition from the scheduled content...
			if (ScheduledContent != null && HasScheduledSibling()) {
				args = ScheduledContent.OutTransition;
			}
			// Try scheduled parent playlist, if any
			if (args == null && ScheduledContent != null) {
				var parentCategory = ScheduledContent.Parent as ScheduledCategory;
				while (parentCategory != null) {
					args = parentCategory.OutTransition;
					if (args != null) break;
					parentCategory = parentCategory.Parent as ScheduledCategory;
				}
			}
			// Try and inherit $zone's transitions if this is a $zone content
			if (args == null && HostRegionPlayer != null) {
				args = HostRegionPlayer.ScheduledRegion.OutTransition;
			}
			// At the last candidate of a sequence region, a template out transition replaces
			// anything found above, and the template flag is set.
			if (HostRegionPlayer != null && HostRegionPlayer.IsSequencePlayer && HostRegionPlayer.AtLastCandidate) {
				var templArgs = HostRegionPlayer.TemplatePlayer.ComputeOutTransitionData();
				if (templArgs != null) {
					transTemplateNotContent = true;
					args = templArgs;
				}
			}
			return args;
		}
		
		///
		/// Indicates whether this player has a sibling that causes the out transition to take effect.
		/// 
		///
		/// true if this instance has any other candidate in its region; always false if not hosted in a region.
		/// 
		protected virtual bool HasScheduledSibling() {
			if (HostRegionPlayer == null) {
				return false;
			}
			// A lone candidate is both first and last, so it has no sibling.
			return !HostRegionPlayer.AtFirstCandidate || !HostRegionPlayer.AtLastCandidate;
		}
		
		protected bool HasOutTransitionPhase {
			get {
				if (OutTransition == null) return false;
				// Apply any content or normal out transitions in addition to template
				if (!IsOutTransitionFromTemplate) return true;
				var region = HostRegionPlayer;
				return region != null && region.IsSequencePlayer;
			}
		}

		///
		/// Determines whether the content will encounter an alternate content (which is not itself).
		/// 
		///
		/// true if alternate can be checked for and played, otherwise, false.
		/// 
		internal static bool HasAlternateContent(Content content) {
			var provider = content as IAlternateContentProvider;
			// Content without the provider interface, or with an empty alternate id, has no
			// alternate.
			return provider != null && !ContentManager.Util.Forms.IsNullOrEmptyGuid(provider.AlternateContentUniqueId);
		}

		///
		/// Tries to find a matching scheduled format template.
		/// 
		/// 
		///
		/// 
		protected ScheduledFormatTemplate FindScheduledTemplate(String templateText) {
			ScheduledFormatTemplate result = null;
			var match = _templateIndexMatcher.Match(templateText);
			if (match.Success) {
				var templateName = match.Groups[1].Value;
				var index = -1;
				int.TryParse(match.Groups[3].Value, out index);
				// A missing, unparsable or non-positive index selects the first match.
				if (index < 1) index = 1;
				result = FindScheduledTemplate(templateName, index);
			}
			return result;
		}
		
		/// <summary>
		/// Index is one-based over candidates matching by name, unique id or content unique id.
		/// When the index exceeds the matches, the last match is returned. With three matches and
		/// index 5, the third match is returned. With no match the result is null.
		/// </summary>
		private ScheduledFormatTemplate FindScheduledTemplate(String templateName, Int32 index) {
			if (String.IsNullOrWhiteSpace(templateName)) return null;

			Playlist playlist;
			if (HostPlayer is PlaylistPlayer playlistPlayer) {
				playlist = playlistPlayer.Playlist;
			} else {
				playlist = HostRegionPlayer.ScheduledRegion.FindParentPlaylist();
			}
			if (playlist == null) {
				Logging.Logger.Warn("No current playlist found!");
				return null;
			}
			var candidates = playlist.ScheduledFormatTemplates;
			ScheduledFormatTemplate anyVal = null;
			int count = 1;
			foreach (ScheduledFormatTemplate candidate in candidates) {
				if (templateName != candidate.Name && templateName != candidate.UniqueId.ToString() && templateName != candidate.ContentUniqueId.ToString()) {
					continue;
				}
				if (count++ == index) {
					return candidate;
				}
				anyVal = candidate;
			}
			if (anyVal == null) {
				Logging.Logger.Warn("Unable to find any matching scheduled template for name \"" + templateName + "\". Player is restarting sequence instead.");
			} else {
				Logging.Logger.Warn("Unable to find perfect match for template name \"" + templateName + "\" and index " + index + ". Player will play \"" + anyVal.Name + "\" (" + anyVal.UniqueId + ") instead.");
			}
			return anyVal;
		}
		
		
		public static void ClearFatalErrors() {
			ErrorRepository.Clear();
		}
		
		public static int FatalErrorCount {
			get { return ErrorRepository.FatalErrorCount; }
		}
		
		public static void RegisterFatalError(Content c, String message, String dynamicUrlPath=null) {
			// The event fires only when the repository reports that the error was newly recorded.
			if (ErrorRepository.RegisterFatalError(c, message, dynamicUrlPath)) {
				OnFatalContentError(ContentManager.Util.FieldEventArgs.Create(c));
			}
		}
		
		public static event EventHandler<ContentManager.Util.FieldEventArgs<Content>> FatalContentError;
		private static void OnFatalContentError(ContentManager.Util.FieldEventArgs<Content> e) {
			FatalContentError?.Invoke(null, e);
		}
		
		public static bool IsContentInTimeOut(Content c, IPlayerContext context = null, DynamicUrl urlFromArgs = null) {
			return ErrorRepository.IsContentInTimeOut(c, context, urlFromArgs);
		}
		
		public static String LastFatalErrorMessage(Content c) {
			return ErrorRepository.LastFatalErrorMessage(c);
		}
		
		public override string ToString() {
			return "Content player \"" + _content + "\"";
		}
		
		protected void InvokePropertyChanged(String propertyName) {
			// Marshals to the host thread so property-change subscribers always run there.
			if (InvokeRequired) {
				BeginInvoke(new Action<String>(InvokePropertyChanged), propertyName);
				return;
			}
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			PropertyChanged?.Invoke(this, e);
		}
		
		public virtual string GetUrl(string url) {
			return AccessUrl(new ContentManager.DataModel.DynamicUrl(url));
		}
				
		public virtual void GetUrlAsync(string url) {
			AccessUrlAsync(new ContentManager.DataModel.DynamicUrl(url));
		}
		
		public virtual string MarkupValue(string markup) {
			return new Evaluator().Value(markup, Container);
		}
		
		
		#region IDisposable Members
		
		/// <summary>
		/// The finalizer path skips unhooking and timer cleanup and only flags disposal and raises
		/// Disposed.
		/// </summary>
		~ContentPlayer() {
			Dispose(false);
		}
		
		public bool IsDisposed {
			get;
			private set;
		}
		
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing) {
			// Dispose is idempotent.
			if (IsDisposed) return;
			if (disposing) {
				// The start operation is released first so no pending start callback can run
				// mid-teardown. Player events are cleared before the timers and assets go.
				_playState.DisposeStartOperation();
				UnhookAssetEvents();
				UnhookContextEvents();
				TriggerHandler.PerformerExecute -= TriggerHandler_PerformerExecute;
				ForcefullyUnhookPlayerEvents();
				DisposeAllTimers();
				SetAssets(null);
			}
			IsDisposed = true;
			OnDisposed(EventArgs.Empty);
		}
		
		public event EventHandler Disposed;
		protected virtual void OnDisposed(EventArgs e) {
			Disposed?.Invoke(this, e);
		}
		#endregion

		#region IContentPlayer Members

		public ZalvaTro.Contracts.Contents.IScheduledAny ScheduledItem {
			get { return ScheduledContent; }
		}

		#endregion
	}
}
