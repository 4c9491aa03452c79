using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using ZalvaTro.Contracts.Contents;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Interruptions;
using Signage.Performers;
using Signage.Playlists;
using Signage.Scripts;
using Signage.Templates;
using Signage.Image;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using Signage.Apps;
using Signage.Assets;

namespace Signage.Regions
{
	using IContext = IPlayerContext;
	using DataModel = ContentManager.DataModel;
	using ZalvaTro.Contracts.Players;

	/// <summary>
	///		RegionPlayer encapsulates the automation behind playing a region of a template.
	///	</summary>
	///	<remarks>
	///	  <para>
	///	    When a RegionPlayer is constructed, it's initialized with the root content set
	///	    from its region. At the start of that set is the front of the candidate list. The
	///	    areas of responsibility for a region player are as follows:
	///	  </para>
	///	<list type="bullet">
	///	<item>
	///		<description>
	///			A region player provides access to the active <see cref="ContentPlayer"/>.
	///		</description>
	///	</item>
	///	<item>
	///		<description>
	///			At every point during its lifetime, a region player knows what the list of
	///			 candidates is, and what the index is for the candidate that's currently
	///			 playing in that list. This happens in conjunction with the nested
	///			 <see cref="ContentSetPlayer"/> objects.
	///		</description>
	///	</item>
	///	<item>
	///		<description>
	///			A region player is responsible for creating either <see cref="CategoryPlayer"/>
	///			or <see cref="ContentFeedPlayer"/> objects that match the kind of scheduled
	///			content that they encounter when playing.
	///		</description>
	///	</item>
	///	<item>
	///		<description>
	///			A region player provides methods to do manipulations on the underlying candidate
	///			list.
	///		</description>
	///	</item>
	///	<item>
	///		<description>
	///			RegionPlayer raises its own events to communicate general region activity. To provide
	///			stability when handling these events, RegionPlayer doesn't do any content player
	///			unregistration.
	///		</description>
	///	</item>
	///	<item>
	///		<description>
	///			Events that communicate specific content behavior always travel from the inside out.
	///		</description>
	///	</item>
	///	<item>
	///		<description>
	///			RegionPlayer knows when the current candidate play has ended and updates the
	///			underlying candidate list. It knows how to restart a complete play-through
	///			of the template's candidate list.
	///		</description>
	///	</item>
	///	</list>
	///	</remarks>
	///	<seealso cref="TemplatePlayer"/>
	///	<seealso cref="Player"/>
	///	<seealso cref="ContentPlayer"/>
	///	<seealso cref="CategoryPlayer"/>
	///	<seealso cref="ContentFeedPlayer"/>
	///	<seealso cref="TransitionController"/>
	public class RegionPlayer : IRegionPlayer, IAnyPlayer, IContentPlayerCreator, IPlayerSynchronizer, IPlayer, INotifyPropertyChanged
	{
		#region FIELDS

		//	Local fields -------------------------------------------------------
		private readonly ContentSetPlayer _rootSetPlayer;
		private Stack<ContentSetPlayer> _contentSetPlayers = new Stack<ContentSetPlayer>();
		private DateTime? _whenStalled;

		#endregion ================================================================


		/// <summary>
		///		Constructor.
		///	</summary>
		///	<param name="templatePlayer">
		///		The template player that owns the new player.
		///	</param>
		///	<param name="scheduledRegion">
		///		The ScheduledRegion that is being played.
		///	</param>
		public RegionPlayer(TemplatePlayer templatePlayer, ScheduledFormatTemplateRegion scheduledRegion)
		{
			CanUseFlashAsBackground = true;

			TemplatePlayer = templatePlayer;
			ScheduledRegion = scheduledRegion;

			Context = new ScheduledContentContext(TemplatePlayer.PlaylistPlayer.Context, scheduledRegion);
			Context.RuntimeVariableSet += Context_RuntimeVariableSet;

			Container = new ZalvaTro.Download.LiveData.LiveDataContainer() { Context = Context };
			PlayConditionEvaluator = TemplatePlayer.PlaylistPlayer.PlayConditionEvaluator;

			_rootSetPlayer = new ContentSetPlayer(scheduledRegion.ScheduledContents,
										this, this, this.Context, PlayConditionEvaluator);

			// Only the sequence region asks each time whether it may wrap. Every other region
			// always wraps its root list.
			if (IsSequencePlayer)
				_rootSetPlayer.CanWrapNeeded += RootSetPlayer_CanWrapNeeded; // The root will figure out this.
			else
				_rootSetPlayer.CanWrap = true;

			// Variables are resolved on the scheduled region and on the region before any colour,
			// text format or effect is read from them.
			ResolveVariablesVisitor visitor = new ResolveVariablesVisitor(Context);

			visitor.DynamicVisit(scheduledRegion);
			visitor.DynamicVisit(scheduledRegion.Region);

			// The root is pushed here, so the stack is never empty afterwards and ActiveSetPlayer
			// can Peek safely.
			InitializeContentSetPlayer(_rootSetPlayer);

			BackgroundColor = BackgroundColorFromRegion(scheduledRegion.Region);

			var textFormat = scheduledRegion.Region.TextFormat;
			// A clone is stored so that later variable resolution on the region does not change
			// this player's copy without a property-change event.
			_textFormat = textFormat == null ? null : (TextFormat)textFormat.Clone();

			var effectData = scheduledRegion.Region.EffectData;
			EffectData = effectData == null ? null : (EffectData)effectData.Clone();

			RuntimeProperties = new RegionPlayerPropertySet(scheduledRegion);
			InterruptionHandler = new RegionInterruptionHandler(ScheduledRegion, PlayConditionEvaluator, Context);
		}

		public static Color BackgroundColorFromRegion(FormatTemplateRegion region)
		{
			Color color = region.BackColor;

			// Only fully opaque colours take the region's opacity. A colour that already has its
			// own alpha keeps it. For example, opaque red with opacity 128 becomes ARGB
			// (128,255,0,0).
			if (color.A == 255)
				color = Color.FromArgb(region.Opacity, color);

			return color;
		}

		private static Color BorderColorFromRegion(FormatTemplateRegion region)
		{
			Color color = region.Border.Color;

			if (color.A == 255)
				color = Color.FromArgb(region.Opacity, color);

			return color;
		}

		/// <summary>
		///	Gets the <see cref="LiveDataContainer"/> used by this <see cref="RegionPlayer"/> during playback.
		/// </summary>
		/// <value>Never <c>null</c>.</value>
		public LiveDataContainer Container
		{
			get;
		}

		public virtual PlaylistPlayer PlaylistPlayer
			=> TemplatePlayer.PlaylistPlayer;

		/// <summary>
		/// Gets a value indicating if this region is the template's sequence region.
		/// </summary>
		internal bool IsSequencePlayer
		{
			get
			{
				if (TemplatePlayer.PlaylistPlayer == null)
					return false;

				FormatTemplate template = TemplatePlayer.ScheduledTemplate.Template;
				FormatTemplateRegion sequenceRegion = null;
				Guid sequenceRegionId = template.SequenceRegionId;

				// With no sequence region ID, the first region whose name contains "Main"
				// (case-sensitive) is used, falling back to the first region. First() throws if
				// the template has no regions.
				if (sequenceRegionId == Guid.Empty)
				{
					foreach (FormatTemplateRegion region in template.Regions)
					{
						if (region.Name.Contains("Main"))
						{
							sequenceRegion = region;
							break;
						}
					}

					if (sequenceRegion == null)
						sequenceRegion = template.Regions.First();
				}
				else
				{
					sequenceRegion = template.RegionById(sequenceRegionId);
				}

				return ScheduledRegion.Region == sequenceRegion;
			}
		}

		private void RootSetPlayer_CanWrapNeeded(object sender, FieldEventArgs<bool> e)
		{
			if (IsDisposed)
				return;

			// With no live playlist player, the sequence region falls back to wrapping.
			if (TemplatePlayer.PlaylistPlayer == null || TemplatePlayer.PlaylistPlayer.IsDisposed)
			{
				e.Value = true;
				return;
			}

			// The sequence region wraps only in a top-level playlist player with exactly one
			// candidate. Otherwise its end lets the template move on.
			e.Value = TemplatePlayer.PlaylistPlayer.ParentPlayer == null
				&& TemplatePlayer.PlaylistPlayer.CandidateCount == 1;
		}

		private bool DoesVariableTriggerEventApply(VariableTriggerEvent vte, VariableSetEventArgs e)
			=> e.IsName(vte.VariableName);

		private void InvokeVariableTriggers(VariableSetEventArgs e)
		{
			FormatTemplateRegion region = ScheduledRegion.Region;
			if (region == null)
				return;

			// Variables are resolved again so that colours and text format pick up the new value.
			// Only variable triggers of an active content feed are then performed.
			ResolveVariablesVisitor visitor = new ResolveVariablesVisitor(Context);
			visitor.DynamicVisit(ScheduledRegion);
			visitor.DynamicVisit(region);

			TextFormat = region.TextFormat;
			BackgroundColor = BackgroundColorFromRegion(region);

			if (region.Border != null)
				BorderColor = BorderColorFromRegion(region);

			var cfPlayer = ActiveSetPlayer as ContentFeedPlayer;
			if (cfPlayer != null)
			{
				IEnumerable<InteractiveClickBehavior> behaviors = cfPlayer.VariableTriggers
					.Where(trigger => DoesVariableTriggerEventApply((VariableTriggerEvent)trigger.Event, e))
					.Select(trigger => trigger.Behavior);

				if (behaviors.Any())
					PerformBehaviors(behaviors, cfPlayer.SourceEvent, Container, PlayReason.FromVariableTrigger());
			}
		}

		protected virtual void HandleRuntimeVariableSet(VariableSetEventArgs e)
		{
			if (IsDisposed)
				return;

			if (e.DidValueChange)
				InvokeVariableTriggers(e);
		}

		private void Context_RuntimeVariableSet(object sender, VariableSetEventArgs e)
		{
			if (IsDisposed)
				return;

			// Runtime variables can be set from other threads. The work is marshalled onto the
			// template player's invoking thread before any property is touched.
			if (InvokeRequired)
			{
				BeginInvoke(new Action<VariableSetEventArgs>(HandleRuntimeVariableSet), e);
				return;
			}

			HandleRuntimeVariableSet(e);
		}

		private void InitializeContentSetPlayer(ContentSetPlayer player)
		{
			player.AfterStart += ContentSetPlayer_AfterStart;
			player.ContentFeedPlayerUnableToPlay += ContentSetPlayer_ContentFeedPlayerUnableToPlay;
			player.ContentPlayerChanged += ContentSetPlayer_ContentPlayerChanged;
			player.CategoryPlayed += ContentSetPlayer_ContentSetPlayed;
			player.ContentFeedPlayed += ContentSetPlayer_ContentSetPlayed;
			player.MixerPlayed += ContentSetPlayer_ContentSetPlayed;
			player.SetEnded += ContentSetPlayer_SetEnded;
			player.NeedAbsoluteScheduleCheck += ContentSetPlayer_NeedAbsoluteScheduleCheck;
			player.PlayerPushRequested += ContentSetPlayer_PlayerPushRequested;
			player.PlayerBeforeStart += ContentSetPlayer_PlayerBeforeStart;
			player.PlayerStarting += ContentSetPlayer_PlayerStarting;
			player.PlayerAfterStart += ContentSetPlayer_PlayerAfterStart;
			player.PlayerTransitioningOut += ContentSetPlayer_PlayerTransitioningOut;
			player.PlayerStopping += ContentSetPlayer_PlayerStopping;
			player.PlayerStopped += ContentSetPlayer_PlayerStopped;
			player.PlayerUnableToPlay += ContentSetPlayer_PlayerUnableToPlay;
			player.UserInputRequested += ContentSetPlayer_UserInputRequested;
			player.UserInputAborted += ContentSetPlayer_UserInputAborted;
			player.RuntimeError += ContentSetPlayer_RuntimeError;
			player.ContentSetStart += ContentSetPlayer_ContentSetStart;
			player.ContentSetStop += ContentSetPlayer_ContentSetStop;

			if (player is ContentFeedPlayer cfPlayer)
			{
				cfPlayer.ScheduledContentNeeded += ContentFeedPlayer_ScheduledContentNeeded;
				cfPlayer.ContentNeeded += ContentFeedPlayer_ContentNeeded;
			}

			// Handlers are attached before Initialize so that events raised during initialisation
			// reach this region. Pushing makes the new player the active one.
			player.Initialize();
			_contentSetPlayers.Push(player);
			PlaylistPlayer.CheckRegionForNetSync(this);
		}

		private IConditionEvaluator PlayConditionEvaluator { get; }
		private RegionInterruptionHandler InterruptionHandler { get; }

		internal bool IsRootSetActive
			=> _contentSetPlayers.Count == 1;

		protected internal ContentSetPlayer ActiveSetPlayer
			=> _contentSetPlayers.Peek();

		internal ContentFeedPlayer ActiveContentFeedPlayer
			=> ActiveSetPlayer as ContentFeedPlayer;

		public TemplatePlayer TemplatePlayer
		{
			get;
		}

		public DataModel.ScheduledFormatTemplateRegion ScheduledRegion
		{
			get;
		}
		public ZalvaTro.Download.Context.IPlayerContext Context
		{
			get;
		}

		public const string BackgroundColorPropertyName = "BackgroundColor";

		public const string BackgroundColorArgbPropertyName = "BackgroundColorArgb";

		Color _backgroundColor = Color.Black;
		public Color BackgroundColor
		{
			get => _backgroundColor;

            set
			{
				if (_backgroundColor == value)
					return;

				_backgroundColor = value;
				InvokePropertyChanged(BackgroundColorPropertyName);
				InvokePropertyChanged(BackgroundColorArgbPropertyName);
			}
		}

		public const string BorderColorPropertyName = "BorderColor";

		public const string BackgroundFlashPathPropertyName = "BackgroundFlashPath";

		public const string BackgroundImagePropertyName = "BackgroundImage";

		Color _borderColor = Color.Black;
		public Color BorderColor
		{
			get => _borderColor;

            set
			{
				if (_borderColor == value)
					return;

				_borderColor = value;
				InvokePropertyChanged(BorderColorPropertyName);
			}
		}

		public ImageSequenceFrameRate BackgroundMediaFrameRate { get; private set; }
			= ImageSequenceFrameRate.Fps30;

		public virtual int BorderColorArgb
		{
			get
			{
				var border = ScheduledRegion.Region.Border;
				var color = border == null ? Color.Transparent : border.Color;

				if (color.A == 255)
					color = Color.FromArgb(ScheduledRegion.Region.Opacity, color);

				return color.ToArgb();
			}
		}

		public int BackgroundColorArgb
			=> _backgroundColor.ToArgb();

		public const string TextFormatPropertyName = "TextFormat";

		TextFormat _textFormat;

		public TextFormat TextFormat
		{
			get => _textFormat;

            set
			{
				if (_textFormat == value)
					return;

				_textFormat = value == null ? null : (TextFormat)value.Clone();
				InvokePropertyChanged(TextFormatPropertyName);
			}
		}

		public EffectData EffectData
		{
			get;
		}

		public RegionPlayerPropertySet RuntimeProperties
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating if the <see cref="RegionPlayer"/> is stalled or not.
		/// </summary>
		internal bool IsStalled => _whenStalled.HasValue;

		/// <param name="utcNow">
		/// The direct or simulated timestamp at which the timeout is considered.
		/// </param>
		internal void ResumeIfStallTimeoutExpired(TimeSpan timeoutDuration, DateTime utcNow)
		{
			// The stall has to be strictly longer than the timeout. Elapsed time equal to the
			// timeout does not resume.
			if (_whenStalled.HasValue && utcNow - _whenStalled.Value > timeoutDuration)
				Play();
		}

		#region Interactive Behaviors

		public void PerformBehaviorsDueToInteractivity(IEnumerable<InteractiveClickBehavior> behaviors)
		{
			PerformBehaviors(behaviors, sourceEvent: null, container: TemplatePlayer.CreateEventDataContainer(), reason: PlayReason.FromInteractivity());
		}

		void PerformBehaviors(IEnumerable<InteractiveClickBehavior> behaviors, DataModel.Event sourceEvent, LiveDataContainer container, PlayReason reason)
		{
			if (IsDisposed)
				return;

			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug("Behaviors performed on scheduled region \"" + ScheduledRegion + "\". There is/are " + behaviors.Count() + " associated behaviors.");
			}

			// All performers are created before any of them runs. A factory that returns null for
			// a behaviour simply skips that behaviour.
			List<InteractionPerformer> performers = new List<InteractionPerformer>(behaviors.Count());
			InteractionPerformerFactory performerFactory = PlaylistPlayer.PlaylistPlayerService.PerformerFactory;

			foreach (InteractiveClickBehavior behavior in behaviors)
			{
				InteractionPerformer performer = performerFactory.CreatePerformer(this, behavior, container, reason);
				if (performer != null)
				{
					performer.SourceEvent = sourceEvent;
					performers.Add(performer);
				}
			}

			foreach (InteractionPerformer performer in performers)
				ExecutePerformer(performer);
		}

		void ExecutePerformer(InteractionPerformer performer)
		{
			// Handlers are attached before Perform, so a performer that finishes synchronously is
			// still disposed. Either outcome disposes it exactly once through DisposePerformer.
			performer.Error += Performer_Error;
			performer.Finished += Performer_Finished;

			OnPerformerExecute(FieldEventArgs.Create(performer));
			performer.Perform();
		}

		/// <summary>
		/// Occurs immediately before a performer executes.
		/// </summary>
		public event EventHandler<FieldEventArgs<InteractionPerformer>> PerformerExecute;
		protected virtual void OnPerformerExecute(FieldEventArgs<InteractionPerformer> e)
			=> PerformerExecute?.Invoke(this, e);

		void Performer_Error(object sender, EventArgs e)
			=> DisposePerformer(sender as InteractionPerformer);
		void Performer_Finished(object sender, EventArgs e)
			=> DisposePerformer(sender as InteractionPerformer);

		void DisposePerformer(InteractionPerformer performer)
		{
			if (performer != null)
			{
				performer.Error -= Performer_Error;
				performer.Finished -= Performer_Finished;
				performer.Dispose();
			}
		}

		#endregion;

		/// <summary>
		/// Occurs when the content player's content is transferred to another RegionPlayer.
		/// </summary>
		/// <remarks>
		///		Partially implemented to support TickerDataContent. Incomplete and may not properly
		///		support all scenarios.
		/// </remarks>
		public event EventHandler<FieldEventArgs<RegionPlayer>> ContentPlayerTransferred;
		protected virtual void OnContentPlayerTransferred(FieldEventArgs<RegionPlayer> e)
			=> ContentPlayerTransferred?.Invoke(this, e);

		/// <summary>
		/// Transfer the live <see cref="ContentPlayer"/> to the specified <see cref="RegionPlayer"/>.
		/// </summary>
		/// <param name="toRegionPlayer">The other <see cref="RegionPlayer"/>.</param>
		/// <remarks>
		///		Incomplete. Currently used only to support pre-downloaded TickerData.
		/// </remarks>
		internal void TransferContentPlayer(RegionPlayer toRegionPlayer)
		{
			// This does nothing when the active set has no content player to give up.
			var cp = ActiveSetPlayer.RemoveContentPlayer();
			if (cp != null)
			{
				toRegionPlayer.ActiveSetPlayer.SetContentPlayer(cp);
				OnContentPlayerTransferred(new FieldEventArgs<RegionPlayer>(toRegionPlayer));
			}
		}

		/// <summary>
		///		Occurs when the root content set has ended. At this point a template player that
		///		 has multiple playlists (and therefore regions) should prepare to switch to the
		///		 next playlist.
		/// </summary>
		public event EventHandler<ContentSetEndedEventArgs> RootSetEnded;

		protected virtual void OnRootSetEnded(ContentSetEndedEventArgs e)
			=> RootSetEnded?.Invoke(this, e);

		private void RaiseCategoryStop(ContentSetPlayer contentSetPlayer,
			DataModel.ScheduledContent sc, ContentSetPlayerSetEndReason reason)
		{
			// A stop event is raised at most once per set player. The flag guards the paths
			// through SetEnded, ContentSetStop and teardown, which can each report the same set.
			if (!contentSetPlayer.HasRaisedStopEvent)
			{
				OnCategoryStop(new ContentSetStopEventArgs(reason, sc, contentSetPlayer.TransactionId,
					contentSetPlayer.TransactionGuid));

				contentSetPlayer.HasRaisedStopEvent = true;
			}
		}

		internal bool ExecuteScript(ScriptStatement statement)
			=> new RegionPlayerScriptHandler(this).Execute(statement);

		internal bool PlayContentFromScript(string contentName, string contentArgumentText)
		{
			QueryContainer arguments = string.IsNullOrEmpty(contentArgumentText)
				? null : QueryContainer.FromString(contentArgumentText);

			return PlayScheduledContent(contentName, arguments, null /*sourceEvent*/);
		}

		public event EventHandler<ScriptEventArgs> ScriptRequested;

		protected virtual void OnScriptRequested(ScriptEventArgs e)
			=> ScriptRequested?.Invoke(this, e);

		internal bool RaiseScriptRequested(ScriptStatement statement)
		{
			ScriptEventArgs e = new ScriptEventArgs(statement);

			OnScriptRequested(e);

			return e.DidInvoke;
		}

		public void Advance(bool canWrap)
		{
			// Without wrapping, a non-sequence region stops at its end. Enumerating the stack top
			// first means LastOrDefault() is the root, so the check holds only when the root
			// itself is active and at its last candidate.
			if (!canWrap &&
				!IsSequencePlayer &&
				_contentSetPlayers.LastOrDefault() == ActiveSetPlayer &&
				ActiveSetPlayer.AtLastCandidate)
			{
				return;
			}

			ActiveSetPlayer.Advance();
		}

		public void Rewind(bool canWrap)
		{
			// FirstOrDefault() on the stack is the top entry, which is always ActiveSetPlayer. The
			// guard therefore depends only on whether the active set is at its first candidate.
			if (!canWrap &&
				_contentSetPlayers.FirstOrDefault() == ActiveSetPlayer &&
				ActiveSetPlayer.AtFirstCandidate)
			{
				return;
			}

			ActiveSetPlayer.Rewind();
		}

		private void AssertActiveContentSetPlayer(object sender, string message)
		{
			if (sender != ActiveSetPlayer)
				throw new InvalidOperationException(message);
		}

		/// <summary>
		///	Invoked when a child content set player (one we resolve to at play-time) has
		///	determined that it no longer has any more candidates to play.
		/// </summary>
		private void HandleSetEnded(ContentSetPlayer player, ContentSetEndedEventArgs e)
		{
			if (IsDisposed)
				return;

			if (player != ActiveSetPlayer)
			{
				Logging.Logger.Warn(this + ": SetEnded event received from inactive set player. Ignoring.");
				return;
			}

			// Stop triggers run before the set is popped, so they still see the ending set's
			// source event.
			InvokeStopTriggers(player);

			bool atRoot;

			// Ending the root never pops it: the stack always keeps at least the root. Only
			// NoCandidates marks the region as stalled, and ResumeIfStallTimeoutExpired uses that
			// time.
			if (player == _rootSetPlayer)
			{
				// This region's candidate list is exhausted. The UI will let
				//	the script decide whether to restart the list.
				atRoot = true;

				if (e.EndReason == ContentSetPlayerSetEndReason.NoCandidates)
				{
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("Currently no candidates to play for region \"" + ScheduledRegion + "\". Stalling.");
					}

					_whenStalled = Context.TimeSource.UtcNow;
				}
			}
			else
			{
				// A child content set player has declared itself dead.
				ContentSetPlayer poppedPlayer = _contentSetPlayers.Pop();
				var cfPlayer = poppedPlayer as ContentFeedPlayer;
				if (cfPlayer != null)
				{
					if (e.EndReason == ContentSetPlayerSetEndReason.NoCandidates)
					{
						ContentPlayer.RegisterFatalError(cfPlayer.ScheduledContent.Content,
							"Content Feed \"" + cfPlayer.ScheduledContent + "\" retrieved no candidates.", null);
					}
				}
				else
				{
					var catPlayer =	poppedPlayer as CategoryPlayer;
					if (catPlayer != null)
					{
						if (e.EndReason == ContentSetPlayerSetEndReason.NoCandidates)
						{
							ContentPlayer.RegisterFatalError(catPlayer.ScheduledCategory.Content,
								"Category \"" + catPlayer.ScheduledCategory.Content + "\" retrieved no candidates.", null);
						}
					}
				}

				RaiseSetPlayerStopEvent(e.EndReason, poppedPlayer);
				DisposeContentSetPlayer(poppedPlayer, disposing: true);

				atRoot = false;
			}

			if (atRoot)
			{
				// Let subscribers deal with this (script will usually end region):
				OnRootSetEnded(e);
			}
			else
			{
				if (e.GoForward)
					Play();
				else
					Rewind(true);
			}
		}

		/// <summary>
		/// Invoked if an actively playing <see cref="ContentSetPlayer"/> has reached the end of its candidate list.
		/// </summary>
		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_SetEnded(object sender, ContentSetEndedEventArgs e)
			=> HandleSetEnded(sender as ContentSetPlayer, e);

		private void InvokeStopTriggers(ContentSetPlayer setPlayer)
		{
			IEnumerable<InteractiveClickBehavior> behaviors
				= setPlayer.ApplicableStopTriggers.Select(trigger => trigger.Behavior);
			PerformBehaviors(behaviors, setPlayer.SourceEvent, Container, PlayReason.FromStopTrigger());
		}

		/// <summary>
		/// General knowledge that the active ContentPlayer is about to play.
		/// </summary>
		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_PlayerBeforeStart(object sender, ContentSetPlayerStartEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "PlayerBeforeStart event received from inactive set player.");
			OnContentPlayerBeforeStart(new RegionPlayerStartEventArgs(this, e));
		}

		/// <summary>
		///	The ContentPlayer is about to show itself.
		/// </summary>
		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_PlayerStarting(object sender, ContentSetPlayerStartEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "PlayerStarting event received from inactive set player.");
			OnContentPlayerStarting(new RegionPlayerStartEventArgs(this, e));
		}

		/// <summary>
		///	The ContentPlayer has finished showing itself.
		/// </summary>
		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_PlayerAfterStart(object sender, ContentSetPlayerStartEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "PlayerAfterStart event received from inactive set player.");
			OnContentPlayerAfterStart(new RegionPlayerStartEventArgs(this, e));
		}

		/// <summary>
		/// Occurs before a ContentPlayer starts playing.
		/// </summary>
		public event EventHandler<RegionPlayerStartEventArgs> ContentPlayerBeforeStart;

		protected virtual void OnContentPlayerBeforeStart(RegionPlayerStartEventArgs e)
			=> ContentPlayerBeforeStart?.Invoke(this, e);

		/// <summary>
		/// Occurs just when the ContentPlayer starts playing.
		/// </summary>
		public event EventHandler<RegionPlayerStartEventArgs> ContentPlayerStarting;

		protected virtual void OnContentPlayerStarting(RegionPlayerStartEventArgs e)
			=> ContentPlayerStarting?.Invoke(this, e);

		/// <summary>
		/// Occurs just after the ContentPlayer starts playing.
		/// </summary>
		public event EventHandler<RegionPlayerStartEventArgs> ContentPlayerAfterStart;

		protected virtual void OnContentPlayerAfterStart(RegionPlayerStartEventArgs e)
			=> ContentPlayerAfterStart?.Invoke(this, e);

		/// <summary>
		/// Handles transition out.
		/// </summary>
		private void ContentSetPlayer_PlayerTransitioningOut(object sender, ContentSetPlayerTransitionOutEventArgs e)
			=> OnContentPlayerTransitioningOut(new RegionPlayerTransitionOutEventArgs(this, e));

		/// <summary>
		/// Occurs when a <see cref="ContentPlayer"/> is about to transition out.
		/// </summary>
		public event EventHandler<RegionPlayerTransitionOutEventArgs> ContentPlayerTransitioningOut;

		protected virtual void OnContentPlayerTransitioningOut(RegionPlayerTransitionOutEventArgs e)
			=> ContentPlayerTransitioningOut?.Invoke(this, e);

		/// <summary>
		/// Occurs when the ContentPlayer is told to Stop.
		/// </summary>
		public event EventHandler<RegionPlayerStopEventArgs> ContentPlayerStopping;

		protected virtual void OnContentPlayerStopping(RegionPlayerStopEventArgs e)
			=> ContentPlayerStopping?.Invoke(this, e);

		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_PlayerStopping(object sender, ContentSetPlayerStopEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "PlayerStopping event received from inactive set player.");

			if (Logging.IsDebugEnabled && e.PlayerArgs != null)
			{
				Logging.Logger.Debug("Region player for region \"" + ScheduledRegion.Name
					+ "\" received Stopping event for \"" + e.PlayerArgs.ContentPlayer.Content
						+ "\" at " + e.PlayerArgs.EndTime);
			}

			OnContentPlayerStopping(new RegionPlayerStopEventArgs(this, e));
		}

		/// <summary>
		/// Occurs when a ContentPlayer has stopped.
		/// </summary>
		public event EventHandler<RegionPlayerStopEventArgs> ContentPlayerStopped;

		protected virtual void OnContentPlayerStopped(RegionPlayerStopEventArgs e)
			=> ContentPlayerStopped?.Invoke(this, e);

		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_PlayerStopped(object sender, ContentSetPlayerStopEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "PlayerStopped event received from inactive set player.");

			if (Logging.IsDebugEnabled && e.PlayerArgs != null)
			{
				Logging.Logger.Debug("Region player for region \"" + ScheduledRegion.Name
					+ "\" received Stopped event for \"" + e.PlayerArgs.ContentPlayer.Content
					+ "\" at " + e.PlayerArgs.EndTime);
			}

			ScheduledContent scheduledContentToPlay = null;
			TimeSpan duration = TimeSpan.Zero;
			if (e.PlayerArgs?.ContentPlayer?.ScheduledContent?.HasAbsoluteSchedule == true)
			{
				(scheduledContentToPlay, duration) = FindAbsoluteScheduleInRegion(null);
			}

			if (scheduledContentToPlay != null)
			{
				Logging.Logger.Debug($"Playing specific content {scheduledContentToPlay.Content.Name} for {duration} duration.");

				// This tells the stopping set player whether the replacement is a feed, which will
				// push its own set player.
				e.PlayerArgs.Result.AbsoluteScheduledContentFeedPlayed = scheduledContentToPlay.Content is ContentFeedContent;
				var player = ActiveSetPlayer;
				player.PlaySpecificContent(scheduledContentToPlay.Content, scheduledContentToPlay, null, duration);
				return;
			}

			OnContentPlayerStopped(new RegionPlayerStopEventArgs(this, e));
		}

		/// <summary>
		/// Occurs when a ContentPlayer has been declared "unable to play" by a <see cref="TimeoutStrategy"/> it's using.
		/// </summary>
		public event EventHandler<UnableToPlayEventArgs> ContentPlayerUnableToPlay;

		protected virtual void OnContentPlayerUnableToPlay(UnableToPlayEventArgs e)
			=> ContentPlayerUnableToPlay?.Invoke(this, e);

		/// <summary>
		/// Occurs when one of the sets that may be in play has "stopped."
		/// </summary>
		public event EventHandler<ContentSetStopEventArgs> CategoryStop;

		/// <summary>
		/// Implements the notification event. Should only be called by RegionPlayer.
		/// </summary>
		protected virtual void OnCategoryStop(ContentSetStopEventArgs e)
		{
			if (IsDisposed)
				return;

			CategoryStop?.Invoke(this, e);
		}

		internal event EventHandler<ContentSetStartEventArgs> CategoryStart;

		private protected virtual void OnCategoryStart(ContentSetStartEventArgs e)
			=> CategoryStart?.Invoke(this, e);

		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_ContentSetPlayed(object sender, ContentSetPlayEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "ContentSetPlayed event received from inactive set player.");

			_whenStalled = null;

			ContentSetPlayer newPlayer;
			var categoryArgs = e as CategoryPlayEventArgs;
			// Each played category, feed or mixer becomes a new set player pushed on top of the
			// stack. Categories never wrap. A positive duration caps a feed or mixer, and zero or
			// negative leaves its own timing.
			if (categoryArgs != null)
			{
				newPlayer = new CategoryPlayer(categoryArgs.ScheduledCategory,
						this, this, TemplatePlayer.Context, PlayConditionEvaluator)
				{
					CanWrap = false
				};
			}
			else
			{
				var contentFeedArgs = e as ContentFeedPlayEventArgs;
				if (contentFeedArgs != null)
				{
					var contentFeedPlayer = CreateContentFeedPlayer(
						contentFeedArgs.ScheduledContent, contentFeedArgs.ContentFeed);

					if (contentFeedArgs.Duration > TimeSpan.Zero)
						contentFeedPlayer.OverridingContentDuration = contentFeedArgs.Duration;

					newPlayer = contentFeedPlayer;
				}
				else
				{
					var mixerArgs = e as MixerPlayEventArgs;
					if (mixerArgs != null)
					{
						var mixerPlayer = CreateMixerPlayer(mixerArgs.ScheduledContent, mixerArgs.Mixer);

						if (mixerArgs.Duration > TimeSpan.Zero)
							mixerPlayer.OverridingContentDuration = mixerArgs.Duration;

						newPlayer = mixerPlayer;
					}
					else
					{
						Logging.Logger.Error($"{nameof(RegionPlayer)}.{nameof(RegionPlayer.ContentSetPlayer_ContentSetPlayed)}: Unexpected EventArgs type {e.GetType()}. Ignoring.");
						return;
					}
				}
			}

			// The new player must be pushed before Play or Rewind, because both act on
			// ActiveSetPlayer.
			InitializeContentSetPlayer(newPlayer);

			e.Handled = true;

			if (e.Rewind)
			{
				Rewind(true);
			}
			else
			{
				// The absolute schedule was already checked before the set was entered, so it is
				// skipped here to avoid replacing the set that has just been pushed.
				Play(checkAbsoluteSchedule: false);
			}
		}

		private ContentFeedPlayer CreateContentFeedPlayer(DataModel.ScheduledContent sc, ContentFeedContent cfc)
		{
			IContentFeedCreator cfCreator = new DirectContentFeedCreator(cfc);
			ILiveDataRetrieverFactory factory = CreateLiveDataRetrieverFactory(ignoreErrors: false);
			return new ContentFeedPlayer(sc, cfCreator, factory, this, this, Context, ActiveSetPlayer, new PlaylistPlayerResourceLoader(Context));
		}

		private ContentFeedPlayer CreateMixerPlayer(DataModel.ScheduledContent sc, MixerContent mixer)
		{
			IContentFeedCreator cfCreator = new MixerContentFeedCreator(mixer);
			ILiveDataRetrieverFactory factory = CreateLiveDataRetrieverFactory(ignoreErrors: true);
			return new ContentFeedPlayer(sc, cfCreator, factory, this, this, Context, ActiveSetPlayer, new PlaylistPlayerResourceLoader(Context));
		}

		private ILiveDataRetrieverFactory CreateLiveDataRetrieverFactory(bool ignoreErrors)
		{
			return Settings.DownloadService.CreateLiveDataService(ignoreErrors);
		}

		/// <summary>
		/// The ContentPlayer of one of the set players has changed. Rethrow event. This happens
		///		every time a set player switches to a different ContentPlayer.
		/// </summary>
		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_ContentPlayerChanged(object sender, FieldEventArgs<ContentPlayer> e)
		{
			AssertActiveContentSetPlayer(sender, "ContentPlayerChanged event received from inactive set player.");

			_whenStalled = null;
			OnContentPlayerChanged(e);
		}

		public event EventHandler<FieldEventArgs<ContentPlayer>> ContentPlayerChanged;

		protected virtual void OnContentPlayerChanged(FieldEventArgs<ContentPlayer> e)
			=> ContentPlayerChanged?.Invoke(this, e);

		private void ContentSetPlayer_UserInputRequested(object sender, UserInputEventArgs e)
		{
			if (sender != ActiveSetPlayer)
			{
				Logging.Logger.Warn("User input requested from inactive set player. Ignoring.");
				return;
			}

			if (e.Content != null)
				new ResolveVariablesVisitor(Context).DynamicVisit(e.Content);

			OnUserInputRequested(e);
		}

		private void ContentSetPlayer_UserInputAborted(object sender, UserInputEventArgs e)
		{
			if (sender != ActiveSetPlayer)
			{
				Logging.Logger.Warn("User-input request aborted from inactive set player. Ignoring.");
				return;
			}

			OnUserInputAborted(e);
		}

		/// <summary>
		/// Occurs when the content player needs specified input from the user.
		/// </summary>
		public event EventHandler<UserInputEventArgs> UserInputRequested;

		protected virtual void OnUserInputRequested(UserInputEventArgs e)
			=> UserInputRequested?.Invoke(this, e);

		public event EventHandler<UserInputEventArgs> UserInputAborted;

		protected virtual void OnUserInputAborted(UserInputEventArgs e)
			=> UserInputAborted?.Invoke(this, e);

		private void ContentSetPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
			=> OnRuntimeError(e);

		public event EventHandler<RuntimeErrorEventArgs> RuntimeError;

		protected virtual void OnRuntimeError(RuntimeErrorEventArgs e)
			=> RuntimeError?.Invoke(this, e);

		/// <summary>
		/// A script command has been called to indicate the script author (a user) no
		///		longer wants to respond to savvy prompts.
		/// </summary>
		public void CancelUserInput()
			=> ActiveSetPlayer.CancelUserInput();

		public void SubmitUserInput(string value)
		{
			// A null submission is stored as an empty string. The variable is set before the set
			// player is told, so the variable triggers it starts already see the value.
			if (value == null)
				value = String.Empty;

			if (Context != null)
				Context.SetRuntimeVariable(Channel.SystemVariableNameUserInput, value);

			ActiveSetPlayer.HandleUserInputSubmitted();
		}

		public void RegisterUserInputActivity()
			=> ActiveSetPlayer.RegisterUserInputActivity();

		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_AfterStart(object sender, ContentSetPlayerAfterStartEventArgs e)
		{
			PerformBehaviors(e.PlayBehaviors, e.SourceEvent, Container, PlayReason.FromPlayTrigger());
		}

		private void ContentSetPlayer_ContentFeedPlayerUnableToPlay(object sender, global::Signage.ContentSets.ContentSetPlayerUnableToPlayEventArgs e)
		{
			// The feed player that could not play is on top of the stack. It is stopped, popped
			// and disposed here without running its stop triggers or raising a category stop.
			// Alternate content is filled in only when the scheduled content has no schedule in
			// effect.
			ContentSetPlayer player = _contentSetPlayers.Peek();
			player.Stop(ContentPlayerStopReason.SpecificPlayRequested);
			_contentSetPlayers.Pop();
			DisposeContentSetPlayer(player, disposing: true);

			// The alternate properties are written into e after the feed player has been removed.
			// Whoever raised the event reads them from e once this handler returns.
			if (!RegionInterruptionHandler.ScheduleIsInEffect(e.ContentPlayerArgs.ScheduledContent, int.MaxValue))
			{
				SetAlternateContentProperties(e);
			}
		}

		/// <summary>
		/// Before playing a new <see cref="ScheduledContent"/>, it may be necessary to
		/// check if the currently playing schedule has started overlapping with some
		/// other schedule that has an absolute schedule and therefore has priority.
		/// </summary>
		/// <param name="sender">
		/// Raises the event. In this case <see cref="ContentSetPlayer"/>.
		/// </param>
		/// <param name="e">
		/// Additional event information.
		/// </param>
		private void ContentSetPlayer_NeedAbsoluteScheduleCheck(object sender, ContentSetPlayerNeedAbsoluteScheduleCheck e)
		{
			var (scheduledContent, duration) = FindAbsoluteScheduleInRegion(e.ActiveScheduledContent);

			e.ScheduledContentToPlay = scheduledContent;
			e.Duration = duration;
		}

		private void ContentSetPlayer_PlayerUnableToPlay(object sender, ContentSetPlayerUnableToPlayEventArgs e)
		{
			AssertActiveContentSetPlayer(sender, "UnableToPlay event received from inactive set player.");

			SetAlternateContentProperties(e);
			OnContentPlayerUnableToPlay(e.ContentPlayerArgs);
		}

		private void SetAlternateContentProperties(ContentSetPlayerUnableToPlayEventArgs e)
		{
			var uniqueIdProvider = e.ContentPlayerArgs.Content as IAlternateContentProvider;
			if (uniqueIdProvider == null)
				return;

			// Non-fatal failures use the alternate content and fatal ones use the fallback.
			// Alternate content that is missing or in time-out leaves e unchanged.
			string uniqueId = !e.ContentPlayerArgs.IsFatal
				? uniqueIdProvider.AlternateContentUniqueId : uniqueIdProvider.FallbackContentUniqueId;

			bool forward = !e.ContentPlayerArgs.IsFatal
				? uniqueIdProvider.ForwardPlayBehaviors : uniqueIdProvider.ForwardFallbackPlayBehaviors;

			if (!Forms.IsNullOrEmptyGuid(uniqueId))
			{
				Guid altGuid = new Guid(uniqueId);

				Content altContent = TemplatePlayer.Context.DataHelper.FindContent(altGuid);

				// If the alternate content exists and isn't in time-out...
				if (altContent != null && !ContentPlayer.IsContentInTimeOut(altContent, Context))
				{
					e.AlternateContent = altContent;
					e.AlternatePlayBehaviors = forward ? e.ContentPlayerArgs.PlayBehaviors : null;

					if (ScheduledRegion != null)
					{
						// See if there is an associated ScheduledContent for the content. We need this to
						//	present the alternate content correctly, but we may not have one.
						ScheduledContent altScheduledContent = FindScheduledContent(
							sc => ScheduledContentByGuidPredicate(sc, altGuid), out _);

						e.AlternateScheduledContent = altScheduledContent;
					}
				}
			}
		}

		/// <summary>
		///	Returns the transaction GUID of the parent set, if it exists.
		///	<p />
		/// If, for example, we are in a category, then the category is 1 because the root
		///	content set was pushed on the stack when the region player was constructed. So if
		///	there are two items on the stack (the root and a category) then we return the
		///	C1/TransactionGuid of the category.
		/// </summary>
		public Guid ParentContentSetTransactionGuid
		{
			get
			{
				Guid transactionGuid = Guid.Empty;

				// The stack enumerates top first. With three entries (root, category, feed),
				// ElementAt(1) is the category, which is the parent of the active feed. With only
				// two entries the result stays Guid.Empty, because the parent there is the root.
				if (!IsRootSetActive && _contentSetPlayers.Count > 2)
					transactionGuid = _contentSetPlayers.ElementAt(1).TransactionGuid;

				return transactionGuid;
			}
		}

		/// <summary>
		/// Gets the content player.
		///	<p />
		///	This property indirectly allows access to the data model object it wraps. It is
		/// public because the user interface needs to have access to the underlying content
		/// model so it can present user interface to the template author.
		/// </summary>
		/// <value>Never <c>null</c>.</value>
		public ContentPlayer ActiveContentPlayer
			=> ActiveSetPlayer.ActiveContentPlayer;

		/// <summary>
		/// Gets the underlying content of the content player that we're playing.
		/// </summary>
		public Content ActiveContent
			=> ActiveSetPlayer.ActiveContent;

		/// <summary>
		/// Gets a value indicating if this (region) player is at the first candidate.
		/// </summary>
		///	<remarks>
		///	If any child content-set player is <b>not</b> at its first candidate, then we
		///	 could say that this region itself is also not at its first candidate.
		///	</remarks>
		///	<value>
		///	<c>true</c> if at first candidate; <c>false</c> if at a different candidate (not the first).
		///	</value>
		internal bool AtFirstCandidate
		{
			get
			{
				bool atFirst = true;

				foreach (ContentSetPlayer csp in _contentSetPlayers)
				{
					if (!csp.AtFirstCandidate)
					{
						atFirst = false;
						break;
					}
				}

				return atFirst;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the content player for this region is at the last candidate.
		/// </summary>
		///	<remarks>
		///	If any child content-set player is <b>not</b> at its last candidate, then we
		///	 could say that this region itself is also not at its last candidate.
		///	</remarks>
		///	<returns>
		///	<c>true</c> if at last candidate; <c>false</c> if at a different candidate (not the last).
		///	</returns>
		internal bool AtLastCandidate
		{
			get
			{
				bool atLast = true;

				// The stack enumerates from the top (the innermost set) down to the root.
				// Reverse() walks from the root outward, so for nested sets the outermost one that
				// is not at its last candidate decides the answer first. Any single one yields
				// false either way.
				foreach (ContentSetPlayer csp in _contentSetPlayers.Reverse())
				{
					if (!csp.AtLastCandidate)
					{
						atLast = false;
						break;
					}
				}

				return atLast;
			}
		}

		// Storage for the background Flash document, if this is a Flash player.
		// Must assign via SetBackgroundFlash so that the reference count is properly updated.
		CachedDocument _backgroundFlash;

		public bool CanUseFlashAsBackground
		{
			get;
			set;
		}

		public void RetrieveBackgroundAsync()
		{
			if (ScheduledRegion == null)
				return;

			var region = ScheduledRegion.Region;
			if (region == null)
				return;

			RetrieveBackgroundAsync(region.BackgroundUrl);
		}

		private void RetrieveBackgroundAsync(DynamicUrl bgUrl)
		{
			// If the dynamic URL is valid...
			if (DynamicUrlUtil.CanDownload(bgUrl, Context))
			{
				// If the URL points at a SWF file...
				if (ContentManager.Util.IO.IsFlashFile(bgUrl.Path))
				{
					// Flash backgrounds are skipped entirely when the player does not allow them.
					// Other media are requested at the region's runtime size, truncated to whole
					// pixels.
					if (!CanUseFlashAsBackground)
					{
						Logging.Logger.Warn("Flash backgrounds are not supported in this player.");
						return;
					}

					Settings.DownloadService.RequestCachedDocument(bgUrl, Context, StrategyInfo.File)
						.RetrieveOnceAsync(BackgroundFlashRetrieved);
				}
				else
				{
					var p = new SizeI((int)RuntimeProperties.Width, (int)RuntimeProperties.Height);

					Settings.DownloadService.RequestCachedDocument(bgUrl, Context, StrategyInfo.AnyWithSize(p))
						.RetrieveOnceAsync(BackgroundMediaRetrieved);
				}
			}
		}

		private void SetBackgroundFlash(CachedDocument backgroundFlash)
		{
			// The new document is stored before the old one is released, so listeners never read a
			// path that has been released. Assigning the same document does nothing, which avoids
			// a double release.
			if (_backgroundFlash == backgroundFlash)
				return;

			// Save old, set new, release old
			CachedDocument old = _backgroundFlash;
			_backgroundFlash = backgroundFlash;
			if (old != null)
				old.Release();

			InvokePropertyChanged(BackgroundFlashPathPropertyName);
		}
		/// <summary>
		/// Gets the file that holds the background Flash (if there is one). Used only for Flash-based players.
		/// </summary>
		/// <value>
		/// Never <c>empty</c>. Either a path or <c>null</c>.
		/// </value>
		public string BackgroundFlashPath => _backgroundFlash?.LocalPath;

		private void BackgroundFlashRetrieved(CachedDocument cachedDoc, Exception error)
		{
			if (IsDisposed)
				return;

			if (cachedDoc.HasContent)
				BackgroundFlashRetrieved(cachedDoc);
			else
				Logging.Logger.Error("Error downloading region background Flash.", error);
		}

		private void BackgroundFlashRetrieved(CachedDocument cachedFile)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action<CachedDocument>(BackgroundFlashRetrieved), cachedFile);
				return;
			}
			SetBackgroundFlash(cachedFile);
		}

		public CachedDocument BackgroundImage
		{
			get => _backgroundImage;

            private set
			{
				if (value == _backgroundImage)
					return;
				var old = _backgroundImage;
				_backgroundImage = value;
				if (old != null)
					old.Release();

				InvokePropertyChanged(BackgroundImagePropertyName);
			}
		}
		CachedDocument _backgroundImage;

		public int BackgroundMediaPlayCount { get; private set; }

		private void BackgroundMediaRetrieved(CachedDocument cachedMedia, Exception error)
		{
			if (IsDisposed)
				return;

			if (cachedMedia.HasContent == false)
			{
				Logging.Logger.Error($"RegionPlayer: Error retrieving background media at \"{cachedMedia.DynamicUrl}\".", error);
				return;
			}

			// invoke on UI thread
			if (InvokeRequired)
				BeginInvoke(new Action<CachedDocument>(this.HandleBackgroundMediaRetrieved), cachedMedia);
			else
				HandleBackgroundMediaRetrieved(cachedMedia);
		}

		private void HandleBackgroundMediaRetrieved(CachedDocument cachedMedia)
		{
			// A content-strategy result is a reference to content. Its loop count and frame rate
			// are read from the URL, then the referenced content's own URL is fetched again. Only
			// a direct media result becomes the background image.
			if (cachedMedia?.HasContent == true && cachedMedia.Strategy is ContentStrategy strategy)
			{
				Content content = strategy.RefedContent;

				ImageSequenceDecoder decoder = new ImageSequenceDecoder(Context);
				var lc = decoder.LoopCountFromUrl(cachedMedia.DynamicUrl);

				// Loop count and frame rate keep their previous values (0 plays and 30 fps at
				// first) when the URL does not specify them.
				if (lc != null)
					BackgroundMediaPlayCount = lc.Value;

				var fps = decoder.FrameRateFromUrl(cachedMedia.DynamicUrl);
				if (fps != null)
					BackgroundMediaFrameRate = fps.Value;

				RetrieveBackgroundAsync(content.DynamicUrl);
			}
			else
			{
				BackgroundImage = cachedMedia;
			}
		}

		internal ScheduledContent PeekCandidate()
		{
			ScheduledContent candidate = null;

			// The search runs from the innermost set outward and returns the first set that reports a next
			// candidate. It returns null when none does.
			foreach (ContentSetPlayer setPlayer in _contentSetPlayers)
			{
				candidate = setPlayer.PeekCandidate();
				if (candidate != null)
					break;
			}

			return candidate;
		}

		/// <summary>
		///	Instructs this region player to start playing.
		///	<p />
		///	<strong>Pre-condition:</strong> RegionPlayer must have an underlying playlist and
		///	 should have its set players initialized.
		/// </summary>
		/// <param name="checkAbsoluteSchedule">
		/// Whether to look for absolutely scheduled content that should play instead.
		///	</param>
		internal void Play(bool checkAbsoluteSchedule = true)
		{
			// Any explicit play clears the stall, so the stall timeout applies only while the
			// region is idle.
			_whenStalled = null;
			ContentSetPlayer activeSetPlayer = ActiveSetPlayer;

			if (Logging.IsDebugEnabled)
			{
				string t = activeSetPlayer.ActiveScheduledContent == null
						? "no scheduled content"
						: "the scheduled content \"" + activeSetPlayer.ActiveScheduledContent + "\"";

				Logging.Logger.Debug("Got play message for region player for scheduled region \"" + ScheduledRegion + "\". The player has " + t + ".");
			}

			ScheduledContent scheduledContentToPlay = null;
			TimeSpan duration = TimeSpan.Zero;

			// If we've been asked to check for absolutely scheduled content to play,
			// look for one that's in effect in this region.
			if (checkAbsoluteSchedule)
			{
				// A feed player's own scheduled content takes precedence over its active content
				// player's. This lets the absolute-schedule check compare against the feed as a
				// whole.
				var scheduledContent = (ActiveSetPlayer as ContentFeedPlayer)?.ScheduledContent
					?? ActiveContentPlayer?.ScheduledContent;

				(scheduledContentToPlay, duration) = FindAbsoluteScheduleInRegion(scheduledContent);
			}

			if (scheduledContentToPlay != null)
				activeSetPlayer.PlaySpecificContent(scheduledContentToPlay.Content, scheduledContentToPlay, null, duration);
			else
				activeSetPlayer.Play();
		}

		private ScheduledContent FindScheduledContent(Predicate<ScheduledContent> predicate, out ContentSetPlayer owningPlayer)
		{
			ScheduledContent result = null;
			ContentSetPlayer scPlayer = null;

			IterateScheduledContent((sc, player) =>
			{
				bool continueSearching = !predicate(sc);
				if (!continueSearching)
				{
					result = sc;
					scPlayer = player;
				}

				return continueSearching;
			});

			owningPlayer = scPlayer;
			return result;
		}

		private static bool ScheduledContentByGuidPredicate(ScheduledContent sc, Guid scheduledContentId)
			=> sc.ContentUniqueId == scheduledContentId || sc.UniqueId == scheduledContentId;

		private static bool ScheduledContentByNamePredicate(ScheduledContent sc, string contentName)
			=> String.Equals(sc.Name, contentName, StringComparison.InvariantCultureIgnoreCase);

		private static bool ScheduledContentByContentPredicate(ScheduledContent sc, Content content)
			=> sc.Content == content;

		private bool IterateScheduledContent(Func<ScheduledContent, ContentSetPlayer, bool> callback)
		{
			bool continueSearching = true;

			CategoryPlayer lastPlayer = null;
			// Walks from the root outward. When a nested level is searched, the category that the
			// previous (outer) CategoryPlayer was playing is passed along. The callback returns
			// false to stop the search, and that false is returned from here.
			foreach (ContentSetPlayer player in _contentSetPlayers.Reverse())
			{
				ScheduledCategory scCat = lastPlayer?.ScheduledCategory;
				continueSearching = player.IterateScheduledContent(scCat, callback);
				if (!continueSearching)
					break;

				lastPlayer = player as CategoryPlayer;
			}

			return continueSearching;
		}

		public bool PlayScheduledContent(QueryContainer arguments, bool doPush, Event sourceEvent, Predicate<ScheduledContent> predicate)
		{
			var findResult = FindScheduledContent(predicate, out var owningSetPlayer);
			return findResult != null && PlayOrSendMessage(findResult, owningSetPlayer, arguments, doPush, sourceEvent);
		}

		public IScheduledAny ScheduledItem => ScheduledRegion;

		public bool PlayScheduledContent(Predicate<IScheduledContent> predicate)
			=> PlayScheduledContent(null, false, null, predicate);

		internal bool PlayScheduledContent(string contentName, QueryContainer arguments, Event sourceEvent)
		{
			bool playResult = PlayScheduledContent(arguments, false, sourceEvent,
				sc => String.Equals(sc.Name, contentName, StringComparison.InvariantCultureIgnoreCase));

			if (!playResult)
				Logging.Logger.Error(this + ": no scheduled content was found matching the content name \"" + contentName + "\".");

			return playResult;
		}

		internal bool PlayScheduledContent(ContentAddress address, QueryContainer arguments,
			bool doPush, Event sourceEvent)
		{
			if (string.IsNullOrWhiteSpace(address.ContentId))
			{
				Logging.Logger.Error(this + ": empty address ID sent to PlayScheduledContent.");
				return false;
			}

			// Navigation keywords are checked after the empty check but before Guid parsing, so a
			// keyword address never has to be a GUID.
			if (address.IsAdvance)
			{
				Advance(true);
				return true;
			}

			if (address.IsRewind)
			{
				Rewind(true);
				return true;
			}

			if (address.IsStartRegion)
			{
				StartRegion();
				return true;
			}

			if (address.IsEndRegion)
			{
				EndRegion();
				return true;
			}

			if (!Guid.TryParse(address.ContentId, out Guid g))
			{
				Logging.Logger.Error(this + ": could not parse content ID \"" + address.ContentId + "\".");
				return false;
			}

			return PlayScheduledContent(g, arguments, doPush, sourceEvent);
		}

		internal bool PlayScheduledContent(Guid scheduledContentId, QueryContainer arguments,
			bool doPush, Event sourceEvent)
		{
			bool playResult = PlayScheduledContent(arguments, doPush, sourceEvent,
				sc => ScheduledContentByGuidPredicate(sc, scheduledContentId));

			if (!playResult)
				Logging.Logger.Error(this + ": no scheduled content was found matching the content ID \"" + scheduledContentId + "\".");

			return playResult;
		}

		private bool PlayOrSendMessage(ScheduledContent sc, ContentSetPlayer owningSetPlayer,
			QueryContainer arguments, bool doPush, Event sourceEvent)
		{
			if (sc == null)
				throw new ArgumentNullException("sc");

			if (owningSetPlayer == null)
				throw new ArgumentNullException("owningSetPlayer");

			// Content in time-out is refused up front, and no player state is changed.
			if (sc.Content != null && ContentPlayer.IsContentInTimeOut(sc.Content, Context, Assets.BaseAssets.GetLocationFromArguments(arguments)))
			{
				Logging.Logger.Warn($"Unable to play stalled content {sc.Content}.");
				return false;
			}

			ContentPlayer player = ActiveContentPlayer;

			// Three cases apply. If sc is already playing, it only receives the arguments as a
			// message. If sc is owned by the active set, it is pushed or played directly. If sc is
			// owned by an outer set, it is pushed, or the stack is torn down to that owner first.
			if (owningSetPlayer == ActiveSetPlayer)
			{
				// The active player already owns sc, just need to send it the message.
				if (player != null && player.ScheduledContent == sc)
				{
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug($"RegionPlayer.PlayOrSendMessage: Sending message to play region. schedContent={sc} region={this}");
					}

					player.SendMessage(arguments);
				}
				else if (doPush)
				{
					return HandleContentPushRequest(player, sc.Content, sc, arguments, sourceEvent);
				}
				else
				{
					// The owning set player has been resolved, and it's the same as the currently
					//  playing set player, yet the content is not the same. Play the content
					//  directly from it.
					owningSetPlayer.PlaySpecificContent(sc.Content, sc, arguments);
				}
			}
			else
			{
				if (doPush)
					return HandleContentPushRequest(player, sc.Content, sc, arguments, sourceEvent);

				// The owning set player has been resolved, but it's *not* the same as the currently
				//  playing set player. Tear down the stack to the owning set player and play
				//  the content from there.
				TearDownToContentSet(owningSetPlayer, ContentPlayerStopReason.SpecificPlayRequested, disposing: true);
				ActiveSetPlayer.PlaySpecificContent(sc.Content, sc, arguments);
			}

			return true;
		}

		private void ContentSetPlayer_PlayerPushRequested(object sender, PushEventArgs e)
		{
			// e.ContentPlayer should be player
			if (e.ContentPlayer == ActiveContentPlayer)
			{
				HandleContentPushRequest(e.ContentPlayer, e.Content,
					e.ScheduledContent, e.Arguments, e.SourceEvent);
			}
			else
			{
				Logging.Logger.Error("Push content request received from non-active player.");
			}
		}

		private bool HandleContentPushRequest(ContentPlayer activePlayer, Content content,
			ScheduledContent sc, QueryContainer arguments, Event sourceEvent)
		{
			// The outgoing player is paused and then stopped before the pushed set is created. If
			// that stop disposes this region, nothing is pushed and false is returned.
			if (activePlayer != null)
			{
				activePlayer.Pause();
				activePlayer.Stop(ContentPlayerStopReason.SpecificPlayRequested);
			}

			if (IsDisposed)
				return false;

			ContentSetPlayer csPlayer;

			if (sc is ScheduledCategory scc)
			{
				csPlayer = new CategoryPlayer(scc, this, this, TemplatePlayer.Context, PlayConditionEvaluator);
			}
			else if (content is ContentFeedContent cfc)
			{
				csPlayer = CreateContentFeedPlayer(sc, cfc);
			}
			else if (content is MixerContent mixer)
			{
				csPlayer = CreateMixerPlayer(sc, mixer);
			}
			else
			{
				// Plain content with no scheduled content is wrapped in a new ScheduledContent so
				// that a singleton set player can play it.
				if (sc is null)
				{
					sc = new ScheduledContent() { Content = content };
				}

				csPlayer = new ContentSingletonPlayer(sc, this, this, arguments, TemplatePlayer.Context, PlayConditionEvaluator);
			}

			csPlayer.SourceEvent = sourceEvent;
			// Pushed sets never wrap, so they end after one pass and the parent set resumes.
			csPlayer.CanWrap = false;
			InitializeContentSetPlayer(csPlayer);

			Play();

			return true;
		}

		private void ContentFeedPlayer_ScheduledContentNeeded(object sender, ScheduledContentNeededEventArgs e)
		{
			// Check this region first, then the template's other regions.
			IEnumerable<RegionPlayer> regionPlayers = Enumerable.Repeat(this, 1).Concat(
				TemplatePlayer.RegionPlayers.Except(Enumerable.Repeat(this, 1)));

			foreach (RegionPlayer regionPlayer in regionPlayers)
			{
				e.Result = regionPlayer.FindScheduledContent(
					sc => ScheduledContentByNamePredicate(sc, e.ContentName), out _);

				if (e.Result != null)
					break;
			}
		}

		/// <summary>
		/// Called if the specified <see cref="ZalvaTro.Download.Context.IPlayerContext"/> needs to resolve content represented by the argument passed in.
		/// </summary>
		/// <param name="sender">Raises the event. In this case <see cref="ContentPlayer"/>.</param>
		/// <param name="e">Content arguments.</param>
		private void ContentFeedPlayer_ContentNeeded(object sender, ContentNeededEventArgs e)
		{
			e.Result = Context.DataHelper.FindContent(e.ContentId);

			AppPlayer appPlayer;
			// Climbs through hosting app players. It looks in each host's context for the content,
			// stopping at the first match or when there is no further AppPlayer host.
			for (appPlayer = TemplatePlayer.PlaylistPlayer.ParentPlayer as AppPlayer;
				e.Result == null && appPlayer != null && appPlayer.HostPlayer != null;
				appPlayer = appPlayer.HostPlayer.PlaylistPlayer.ParentPlayer as AppPlayer)
			{
				if (appPlayer.HostPlayer != null)
				{
					e.Result = appPlayer.HostPlayer.Context.DataHelper.FindContent(e.ContentId);
				}
			}
		}

		/// <summary>
		///	A content set is starting to play for the first time.
		///	<p />
		/// This mostly affects CategoryPlayer objects since feeds don't participate in
		///	the sequence.
		/// </summary>
		private void ContentSetPlayer_ContentSetStart(object sender, EventArgs e)
		{
			if (sender is ContentFeedPlayer cfPlayer && cfPlayer.ScheduledContent != null)
			{
				OnCategoryStart(new ContentSetStartEventArgs(this, cfPlayer.FeedContent,
					cfPlayer.TransactionId, cfPlayer.TransactionGuid, cfPlayer.ScheduledContent.UniqueId));
			}
			else if (sender is CategoryPlayer catPlayer && catPlayer.ScheduledCategory != null)
			{
				OnCategoryStart(new ContentSetStartEventArgs(this, catPlayer.ScheduledCategory.Content,
					catPlayer.TransactionId, catPlayer.TransactionGuid, catPlayer.ScheduledCategory.UniqueId));
			}
		}

		/// <summary>
		///	A content set is stopping because it's considered dead.
		///	<p />
		///	<strong>Pre-condition:</strong> HandleSetEnded has been called already. Our
		///	management has cleaned up on its own.
		/// </summary>
		private void ContentSetPlayer_ContentSetStop(object sender, EventArgs e)
		{
			if (sender is ContentFeedPlayer cfPlayer)
			{
				RaiseCategoryStop(cfPlayer, cfPlayer.ScheduledContent,
					ContentSetPlayerSetEndReason.LastCandidateEnded);
			}
			else if (sender is CategoryPlayer catPlayer)
			{
				RaiseCategoryStop(catPlayer, catPlayer.ScheduledCategory,
					ContentSetPlayerSetEndReason.LastCandidateEnded);
			}
		}

		internal bool PlayContent(Content c, QueryContainer arguments, bool doPush, Event sourceEvent)
		{
			// Try to use an already existing scheduled content to master the content.
			ScheduledContent sc = FindScheduledContent(sc2 => ScheduledContentByContentPredicate(sc2, c),
															out ContentSetPlayer owningSetPlayer);

			// If there's no already existing scheduled content...
			if (sc == null)
			{
				// We have to make up a ScheduledContent.
				// Stop the current content setplayer, if there is one...
				ActiveSetPlayer.Stop(ContentPlayerStopReason.SpecificPlayRequested);

				// Play the content with a made-up scheduled content.
				return HandleContentPushRequest(ActiveContentPlayer, c, sc, arguments, sourceEvent);
			}

			// Play scheduled content matching content with the message queued or
			// pushed.
			return PlayOrSendMessage(sc, owningSetPlayer, arguments, doPush, sourceEvent);
		}


		internal void RestartSequence()
		{
			ResetSequence();
			if (!IsDisposed)
				Play();
		}

		internal void ResetSequence()
		{
			// Stopping can dispose this region through event handlers, so IsDisposed is checked
			// before the stack is touched.
			Stop(ContentPlayerStopReason.SpecificPlayRequested);

			if (IsDisposed)
				return;

			TearDownToRootContentSet(ContentPlayerStopReason.SpecificPlayRequested, disposing: true);
			ActiveSetPlayer.RestartSequence();
		}

		internal void StartRegion()
		{
			if (!this.ActiveSetPlayer.IsPlaying)
				this.RestartSequence();
		}

		internal void EndRegion()
		{
			if (ActiveSetPlayer.IsPlaying)
			{
				ResetSequence();
				// The root end is raised by hand with RegionEnded after the reset, so subscribers
				// see the region end just as if the candidates had run out.
				HandleSetEnded(_rootSetPlayer, new ContentSetEndedEventArgs(
					ContentSetPlayerSetEndReason.RegionEnded, true /*goForward*/));
			}
		}

		private void TearDownToRootContentSet(ContentPlayerStopReason reason, bool disposing)
			=> TearDownToContentSet(_rootSetPlayer, reason, disposing);

		/// <summary>
		/// Pops and stops set players until destPlayer is on top, but never below the root: the
		/// loop stops at one entry, so a destPlayer that is not on the stack tears everything down
		/// to the root and leaves it there.
		/// </summary>
		private void TearDownToContentSet(ContentSetPlayer destPlayer, ContentPlayerStopReason reason, bool disposing)
		{
			while (_contentSetPlayers.Count > 1)
			{
				if (_contentSetPlayers.Peek() == destPlayer)
					break;

				StopContentSetPlayer(reason, disposing);
			}
		}

		internal StopResult Stop(ContentPlayerStopReason reason)
		{
			StopResult result = ActiveSetPlayer.Stop(reason);

			// Stop events for the nested sets are raised only if the stop did not dispose the
			// player. The root never gets one.
			if (!result.PlayerDisposed)
			{
				// Raise events for sets that are no longer in contention to play.
				RaiseSetPlayerStopEvents(ContentSetPlayerSetEndReason.RegionEnded);
			}

			return result;
		}

		/// <summary>
		///	Raises notification events for any set players that are still in the play cycle.
		/// </summary>
		/// <param name="reason">
		/// Why the set player is ending.
		/// </param>
		internal void RaiseCategoriesStop(ContentSetPlayerSetEndReason reason
			= ContentSetPlayerSetEndReason.LastCandidateEnded)
			=> RaiseSetPlayerStopEvents(reason);

		private void RaiseSetPlayerStopEvents(ContentSetPlayerSetEndReason reason)
		{
			foreach (ContentSetPlayer csp in _contentSetPlayers)
			{
				if (csp != _rootSetPlayer)
					RaiseSetPlayerStopEvent(reason, csp);
			}
		}

		private void RaiseSetPlayerStopEvent(ContentSetPlayerSetEndReason reason, ContentSetPlayer cp)
		{
			CategoryPlayer catPlayer = cp as CategoryPlayer;
			if (catPlayer != null)
			{
				RaiseCategoryStop(catPlayer, catPlayer.ScheduledCategory, reason);
			}
			else
			{
				var cfPlayer = cp as ContentFeedPlayer;
				if (cfPlayer != null)
				{
					RaiseCategoryStop(cfPlayer, cfPlayer.ScheduledContent, reason);
				}
			}
		}

		///	<summary>
		///	Called by the owning template player while we are still playing.
		///	<p />
		///	Checks whether an interruption or an absolutely scheduled content has come due,
		///	and if so plays it.
		/// </summary>
		internal void CheckForInterruption(DateTime start, DateTime end)
		{
			if (IsDisposed)
				return;

			DataModel.ScheduledContent scheduledContentToPlay = InterruptionHandler.CheckForInterruption(ActiveContentPlayer, start, end);

			TimeSpan duration = TimeSpan.Zero;
			ContentSetPlayer setPlayer = ActiveSetPlayer;

			// Interruptions take precedence. The absolute schedule is consulted only when no
			// interruption is due, using the end of the checked window as "now".
			if (scheduledContentToPlay == null)
			{
				var scheduledContent = (setPlayer as ContentFeedPlayer)?.ScheduledContent ?? ActiveContentPlayer?.ScheduledContent;
				(scheduledContentToPlay, duration) = InterruptionHandler.FindAbsoluteScheduleInRegion(scheduledContent, end);
			}

			if (scheduledContentToPlay != null)
			{
				// If there's a duration to the play and what's active is a content feed player...
				if (duration > TimeSpan.Zero && setPlayer is ContentFeedPlayer)
				{
					// Interrupt the scheduled content feed.
					StopContentSetPlayer(ContentPlayerStopReason.SpecificPlayRequested, disposing: true);
					return;
				}
				// Otherwise...
				else
				{
					// If we're not at the top of the stack...
					if (setPlayer is ContentFeedPlayer && FindScheduledContent(
						sc => ScheduledContentByGuidPredicate(sc, scheduledContentToPlay.UniqueId), out ContentSetPlayer scPlayer) == scheduledContentToPlay)
					{
						// We need to get to the top of the stack so that we can forego the content set and play the interrupting content.
						TearDownToContentSet(scPlayer, ContentPlayerStopReason.SpecificPlayRequested, disposing: true);
					}
				}

				// Play the interrupting content.
				ActiveSetPlayer.PlaySpecificContent(scheduledContentToPlay.Content, scheduledContentToPlay, null, duration);
			}
		}

		private (ScheduledContent, TimeSpan) FindAbsoluteScheduleInRegion(ScheduledContent sc)
			=> InterruptionHandler.FindAbsoluteScheduleInRegion(sc, Context.TimeSource.Now);

		private void StopContentSetPlayer(ContentPlayerStopReason reason, bool disposing)
		{
			// The order matters. The player is stopped and its stop triggers run while it is still
			// on top, then it is popped, reported and disposed. Any reason other than
			// CurrentPlayEnded is reported as RegionEnded.
			ContentSetPlayer player = _contentSetPlayers.Peek();
			player.Stop(reason);
			InvokeStopTriggers(player);
			_contentSetPlayers.Pop();

			// A stop reason of Elapsed maps to LastCandidateEnded, and every other reason
			// maps to RegionEnded.
			ContentSetPlayerSetEndReason endReason = ContentSetPlayerSetEndReason.LastCandidateEnded;
			if (reason != ContentPlayerStopReason.Elapsed)
				endReason = ContentSetPlayerSetEndReason.RegionEnded;

			RaiseSetPlayerStopEvent(endReason, player);
			DisposeContentSetPlayer(player, disposing);
		}

		public override string ToString()
			=> "Region player " + ScheduledRegion;

		public ContentPlayer CreatePlayer(PlayRequest request, IContext context)
		{
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug("Region player for region \"" + ScheduledRegion
					+ "\" is about to play \"" + request.ScheduledContent + "\".");
			}

			InitialState state = new InitialState(request, this, PlaylistPlayer.IsPreviewing, context);

			return PlaylistPlayer.ContentPlayerFactory.Create(request.Content, state);
		}
		#region Region Player Interface

		public bool CanInvoke => TemplatePlayer.CanInvoke;

		public bool InvokeRequired => TemplatePlayer.InvokeRequired;

		public void BeginInvoke(Delegate method)
			=> TemplatePlayer.BeginInvoke(method);

		public void BeginInvoke(Delegate method, params object[] args)
			=> TemplatePlayer.BeginInvoke(method, args);

		#region Property change events

		protected void InvokePropertyChanged(string propertyName)
			=> InvokePropertyChangedWithArgs(new PropertyChangedEventArgs(propertyName));
		protected void InvokePropertyChangedWithArgs(PropertyChangedEventArgs e)
		{
			// PropertyChanged is always raised on the template player's invoking thread.
			if (InvokeRequired)
			{
				BeginInvoke(new Action<PropertyChangedEventArgs>(InvokePropertyChangedWithArgs), e);
				return;
			}

			OnPropertyChanged(e);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
			=> PropertyChanged?.Invoke(this, e);

		#endregion Property change events

		#endregion RegionPlayer Interface

		#region IDisposable implementation

		/// <summary>
		///	The ID "done" flag.
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		/// Gets a value indicating if <see cref="Dispose"/> (or <see cref="Dispose(bool)"/> with the
		///	argument set to true) has been called on this template player.
		///	<p />
		///	The value of this property is set immediately to true after a 
		///	call is made to <see cref="Dispose(bool)"/> (with the argument set to true) or <see cref="Dispose"/>.
		///	Immediately after the call to Dispose is done, cleanup will continue happening.
		/// </summary>
		public virtual bool IsDisposed => _isDisposed;

		/// <summary>
		///	Finalizer.
		/// </summary>
		~RegionPlayer() => Dispose(false);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///	To be implemented by derived classes if they need to.
		/// </summary>
		/// <param name="disposing">
		///	<p>If true, the call comes from <see cref="Dispose"/>.</p>
		///	<p>Otherwise, it comes from the finalizer.</p>
		///	<p>
		///	Checking <paramref name="disposing"/> is important because during
		///	finalization, the IDisposable fields will already have been collected,
		///	disposed (their finalizers are executed first), and we may not be able to
		///	get into their Dispose methods. On the other hand, if disposing were true,
		///	then Dispose was called explicitly by the author, and in that case
		///	any managed objects that the class contains that implement IDisposable
		///	can safely have Dispose called on them.
		///	</p>
		///	<p>
		///	In either case, the base class should do this work by calling all of its
		///	own IDisposable fields' Dispose methods.
		///	</p>
		/// </param>
		///	<seealso href="http://msdn.microsoft.com/library/system.idisposable.aspx"/>
		protected virtual void Dispose(bool disposing)
		{
			// Dispose is idempotent. On the finalizer path only the flag is set and Disposed is
			// raised, with no teardown.
			if (_isDisposed)
				return;

			if (disposing)
			{
				PlaylistPlayer.UnregisterNetSyncRegionPlayer(this);

				// Release current background Flash.
				SetBackgroundFlash(null);

				// Release current background image.
				BackgroundImage = null;

				// Nested sets are torn down and disposed before the root, from the innermost
				// outward, so each raises its stop event while its parent still exists.
				TearDownToRootContentSet(ContentPlayerStopReason.RegionRequested, disposing);
				_rootSetPlayer.CanWrapNeeded -= RootSetPlayer_CanWrapNeeded;
				DisposeContentSetPlayer(_rootSetPlayer, disposing);
				Context.RuntimeVariableSet -= Context_RuntimeVariableSet;
			}

			_isDisposed = true;
			OnDisposed(EventArgs.Empty);
		}

		void DisposeContentSetPlayer(ContentSetPlayer player, bool disposing)
		{
			// Handlers are detached only on explicit disposal. The set player itself is always
			// disposed.
			if (disposing)
			{
				player.ContentFeedPlayerUnableToPlay -= ContentSetPlayer_ContentFeedPlayerUnableToPlay;
				player.ContentPlayerChanged -= ContentSetPlayer_ContentPlayerChanged;
				player.CategoryPlayed -= ContentSetPlayer_ContentSetPlayed;
				player.MixerPlayed -= ContentSetPlayer_ContentSetPlayed;
				player.ContentFeedPlayed -= ContentSetPlayer_ContentSetPlayed;
				player.SetEnded -= ContentSetPlayer_SetEnded;
				player.PlayerPushRequested -= ContentSetPlayer_PlayerPushRequested;
				player.PlayerBeforeStart -= ContentSetPlayer_PlayerBeforeStart;
				player.PlayerStarting -= ContentSetPlayer_PlayerStarting;
				player.PlayerAfterStart -= ContentSetPlayer_PlayerAfterStart;
				player.PlayerTransitioningOut -= ContentSetPlayer_PlayerTransitioningOut;
				player.PlayerStopping -= ContentSetPlayer_PlayerStopping;
				player.PlayerStopped -= ContentSetPlayer_PlayerStopped;
				player.PlayerUnableToPlay -= ContentSetPlayer_PlayerUnableToPlay;
				player.UserInputRequested -= ContentSetPlayer_UserInputRequested;
				player.UserInputAborted -= ContentSetPlayer_UserInputAborted;
				player.RuntimeError -= ContentSetPlayer_RuntimeError;
				player.ContentSetStart -= ContentSetPlayer_ContentSetStart;
				player.ContentSetStop -= ContentSetPlayer_ContentSetStop;

				if (player is ContentFeedPlayer cfPlayer)
				{
					cfPlayer.ScheduledContentNeeded -= ContentFeedPlayer_ScheduledContentNeeded;
					cfPlayer.ContentNeeded -= ContentFeedPlayer_ContentNeeded;
				}
			}

			// Wind down the content players in this sub-tree.
			player.Dispose();
		}

		/// <summary>
		/// Occurs when this RegionPlayer has been disposed.
		/// </summary>
		public event EventHandler Disposed;
		protected virtual void OnDisposed(EventArgs e)
			=> Disposed?.Invoke(this, e);

		#endregion IDisposable implementation
	}
}
