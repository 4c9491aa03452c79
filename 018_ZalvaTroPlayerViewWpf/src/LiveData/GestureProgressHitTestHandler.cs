/*
 * Looks for the first visible label or band hit whose click behaviors match the gesture in
 * progress. Labels are checked against their own field's behaviors, while bands are checked
 * against the free-form layout's shared behaviors. Once a match sets HitElement, the hit test is
 * told to stop.
 */
using ContentManager.DataModel;

using ZalvaTro.PlayerViewWpf.Gestures;

using Signage.LiveData;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class GestureProgressHitTestHandler : ILiveDataHitTestHandler
	{
		private readonly LiveDataPlayerView _playerView;
		
		public readonly GestureProgressEventArgs _progressArgs;

		public FrameworkElement? HitElement { get; private set; }

		private LiveDataPlayer Player => _playerView.TypedPlayer!;

		public GestureProgressHitTestHandler(LiveDataPlayerView playerView,
											 GestureProgressEventArgs progressArgs)
		{
			_playerView = playerView;
			_progressArgs = progressArgs;
		}

		public HitTestResultBehavior HandleLabelHit(LiveDataLabelController labelController)
		{
			return HandleHit(labelController.Label,
							 labelController.LabelViewModel.FieldData.ClickBehaviors);
		}

		public HitTestResultBehavior HandleBandHit(FrameworkElement element,
												   BandViewModel bandViewModel)
		{
			// Every band uses the same layout-wide behaviors, so any matching band is accepted
			// regardless of which band it is.
			return HandleHit(element, Player.FreeFormLayout!.ClickBehaviors);
		}

		private HitTestResultBehavior HandleHit(FrameworkElement element,
												IEnumerable<InteractiveClickBehavior> behaviors)
		{
			if(element.Visibility == Visibility.Visible &&
			   _progressArgs.FindMatchingBehaviors(behaviors).Any())
			{
				HitElement = element;
			}

			// HitElement is never reset, so after one match every later call returns Stop, even
			// for an element that does not match.
			return HitElement == null ? HitTestResultBehavior.Continue :
										HitTestResultBehavior.Stop;
		}
	}
}
