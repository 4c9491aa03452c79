/*
 * At the start of a gesture, registers with the gesture info which gesture types each hit label or
 * band responds to. Quick-index labels register pan and halt the hit test. Pagination labels
 * register swipe. Other labels register their click behaviors, plus swipe when they sit in a
 * header or footer band that has highlighted-label behavior. Bands outside the header and footer
 * register swipe when they have highlighted labels, and also pan for continuous players or swipe
 * for players that paginate on swipe. Every band registers the layout's click behaviors, and swipe
 * when a details player exists.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

using ZalvaTro.Contracts.Gestures;

using Signage.LiveData;

using ZalvaTro.PlayerViewWpf.Gestures;

using ContentManager.DataModel;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class GestureStartHitTestHandler : ILiveDataHitTestHandler
	{
		private readonly LiveDataPlayerView _playerView;
		private readonly IGestureStartInfo _info;

		private LiveDataPlayer? Player => _playerView.TypedPlayer;

		public LiveDataLabelController? QuickIndexLabelController { get; private set; }

		public GestureStartHitTestHandler(LiveDataPlayerView playerView,
										  IGestureStartInfo info)
		{
			_playerView = playerView;
			_info = info;
		}

		public HitTestResultBehavior HandleLabelHit(LiveDataLabelController labelController)
		{
			var labelElement = labelController.Label;
			var fieldData = labelController.LabelViewModel.FieldData;

			if(fieldData is QuickIndexData)
			{
				// The quick-index label is recorded so that the caller can read it after the hit
				// test.
				QuickIndexLabelController = labelController;

				_info.RegisterResponse(labelElement, HitTestGestureTypes.Pan);
			}
			else if(fieldData is PaginationData)
			{
				_info.RegisterResponse(labelElement, HitTestGestureTypes.Swipe);
			}
			else
			{
				_info.RegisterResponse(labelElement, GestureUtils.HitTestInteractiveBehaviors(fieldData.ClickBehaviors));

				var band = labelController.Band!;
				var bandViewModel = WpfLabelViewModel.GetBandViewModel(band);

				if(_playerView.IsHeaderOrFooterBand(band) &&
				   bandViewModel.HasHighlightedLabelBehavior)
				{
					_info.RegisterResponse(labelElement, HitTestGestureTypes.Swipe);
				}
			}

			// Once a quick-index label has been found, every later label or band hit also returns
			// Stop.
			if(QuickIndexLabelController != null)
			{
				return HitTestResultBehavior.Stop;
			}

			return HitTestResultBehavior.Continue;
		}

		public HitTestResultBehavior HandleBandHit(FrameworkElement element,
												   BandViewModel bandViewModel)
		{
			if(!_playerView.IsHeaderOrFooterBand(element))
			{
				if(bandViewModel.HighlightedLabelViewModels.Any())
				{
					_info.RegisterResponse(element, HitTestGestureTypes.Swipe);
				}

				// Continuous players scroll by pan; otherwise swipe is registered only when swipe
				// pagination is enabled in either direction.
				if(Player!.IsContinuous)
				{
					_info.RegisterResponse(element, HitTestGestureTypes.Pan);
				}
				else if(Player!.PaginateOnHorizontalSwipe ||
					    Player!.PaginateOnVerticalSwipe)
				{
					_info.RegisterResponse(element, HitTestGestureTypes.Swipe);
				}
			}

			// This applies to header and footer bands too, since it sits outside the header/footer
			// check.
			_info.RegisterResponse(element, GestureUtils.HitTestInteractiveBehaviors(Player!.FreeFormLayout!.ClickBehaviors));

			if(Player.HasDetailsPlayer)
			{
				_info.RegisterResponse(element, HitTestGestureTypes.Swipe);
			}

			if(QuickIndexLabelController != null)
			{
				return HitTestResultBehavior.Stop;
			}

			return HitTestResultBehavior.Continue;
		}
	}
}
