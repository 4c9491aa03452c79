using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Contracts.Players;
using ZalvaTro.PlayerViewWpf.Input;
using ZalvaTro.PlayerViewWpf.Performers;
using ZalvaTro.PlayerViewWpf.Transitions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Cache;
using ZalvaTro.UtilWpf;
using static Logging;
using Signage;
using Signage.ContentSets;
using Signage.Contents;
using Signage.Performers;
using Signage.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ZalvaTro.PlayerViewWpf
{
	/// <summary>
	/// Region view hosting one content player view at a time, plus an optional previous view kept
	/// only while a transition or fade-in runs. It owns both views and disposes them, together with
	/// their content players, unless a view is handed off through ContentPlayerViewTransferred.
	/// </summary>
	public class RegionPlayerView : TransitionPanel, IPlayerView, IRegionPlayerView, IRegionPlayerViewHost
	{
		/// <summary>
		/// Attached so any element inside the region, or the region itself, can look up the region
		/// view that hosts it.
		/// </summary>
		public static readonly DependencyProperty RegionViewProperty = DependencyProperty.RegisterAttached("RegionView", typeof(RegionPlayerView), typeof(FrameworkElement), new UIPropertyMetadata(null));

		[AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
		public static RegionPlayerView GetRegionView(FrameworkElement obj)
		{
			return (RegionPlayerView)obj.GetValue(RegionViewProperty);
		}
		public static void SetRegionView(FrameworkElement obj, RegionPlayerView value)
		{
			obj.SetValue(RegionViewProperty, value);
		}

		#region Fields

		private readonly RegionPlayer _regionPlayer;
		/// <summary>
		/// Set by ContentPlayerUnableToPlay and read and cleared by the next ContentPlayerChanged.
		/// Guid.Empty means the last change produced playable content.
		/// </summary>
		private Guid _unableToPlayContentId;
		private readonly IContentPlayerViewCreator _creator;
		private WpfTextFormatViewModel _textFormat;
		private ContentPlayerView _contentView;
		/// <summary>
		/// The view being replaced, kept alive only until the in-transition or fade-in of the new
		/// view finishes.
		/// </summary>
		private ContentPlayerView _oldView;
		private FrameworkElement _dummyPanel;
		private FrameworkElement _outPanel;
		private NumericUserInputControl _userInputControl;
		private PopupListPerformerView _popupListView;

		#endregion

		#region Constructors

		public RegionPlayerView(RegionPlayer regionPlayer, TemplatePlayerView templatePlayerView, IContentPlayerViewCreator creator)
		{
			if (regionPlayer == null) throw new ArgumentNullException("regionPlayer");
			if (templatePlayerView == null) throw new ArgumentNullException("templatePlayerView");
			if (creator == null) throw new ArgumentNullException("creator");

			_regionPlayer = regionPlayer;
			_creator = creator;

			// The same construction runs again in RegionPlayer_PropertyChanged when the player's
			// TextFormat changes.
			_textFormat = (_regionPlayer.TextFormat == null) ? null : new WpfTextFormatViewModel(_regionPlayer.TextFormat, _regionPlayer.Context);

			Transitionability.SetCanFlyOut(this, true);
			SetRegionView(this, this);

			if (!GpuIssueWorkaround.IsClippingDisabled)
			{
				// This is necessary as of DirectX9 versions past ~4/15 (that's when it was noticed).
				ClipToBounds = true;
			}

			// Every handler subscribed here is removed in Dispose(bool), so the region player does
			// not keep this view alive.
			regionPlayer.ContentPlayerChanged += RegionPlayer_ContentPlayerChanged;
			regionPlayer.ContentPlayerTransferred += RegionPlayer_ContentPlayerTransferred;
			regionPlayer.ContentPlayerUnableToPlay += RegionPlayer_ContentPlayerUnableToPlay;
			regionPlayer.PerformerExecute += RegionPlayer_PerformerExecute;
			regionPlayer.PropertyChanged += RegionPlayer_PropertyChanged;
			regionPlayer.RootSetEnded += RegionPlayer_RootSetEnded;
			regionPlayer.UserInputRequested += RegionPlayer_UserInputRequested;
			regionPlayer.UserInputAborted += RegionPlayer_UserInputAborted;

			TemplatePlayerView.SetTemplateView(this, templatePlayerView);
		} // (constructor)

		#endregion

		#region Properties

		/// <summary>Gets the parent region's UI element, if any has been set.</summary>
		public object OuterElement { get; internal set; }

		/// <summary>Gets the region player associated to the view.</summary>
		internal RegionPlayer Player { get { return _regionPlayer; } }

		/// <summary>Gets the runtime properties of the region player.</summary>
		internal RegionPlayerPropertySet RuntimeProperties { get { return _regionPlayer.RuntimeProperties; } }

		#region IRegionPlayerShim Member Proxies

		IRegionPlayer IRegionPlayerView.Player { get { return this.Player; } }
		public IAnyPlayer AnyPlayer { get { return this.Player; } }

		#endregion

		/// <summary>Gets the view model representing the style to display text in.</summary>
		public WpfTextFormatViewModel TextFormat
		{
			get { return _textFormat; }
			private set
			{
				if (!object.Equals(_textFormat, value))
				{
					_textFormat = value;
					OnTextFormatChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>Raised when the value of the <see cref="TextFormat"/> property changes.</summary>
		public event EventHandler TextFormatChanged;
		/// <summary>Raises the <see cref="TextFormatChanged"/> event.</summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnTextFormatChanged(EventArgs e)
		{
			if (TextFormatChanged != null)
				TextFormatChanged(this, e);
		}

		private IPlayerContext Context { get { return _regionPlayer.Context; } }

		/// <summary>Gets the content player view currently displayed in the region
		/// player view, if any.</summary>
		public ContentPlayerView ContentView { get { return _contentView; } }
		IContentPlayerView IRegionPlayerView.ContentView { get { return this.ContentView; } }

		/// <summary>Raised when the content view displayed by the region is moved
		/// to a different region.</summary>
		/// <remarks>Handlers will likely have to dispose the
		/// <see cref="ContentPlayerViewTransferEventArgs.ContentView"/> provided
		/// in the event arguments.</remarks>
		public event EventHandler<ContentPlayerViewTransferEventArgs> ContentPlayerViewTransferred;

		/// <summary>Raises the <see cref="ContentPlayerViewTransferred"/> event.</summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnContentPlayerViewTransferred(ContentPlayerViewTransferEventArgs e)
		{
			if (ContentPlayerViewTransferred != null)
				ContentPlayerViewTransferred(this, e);
		}

		/// <summary>Raised when the <see cref="ContentView"/> property value
		/// changes.</summary>
		public event EventHandler ContentPlayerViewChanged;
		/// <summary>Raises the <see cref="ContentPlayerViewChanged" /> event.</summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the
		/// event data.</param>
		protected virtual void OnContentPlayerViewChanged(EventArgs e)
		{
			if (ContentPlayerViewChanged != null)
				ContentPlayerViewChanged(this, e);
		}

		#endregion

		#region Player Event Handlers

		/// <summary>Handles the <see cref="RegionPlayer.ContentPlayerTransferred"/>
		/// event from the player.</summary>
		/// <param name="sender">The region player that raised the event.</param>
		/// <param name="e">Event arguments.</param>
		private void RegionPlayer_ContentPlayerTransferred(object sender, FieldEventArgs<RegionPlayer> e)
		{
			// A transfer can arrive when nothing is displayed, so it is logged and dropped instead
			// of throwing.
			if (_contentView == null)
			{
				Logger.Error("Region player transferred content player " +
					"from \"" + _regionPlayer + "\" to \"" + e.Value + "\" " +
					"but current content view is null. Ignoring.");
				return;
			}
			// The transfer is only honored if the target region's active content player is the one
			// this view shows. Otherwise the current view is left untouched.
			if (_contentView.Player != e.Value.ActiveContentPlayer)
			{
				Logger.Error("Region player transferred content player " +
					"from \"" + _regionPlayer + "\" to \"" + e.Value + "\" " +
					"but \"from\" view's content player doesn't match " +
					"\"to\" view's content player. Ignoring.");
				return;
			}
			// The field is cleared before unhooking, so handlers raised from here see no current
			// view.
			var oldView = _contentView;
			_contentView = null;
			UnhookView(oldView);

			// ...When we receive this event, we don't want the content player to be disposed.
			// The event is telling us that the content player is actually being transferred to another
			// content player view. In that case, we simply want this content player view to release it
			// completely.
			var eventArgs = new ContentPlayerViewTransferEventArgs(oldView, e.Value);
			// A handler that takes over the view is expected to clear or replace ContentView in
			// the arguments. Whatever is still set afterwards is disposed here.
			OnContentPlayerViewTransferred(eventArgs);
			if (eventArgs.ContentView != null) eventArgs.ContentView.Dispose();

			OnContentPlayerViewChanged(EventArgs.Empty);
		} // (method)

		private void RegionPlayer_ContentPlayerUnableToPlay(object sender, UnableToPlayEventArgs e)
		{
			_unableToPlayContentId = e.Content.UniqueId;
		}

		/// <summary>Performs clean-up on the view provided in the event the
		/// region does not need it anymore.</summary>
		/// <param name="view">Content player view to dispose.</param>
		private void DisposeView(ContentPlayerView view)
		{
			if (view != null)
			{
				UnhookView(view);
				if (view.Player != null) view.Player.Dispose();
				view.Dispose();
			}
		} // (method)

		/// <summary>Unhooks view events and removes the view from the children
		/// collection without disposing it.</summary>
		/// <param name="view">The view.</param>
		private void UnhookView(ContentPlayerView view)
		{
			if (view != null)
			{
				view.TransitioningOut -= ContentView_TransitioningOut;
				view.AfterStart -= ContentView_AfterStart;

				Children.Remove(view);
			}
		}

		/// <summary>Handles the <see cref="RegionPlayer.ContentPlayerChanged"/>
		/// event from the player.</summary>
		/// <param name="sender">The region player that raised the event.</param>
		/// <param name="e">Event arguments.</param>
		private void RegionPlayer_ContentPlayerChanged(object sender, EventArgs e)
		{
			OnStateChange(new RegionPlayerViewStateChangedEventArgs(RegionPlayerViewState.Started));

			// We only want to keep the previous content view (to perform transitions), if we can play something.
			bool playerChanged = (_unableToPlayContentId == Guid.Empty);
			_unableToPlayContentId = Guid.Empty;

			if (playerChanged)
			{
				// Only one old view is kept: a transition still pending from an earlier change is
				// dropped before the current view becomes the new old view.
				var pendingOldView = _oldView;
				_oldView = null;
				DisposeView(pendingOldView);
			}
			var view = _creator.CreatePlayerView(this);
			if (view != null)
			{
				if (playerChanged)
				{
					_oldView = _contentView;
					// The field is cleared before SetContentView runs, so SetContentView does not
					// dispose the view that was just moved to _oldView.
					_contentView = null;
				}
				SetContentView(view);
			}
			else if (_contentView != null)
			{
				var currentView = _contentView;
				_contentView = null;
				DisposeView(currentView);
				OnContentPlayerViewChanged(EventArgs.Empty);
			}
		}

		/// <summary>Removes the currently displayed content player view from the
		/// view and sets the view given as the currently displayed one.</summary>
		/// <param name="view">Content player view to display. Or <b>null</b> to
		/// not display anything.</param>
		internal void SetContentView(ContentPlayerView view)
		{
			// Disposes any view still current. After a normal player change this is null, because
			// the caller moved it to _oldView.
			DisposeView(_contentView);
			if (view != null)
			{
				_contentView = view;
				SetRegionView(_contentView, this);
				_contentView.AfterStart += ContentView_AfterStart;
				_contentView.TransitioningOut += ContentView_TransitioningOut;
				Children.Add(_contentView);
			}

			OnContentPlayerViewChanged(EventArgs.Empty);
		}

		private FrameworkElement DummyPanel
		{
			get
			{
				if (_dummyPanel == null)
				{
					_dummyPanel = new Canvas();
					TemplatePlayerView.SetTemplateView(_dummyPanel, TemplatePlayerView.GetTemplateView(this));
					Children.Add(_dummyPanel);
				}
				return _dummyPanel;
			}
		}

		private FrameworkElement OutPanel
		{
			get
			{
				if (_outPanel == null)
				{
					// Sized to the region when it is first requested, so an out-transition has a
					// blank area of full size to move to or from.
					_outPanel = new Label { Width = ActualWidth, Height = ActualHeight };
					TemplatePlayerView.SetTemplateView(_outPanel, TemplatePlayerView.GetTemplateView(this));
					SetRegionView(_outPanel, this);
					Children.Add(_outPanel);
				}
				return _outPanel;
			}
		}
		
		/// <summary>Handles the <see cref="ContentPlayerView.AfterStart"/> event
		/// from the <see cref="ContentView"/>, accounting for region switches.</summary>
		/// <param name="sender">The instance raising the event.</param>
		/// <param name="e">Event arguments.</param>
		private void ContentView_AfterStart(object sender, EventArgs e)
		{
			// AfterStart can still arrive after the region is disposed. Transitions are skipped
			// then, and the old view was already released by DisposeAllViews.
			if (IsDisposed) return;

			var oldView = _oldView;
			_oldView = null;

			bool handled;
			if (_contentView.FadeInData != null)
			{
				// Fade-ins driven by the template are left to
				// HandleTemplateFadeInProgress/Complete. The region runs only its own fade-ins.
				handled = !_contentView.IsFadeInFromTemplate;
				if (handled) HandleFadeIn(_contentView.FadeInData, oldView);
			}
			else
			{
				var tData = _contentView.Player.ComputeInTransitionData(out _);
				// When there is no transition data, or the transition could not be performed,
				// handled stays false, and the old view is cleaned up right away below.
				handled = tData != null && HandleInTransition(tData, oldView);
			}

			if (!handled)
			{
				// If there's no in-transition, dispose of the old content view, and
				// remove the out-panel, if one got created.
				CleanAfterInTransition(oldView);
			}
		}

		/// <summary>Handles the <see cref="ContentPlayerView.TransitioningOut"/>
		/// event from the <see cref="ContentView"/>, accounting for transition
		/// effects.</summary>
		/// <param name="sender">The instance raising the event.</param>
		/// <param name="e">Event arguments.</param>
		private void ContentView_TransitioningOut(object sender, TransitionOutEventArgs e)
		{
			// isOverInIfPresent is computed but not used here.
			var transition = _contentView.Player.ComputeOutTransitionData(out bool isOverInIfPresent);
			if (transition != null) HandleOutTransition(transition, _contentView);
		}

		private void HandleFadeIn(TransitionData transitionData, ContentPlayerView oldView)
		{
			// The new/old pair is stored on the transition so the callbacks can check that it
			// still matches the current view.
			var fadeIn = new PlayerViewTransition { State = Tuple.Create(_contentView, oldView) };
			fadeIn.Complete += FadeIn_Complete;
			fadeIn.Progress += FadeIn_Progress;
			fadeIn.StartIn(DateTime.UtcNow, transitionData.Duration);
		}

		private bool HandleInTransition(TransitionData transitionData, ContentPlayerView oldView)
		{
			// With no old view, a BitmapCacheBrush is supplied instead of null, and DummyPanel
			// stands in for the outgoing side.
			return TryPerformTransition(transitionData, _contentView ?? DummyPanel, () =>
			{
				if (oldView != null) return null;
				return new BitmapCacheBrush { BitmapCache = new BitmapCache() };
			},
			() => oldView ?? DummyPanel, true);
		} // (method)

		private void HandleOutTransition(TransitionData transitionData, FrameworkElement oldView)
		{
			// For a fly-out the content leaves the region and OutPanel takes its place. Otherwise
			// the blank OutPanel transitions in over the content.
			TryPerformTransition(transitionData, transitionData.IsFlyOut ? oldView : OutPanel, null, () =>
				transitionData.IsFlyOut ? OutPanel : oldView, false);
		}

		protected override void OnTransitionCompleted(TransitionPanelTransitionEventArgs e)
		{
			var contentView = e.OldObject as ContentPlayerView;
			HandleTransitionComplete(contentView, e.IsInTransition);
			base.OnTransitionCompleted(e);
		}

		#region FadeIn / FadeOut

		private void FadeIn_Progress(object sender, FieldEventArgs<double> e)
		{
			if (IsDisposed) return;
			var fadeIn = (PlayerViewTransition)sender;
			ContentPlayerView newView, oldView;
			// Progress is applied only while the faded-in view is still current. A stale fade,
			// after the view was replaced, is ignored.
			if (CheckFadeInState(fadeIn, out newView, out oldView))
			{
				// The old view fades out in step with the new one: at progress 0.3, old gets 0.7
				// and new gets 0.3.
				if (oldView != null) oldView.HandleFadeOutProgress(1 - e.Value);
				if (newView != null) newView.HandleFadeInProgress(e.Value);
			}
		}

		private void FadeIn_Complete(object sender, EventArgs e)
		{
			var fadeIn = (PlayerViewTransition)sender;
			fadeIn.Complete -= FadeIn_Complete;
			fadeIn.Progress -= FadeIn_Progress;

			ContentPlayerView newView, oldView;

			if (IsDisposed)
			{
				// After disposal the state is unpacked without the consistency check, so the old
				// view still gets cleaned up below.
				UnpackFadeInState(fadeIn, out newView, out oldView);
			}
			else if (CheckFadeInState(fadeIn, out newView, out oldView))
			{
				if (oldView != null) oldView.HandleFadeOutComplete();
				if (newView != null) newView.HandleFadeInComplete();
			}

			// Cleanup is deferred through the dispatcher, so views are not disposed while the
			// transition is still raising Complete.
			Dispatcher.BeginInvoke(new Action<ContentPlayerView, bool>(HandleTransitionComplete), oldView, true);
		}

		private static void UnpackFadeInState(PlayerViewTransition fadeIn, out ContentPlayerView newView, out ContentPlayerView oldView)
		{
			var viewPair = (Tuple<ContentPlayerView, ContentPlayerView>)fadeIn.State;
			newView = viewPair.Item1;
			oldView = viewPair.Item2;
		}

		/// <summary>Internal consistency check method.</summary>
		private bool CheckFadeInState(PlayerViewTransition fadeIn, out ContentPlayerView newView, out ContentPlayerView oldView)
		{
			UnpackFadeInState(fadeIn, out newView, out oldView);
			// The fade state is valid only if its new view is still the displayed ContentView.
			return (newView == ContentView);
		}

		private void CleanAfterInTransition(ContentPlayerView oldView)
		{
			DisposeView(oldView);
			if (_outPanel != null)
			{
				Children.Remove(_outPanel);
				_outPanel = null;
			}
		}

		private void HandleTransitionComplete(ContentPlayerView oldView, bool isInTransition)
		{
			// The old view and OutPanel are released even when the region is already disposed.
			// Only the dummy panel cleanup needs a live region.
			if (isInTransition) CleanAfterInTransition(oldView);

			if (IsDisposed) return;
			if (_dummyPanel != null)
			{
				// Clean up the dummy panel used for transition effects if no longer needed.
				if (Children.Contains(_dummyPanel)) Children.Remove(_dummyPanel);
				_dummyPanel = null;
			}
		}

		/// <summary>Gets whether the region should handle fade-in transitions of players that support it.</summary>
		internal bool DoesRegionHandleFadeIn
		{
			get
			{
				var view = ContentView;
				// True only for a fade-in that the region runs itself, not one that comes from the
				// template.
				return view != null && view.FadeInData != null && !view.IsFadeInFromTemplate;
			}
		}

		#endregion

		internal void SetBackgroundOpacity(double value)
		{
			Presentation.SetBrushOpacity(Background, value);
			if (_backgroundRenderer != null) _backgroundRenderer.Opacity = value;
		}

		private void RegionPlayer_RootSetEnded(object sender, ContentSetEndedEventArgs e)
		{
			DisposeAllViews();
			// Views are disposed whatever the end reason, but Ended is reported only when every
			// content set was played.
			if (e.EndReason == ContentSetPlayerSetEndReason.LastCandidateEnded)
				OnStateChange(new RegionPlayerViewStateChangedEventArgs(RegionPlayerViewState.Ended));
		}

		/// <summary>Raised when the state of the region view changes.</summary>
		public event EventHandler<RegionPlayerViewStateChangedEventArgs> StateChanged;
		/// <summary>Raises the <see cref="StateChanged"/> event.</summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnStateChange(RegionPlayerViewStateChangedEventArgs e)
		{
			// The background media runs with the region: it resumes on Started, stops on Ended,
			// and is left alone in any other state.
			if (_backgroundRenderer != null)
			{
				if (e.State == RegionPlayerViewState.Started)
				{
					if (_backgroundRenderer.CurrentState != MediaComponentState.Play)
						_backgroundRenderer.Play();
				}
				else if (e.State == RegionPlayerViewState.Ended)
				{
					_backgroundRenderer.Stop();
				}
			}

			if (StateChanged != null)
				StateChanged(this, e);
		}

		private void AbortUserInput()
		{
			if (_userInputControl != null)
			{
				var viewModel = UserInputViewModel.GetUserInputViewModel(_userInputControl);
				// An input that already has a result keeps it. Only a pending input is marked
				// Aborted.
				if (viewModel != null && viewModel.Result == UserInputResult.Unset)
					viewModel.Result = UserInputResult.Aborted;
			}
		}

		#region UserInput Event Handling

		private void RegionPlayer_UserInputRequested(object sender, UserInputEventArgs e)
		{
			if (IsDisposed) return;
			// A prompt still pending is aborted before a new one replaces it, so only one input
			// control is ever active.
			AbortUserInput();
			UserInputViewModel viewModel;
			var numericUserInput = e.Content.PrePlayUserInput as NumericUserInput;
			if (numericUserInput != null)
				viewModel = new NumericUserInputViewModel(numericUserInput, Context);
			else
				throw new ArgumentException("Unknown user input type: " + e.Content.PrePlayUserInput.GetType());

			viewModel.PropertyChanged += UserInputViewModel_PropertyChanged;

			if (_userInputControl != null) _userInputControl.Dispose();
			_userInputControl = new NumericUserInputControl();
			UserInputViewModel.SetUserInputViewModel(_userInputControl, viewModel);

			// A high Z-index keeps the prompt above the content in the same panel.
			Panel.SetZIndex(_userInputControl, 1000);
			TemplatePlayerView.GetTemplateView(this).RegisterUserInputControl(_userInputControl);
		} // (method)

		private void UserInputViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (IsDisposed) return;

			if (e.PropertyName == "Result" && _userInputControl != null)
			{
				UserInputViewModel viewModel = UserInputViewModel.GetUserInputViewModel(_userInputControl);
				// Results from a view model that has already been replaced are ignored.
				if (viewModel == sender)
				{
					// The control is detached before the player is notified, so a new request
					// raised from Cancel or Submit starts from a clean state.
					UserInputViewModel.SetUserInputViewModel(_userInputControl, null);
					viewModel.PropertyChanged -= UserInputViewModel_PropertyChanged;
					TemplatePlayerView.GetTemplateView(this).ClearCurrentUserInputControl();
					_userInputControl = null;
					switch (viewModel.Result)
					{
						case UserInputResult.Aborted: break; // Handled in RegionPlayer_UserInputAborted instead.
						case UserInputResult.Canceled:
							Player.CancelUserInput();
							break;
						case UserInputResult.Submitted:
							Player.SubmitUserInput(viewModel.Text);
							break;
					} // (switch)
				} // (if)
			} // (if)
		} // (method)

		private void RegionPlayer_UserInputAborted(object sender, UserInputEventArgs e)
		{
			if (_userInputControl == null) return;
			// An input whose view model is already gone has completed and needs no abort.
			if (UserInputViewModel.GetUserInputViewModel(_userInputControl) == null) return;
			AbortUserInput();
		}

		#endregion

		private void RegionPlayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "BackgroundImage":
				{
					DisposeBackgroundRenderer();
					var value = _regionPlayer.BackgroundImage;
					// Only background images backed by a file strategy get a renderer. Anything
					// else clears the background and forces a repaint.
					if (value != null && value.Strategy is FileStrategy)
					{
						_backgroundRenderer = MediaComponent.CreateVideoOrImageSequence(this, value.LocalPath, VideoPlayerType.IntegratedvideoControl);
						_backgroundRenderer.Owner = this;
						// The play count and frame rate are read once, when the renderer is
						// created. Later changes apply only after the background image changes.
						_backgroundRenderer.MaxPlayCount = Player.BackgroundMediaPlayCount;
						_backgroundRenderer.FrameRate = Player.BackgroundMediaFrameRate;
						_backgroundRenderer.ScaleMode = ContentManager.DataModel.ImageScaleMode.ScaleToFill;
						_backgroundRenderer.Failed += BackgroundRenderer_Failed;
						_backgroundRenderer.Initialize();
						_backgroundRenderer.Play();
					}
					else
					{
						InvalidateVisual();
					}
					break;
				}
				case "TextFormat":
				{
					TextFormat = (_regionPlayer.TextFormat == null) ? null : new WpfTextFormatViewModel(_regionPlayer.TextFormat, _regionPlayer.Context);
					break;
				}
			}
		}

		#region PerformerExecute Event Handling

		private void RegionPlayer_PerformerExecute(object sender, FieldEventArgs<InteractionPerformer> e)
		{
			var popupListPerformer = e.Value as PopupListPerformer;
			if (popupListPerformer != null)
			{
				// Executing the performer while a popup list is open closes it instead of opening
				// a second one, so the list toggles.
				if (_popupListView != null)
				{
					DisposePopupListView();
				}
				else
				{
					_popupListView = new PopupListPerformerView(popupListPerformer, this);
					_popupListView.Disposed += PopupListView_Disposed;
				}
			}
		}

		private void PopupListView_Disposed(object sender, EventArgs e)
		{
			var popupListView = (PopupListPerformerView)sender;
			popupListView.Disposed -= PopupListView_Disposed;
			// Only the field that points at this popup list is cleared, so a newer list is not
			// forgotten.
			if (popupListView == _popupListView) _popupListView = null;
		}

		private void DisposePopupListView()
		{
			var popupListView = _popupListView;
			// The field is cleared before disposal, so the Disposed handler finds nothing to
			// clear.
			_popupListView = null;
			if (popupListView != null) popupListView.Dispose();
		}

		#endregion

		private void DisposeAllViews()
		{
			// Each field is cleared before its view is disposed, so re-entrant handlers never see
			// a view in the middle of disposal.
			var oldView = _oldView;
			_oldView = null;
			DisposeView(oldView);
			var contentView = _contentView;
			_contentView = null;
			DisposeView(contentView);
		} // (method)

		#endregion

		#region Background Renderer

		/// <summary>
		/// The renderer is measured, arranged and drawn directly by this panel instead of being
		/// added as a child element.
		/// </summary>
		PlayerViewWpf.Controls.MediaComponent _backgroundRenderer;

		protected override Size MeasureOverride(Size constraint)
		{
			if (_backgroundRenderer != null) _backgroundRenderer.Measure(constraint);
			return base.MeasureOverride(constraint);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (_backgroundRenderer != null) _backgroundRenderer.Arrange(finalSize);
			return base.ArrangeOverride(finalSize);
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (_backgroundRenderer != null)
			{
				// Alignment may push a transform. It is popped only when one was pushed, so the
				// drawing context stays balanced.
				var pushed = _backgroundRenderer.ApplyAlignment(dc);
				_backgroundRenderer.Render(dc);
				if (pushed) dc.Pop();
			}
		}

		private static void BackgroundRenderer_Failed(object sender, FieldEventArgs<Exception> e)
		{
			Logger.Warn("RegionPlayerView: BackgroundRenderer failed.", e.Value);
		}

		private void DisposeBackgroundRenderer()
		{
			var backgroundRenderer = _backgroundRenderer;
			_backgroundRenderer = null;
			if (backgroundRenderer != null)
			{
				backgroundRenderer.Failed -= BackgroundRenderer_Failed;
				backgroundRenderer.Dispose();
			}
		}

		#endregion

		#region IPlayerView Members and Helpers

		/// <summary>Gets or sets the view that should handle any
		/// <see cref="IGestureCaptureStrategy"/>-generated events.</summary>
		public IPlayerView GestureHandler { get; set; }

		/// <summary>Calls <see cref="IPlayerView.HandleGestureStarted"/> on the
		/// <see cref="GestureHandler"/>, if assigned.</summary>
		/// <returns>See <see cref="IPlayerView.HandleGestureProgress"/>.</returns>
		public GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
		{
			if (IsDisposed) return GestureStartedResult.None;
			var gestureHandler = GestureHandler;
			return (gestureHandler == null) ? GestureStartedResult.None : gestureHandler.HandleGestureStarted(info);
		}

		/// <summary>Calls <see cref="IPlayerView.HandleGestureProgress"/> on the
		/// <see cref="GestureHandler"/>, if assigned.</summary>
		/// <returns>See <see cref="IPlayerView.HandleGestureProgress"/>.</returns>
		public GestureProgressResult HandleGestureProgress(GestureProgressEventArgs e)
		{
			if (IsDisposed) return GestureProgressResult.None;
			var gestureHandler = GestureHandler;
			return (gestureHandler == null) ? GestureProgressResult.None : gestureHandler.HandleGestureProgress(e);
		}

		/// <summary>Calls <see cref="HandleGestureCompleted"/> on the
		/// <see cref="GestureHandler"/>, if assigned.</summary>
		/// <remarks>This method has no effect if the event date has already
		/// been handled by the caller via
		/// <see cref="GestureEventArgs.Handled"/>.</remarks>
		public void HandleGestureCompleted(GestureCompletedEventArgs e)
		{
			// A gesture already handled upstream is not forwarded.
			if (IsDisposed || e.Handled) return;
			var gestureHandler = GestureHandler; if (gestureHandler != null) gestureHandler.HandleGestureCompleted(e);
		}

		/// <summary>Calls <see cref="HandleGestureCanceled"/> on the
		/// <see cref="GestureHandler"/>, if assigned.</summary>
		public void HandleGestureCanceled(GestureCanceledEventArgs e)
		{
			if (IsDisposed) return;
			var gestureHandler = GestureHandler; if (gestureHandler != null) gestureHandler.HandleGestureCanceled(e);
		}

		internal void HandleTemplateFadeInProgress(double value)
		{
			// While the region runs its own fade-in, template fade-in callbacks are ignored, so
			// the fade is not applied twice.
			if (DoesRegionHandleFadeIn) return;
			var view = ContentView;
			if (view != null) view.HandleFadeInProgress(value);
		}

		internal void HandleTemplateFadeInComplete()
		{
			if (DoesRegionHandleFadeIn) return;
			var view = ContentView;
			if (view != null) view.HandleFadeInComplete();
		}

		internal void HandleTemplateFadeOutProgress(double value)
		{
			var view = ContentView;
			if (view != null) view.HandleFadeOutProgress(value);
		}

		internal void HandleTemplateFadeOutComplete()
		{
			var view = ContentView;
			if (view != null) view.HandleFadeOutComplete();
		}

		#endregion

		#region IDisposable Members

		public bool IsDisposed { get; private set; 	}
		/// <summary>
		/// The finalizer only marks the view disposed and raises Disposed. Managed cleanup happens
		/// only through Dispose().
		/// </summary>
		~RegionPlayerView() { Dispose(false); }
		public void Dispose() { this.Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed) return;
			if (disposing)
			{
				DisposeBackgroundRenderer();
				if (_userInputControl != null)
				{
					_userInputControl.Dispose(); _userInputControl = null;
				}

				_regionPlayer.ContentPlayerChanged -= this.RegionPlayer_ContentPlayerChanged;
				_regionPlayer.ContentPlayerTransferred -= this.RegionPlayer_ContentPlayerTransferred;
				_regionPlayer.ContentPlayerUnableToPlay -= this.RegionPlayer_ContentPlayerUnableToPlay;
				_regionPlayer.PerformerExecute -= this.RegionPlayer_PerformerExecute;
				_regionPlayer.PropertyChanged -= this.RegionPlayer_PropertyChanged;
				_regionPlayer.RootSetEnded -= this.RegionPlayer_RootSetEnded;
				_regionPlayer.UserInputRequested -= this.RegionPlayer_UserInputRequested;
				_regionPlayer.UserInputAborted -= this.RegionPlayer_UserInputAborted;
				// Aborting here affects only a control that is still present, so it is effectively
				// a no-op once the control has been disposed and cleared above.
				AbortUserInput();
				DisposePopupListView();
				DisposeAllViews();
			}
			// This is set only after the views have been disposed, so events raised during that
			// teardown still see a live region.
			IsDisposed = true;
			OnDisposed(EventArgs.Empty);
		} // (method)

		/// <summary>Raised after the object is disposed.</summary>
		public event EventHandler Disposed;

		/// <summary>Raises the <see cref="ZalvaTro.PlayerViewWpf.RegionPlayerView.Disposed" /> event.</summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the
		/// event data.</param>
		protected virtual void OnDisposed(EventArgs e)
		{
			if (Disposed != null)
				Disposed(this, e);
		} // (method)

		#endregion
	} // (class)
} // (namespace)
