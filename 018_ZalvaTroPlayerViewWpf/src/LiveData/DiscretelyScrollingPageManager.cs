/*
 * Pages live data one page at a time. It keeps up to three page layouts (previous, current and
 * next) stacked along the scroll axis inside the scroll panel, and shows one of them by setting
 * the panel's boundary property. Preparing a page, or a variable change, rebuilds the neighbouring
 * pages, restacks their boundaries and scrolls to the current page. A single-input drag moves the
 * panel within the neighbours' extents. A completed swipe toward an existing neighbour animates to
 * that neighbour, then rotates the three layouts and moves the view model's data index; any other
 * completed gesture animates back to the current page.
 */
using ContentManager.DataModel;

using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.Download.Context;

using Signage.LiveData;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class DiscretelyScrollingPageManager : ScrollingPageManager
	{
		/// <summary>
		/// Null whenever there is no previous page. _nextLayout follows the same rule for the next
		/// page.
		/// </summary>
		private FreeFormLayoutHandler? _prevLayout;
		private FreeFormLayoutHandler? _nextLayout;
		/// <summary>
		/// Set when a completion animation starts. It is cleared when a page is prepared, when a
		/// gesture is captured, and when the completion handler consumes it.
		/// </summary>
		private PaginationKind? _pageGestureKind;
		/// <summary>
		/// Drags toward a side that has no neighbour are multiplied by this factor, so with zero
		/// the panel does not move at all.
		/// </summary>
		private const double PageResistanceFactor = 0;
		private DoubleAnimation? _completionAnimation;
		private DoubleAnimation? _cancellationAnimation;

		public DiscretelyScrollingPageManager(LiveDataPlayerView playerView,
											  Canvas scrollContainer)
			: base(playerView, scrollContainer, new Canvas()) { }

		/// <summary>
		/// Every layout made here is added to the scroll panel, so it has to be released through
		/// DisposeLayoutHandler, which removes its canvas again.
		/// </summary>
		private FreeFormLayoutHandler CreateLayout()
		{
			var layout = CreateLayoutHandler();

			BindLayoutToPageContainer(layout);
			AddLayoutToScrollPanel(layout);

			return layout;
		}

		/// <summary>
		/// The current page is filled first because the neighbours are computed from the view
		/// model's indices. Boundaries are stacked only after all three layouts exist, because each
		/// offset depends on the extents of the pages before it.
		/// </summary>
		protected override void HandlePreparePageRequest()
		{
			_pageGestureKind = null;

			if(CurrentPageLayout == null)
			{
				CurrentPageLayout = CreateLayout();
			}
			else
			{
				CurrentPageLayout.ClearPage();
			}

			PopulateCurrentPage();

			UpdatePrevPage();
			UpdateNextPage();
			UpdatePageBoundaries();
			ScrollToCurrentPage();

			OnCurrentPageReady(EventArgs.Empty);
		}

		private void UpdatePrevPage()
		{
			var startIndex = ViewModel.StartIndexOfPrevPage(false);

			// A negative start index means there is no previous page, so that layout is disposed.
			if(startIndex >= 0)
			{
				InitializePrevPage(startIndex);
			}
			else
			{
				DisposePrevPage();
			}
		}

		private void InitializePrevPage(Int32 startIndex)
		{
			if(_prevLayout == null)
			{
				_prevLayout = CreateLayout();
			}
			else
			{
				_prevLayout.ClearPage();
			}

			_prevLayout.IsPageActive = false;

			LayOutPrevOrNextPage(_prevLayout, startIndex, ViewModel.PageIndex - 1);
		}

		private void LayOutPrevOrNextPage(FreeFormLayoutHandler layout,
										  Int32 startIndex,
										  Int32 pageIndex)
		{
			// PushIndices temporarily points the view model at the neighbour's start and page
			// index so that the band layout fills that neighbour. PopIndeces must follow to
			// restore the current page's indices.
			var popped = ViewModel.PushIndices(startIndex, pageIndex);

			ViewModel.CreateBandLayoutOperation()
					 .LayOutBandsForward(startIndex, 0 - 1, layout);

			ViewModel.PopIndeces(popped);
		}

		private void DisposePrevPage()
		{
			// The field is cleared before disposal, so it never refers to a disposed handler.
			var prevLayout = _prevLayout;

			_prevLayout = null;

			if(prevLayout != null)
				DisposeLayoutHandler(prevLayout);
		}

		protected override void DisposeLayoutHandler(FreeFormLayoutHandler layoutHandler)
		{
			// The page canvas is taken out of the scroll panel before the base class disposes the
			// handler.
			var canvas = PagePanelFromLayout(layoutHandler);

			RemovePagePanelFromScrollPanel(canvas);

			base.DisposeLayoutHandler(layoutHandler);
		}

		private void UpdateNextPage()
		{
			if(ViewModel.HasNextPage)
			{
				InitializeNextPage();
			}
			else
			{
				DisposeNextPage();
			}
		}

		private void InitializeNextPage()
		{
			if(_nextLayout == null)
			{
				_nextLayout = CreateLayout();
			}
			else
			{
				_nextLayout.ClearPage();
			}

			_nextLayout.IsPageActive = false;

			// The next page begins right after the bands visible on the current page. For example,
			// DataIndex 20 with 5 visible bands gives a start index of 25.
			var startIndex = ViewModel.DataIndex + ViewModel.VisibleItemBandCount;

			LayOutPrevOrNextPage(_nextLayout, startIndex, ViewModel.PageIndex + 1);
		}

		private void DisposeNextPage()
		{
			var nextLayout = _nextLayout;

			_nextLayout = null;

			if(nextLayout != null)
				DisposeLayoutHandler(nextLayout);
		}

		protected override Double CurrentPageBoundaryValue
		{
			get
			{
				// Returns 0 until the first page has been prepared.
				if(CurrentPageLayout == null)
					return 0;

				var canvas = PagePanelFromLayout(CurrentPageLayout);

				return Dimensions.BoundaryValue(canvas);
			}
		}

		public override void HandleVariableChanged(VariableSetEventArgs e)
		{
			// After the base class handles the change, the neighbours are rebuilt and restacked,
			// because their content or size may differ.
			base.HandleVariableChanged(e);

			UpdatePrevPage();
			UpdateNextPage();
			UpdatePageBoundaries();
			ScrollToCurrentPage();
		}

		protected override void HandlePageGestureCaptured()
		{
			_pageGestureKind = null;

			base.HandlePageGestureCaptured();
		}

		private void InitializeGestureTrackingPage(FreeFormLayoutHandler layoutHandler,
												   Int32 startIndex,
												   Int32 endIndex)
		{

		}

		protected override void HandleGestureProgress(GestureProgressEventArgs e)
		{
			// Multi-touch input is ignored. The drag delta is measured from the gesture's start
			// position along the scroll axis only.
			if(!e.IsMultiInput)
			{
				switch(Dimensions.ScrollOrientation)
				{
					case BandLayoutOrientation.Horizontal:
					{
						var delta = e.SourceArgs.X - e.StartPosition.X;
						UpdatePageGesture(delta);
						break;
					}
					case BandLayoutOrientation.Vertical:
					{
						var delta = e.SourceArgs.Y - e.StartPosition.Y;
						UpdatePageGesture(delta);
						break;
					}
				}
			}
		}

		private void UpdatePageGesture(Double delta)
		{
			// min is the panel offset at which the current page shows, which is minus the previous
			// page's extent. For example, with a previous extent of 800, a +300 drag sets -500 and
			// a +1000 drag is clamped to 0, which shows the previous page fully.
			var min = _prevLayout == null ? 0 : 0 - PageExtent(_prevLayout);

			if(delta >= 0)
			{
				delta = _prevLayout == null ?
							Math.Min(delta, PageActualExtent(CurrentPageLayout)) * PageResistanceFactor :
							Math.Min(delta, PageExtent(_prevLayout));
			}
			else
			{
				delta = _nextLayout == null ?
							Math.Max(delta, 0 - PageActualExtent(CurrentPageLayout)) * PageResistanceFactor :
							Math.Max(delta, 0 - PageExtent(_nextLayout));
			}

			ScrollPanel.SetValue(Dimensions.BoundaryProperty, min + delta);
		}

		protected override Boolean HandleGestureCompleted(GestureCompletedEventArgs e)
		{
			// Pan and swipe gestures are claimed whether or not they cause paging. The method
			// returns true only when a page animation has started; otherwise it animates back to
			// the current page.
			if(e.GestureType == GestureType.Swipe ||
			   e.GestureType == GestureType.Pan)
			{
				PlayerView.TakeOwnershipOfInteractivityEvent(e);
			}

			if(e.GestureType == GestureType.Swipe &&
			   IsSwipeDirectionAccepted(e.Direction) &&
			   HasPageInDirectionOfSwipe(e.Direction))
			{
				AnimatePageGestureCompletion(e.Direction);

				// This reads the kind that AnimatePageGestureCompletion has just set.
				e.Interaction.GesturePagination = _pageGestureKind;

				return true;
			}

			HandleGestureCanceled();

			return false;
		}

		/// <summary>
		/// Only swipes along the scroll axis count, for example left or right when scrolling is
		/// horizontal.
		/// </summary>
		private Boolean IsSwipeDirectionAccepted(GestureDirection direction) =>
			Dimensions.ScrollOrientation switch
			{
				BandLayoutOrientation.Horizontal => direction == GestureDirection.Left ||
													direction == GestureDirection.Right,
				BandLayoutOrientation.Vertical => direction == GestureDirection.Up ||
												  direction == GestureDirection.Down,
				_ => false,
			};

		/// <summary>
		/// Left and up reveal the next page; right and down reveal the previous one.
		/// </summary>
		private Boolean HasPageInDirectionOfSwipe(GestureDirection direction) =>
			direction switch
			{
				GestureDirection.Left or
				GestureDirection.Up => _nextLayout != null,
				GestureDirection.Right or
				GestureDirection.Down => _prevLayout != null,
				_ => false,
			};

		private void AnimatePageGestureCompletion(GestureDirection direction)
		{
			var fromValue = Dimensions.BoundaryValue(ScrollPanel);

			double toValue;
	
			// Forward targets the next page's stacked offset, which is minus the previous and
			// current extents. Back targets 0, where the previous page sits.
			if(direction == GestureDirection.Left ||
			   direction == GestureDirection.Up)
			{
				_pageGestureKind = PaginationKind.Forward;

				toValue = 0 - PageActualExtent(CurrentPageLayout);

				if(_prevLayout != null)
				{
					toValue -= PageExtent(_prevLayout);
				}
			}
			else
			{
				_pageGestureKind = PaginationKind.Back;

				toValue = 0;
			}

			// The duration grows with distance: 1536 units take 1 second and 768 take 0.5 seconds.
			var seconds = Math.Abs(toValue - fromValue) / 96 / 16;

			_completionAnimation = new DoubleAnimation
								{
									Duration = TimeSpan.FromSeconds(seconds),
									EasingFunction = new PowerEase
													 {
														 EasingMode = EasingMode.EaseOut,
														 Power = 3,
													 },
									From = fromValue,
									To = toValue,
								};

			_completionAnimation.Completed += PageGestureCompletionAnimation_Completed;

			ScrollPanel.BeginAnimation(Dimensions.BoundaryProperty, _completionAnimation);
		}

		private void PageGestureCompletionAnimation_Completed(Object? sender,
															  EventArgs e)
		{
			// The handler stops here if the manager was disposed or has no page while the
			// animation ran.
			if(IsDisposed || CurrentPageLayout == null)
				return;

			if(_completionAnimation != null)
			{
				_completionAnimation.Completed -= PageGestureCompletionAnimation_Completed;

				_completionAnimation = null;
			}

			RemovePageAnimation();
			ReleasePageGesture();

			if(!_pageGestureKind.HasValue)
			{
				Logging.Logger.Error($"{nameof(PageGestureCompletionAnimation_Completed)}: _paginationGestureKind not set!");

				return;
			}

			// The kind is consumed so that a later completion cannot act on it twice.
			var paginationKind = _pageGestureKind.Value;

			_pageGestureKind = null;
	
			ViewModel.HighlightedIndices = null;

			int dataIndexDelta,
				actualDataIndex;

			switch(paginationKind)
			{
				case PaginationKind.Back:
				{
					// Going back moves the index by minus the previous page's band count. The old
					// next layout is recycled as the new previous layout, and UpdatePrevPage later
					// clears and refills it or disposes it.
					dataIndexDelta = 0 - _prevLayout.PageItemBands.Count();
		
					//  Cycle out current page layout.
					var recycledLayout = _nextLayout;

					_nextLayout = CurrentPageLayout;
					CurrentPageLayout = _prevLayout;
					_prevLayout = recycledLayout;
		
					break;
				}
				case PaginationKind.Forward:
				{
					// Going forward moves the index by the current page's band count. For example,
					// DataIndex 20 with 5 bands becomes 25.
					dataIndexDelta = CurrentPageLayout.PageItemBands.Count();

					var recycledLayout = _prevLayout;

					_prevLayout = CurrentPageLayout;
					CurrentPageLayout = _nextLayout;
					_nextLayout = recycledLayout;

					break;
				}
				default:
				{
					Logging.Logger.Error($"{nameof(LiveDataPlayerView)}: unknown {nameof(PaginationKind)}: {paginationKind}");

					return;
				}
			}

			// After the rotation, only the shown page is marked active.
			CurrentPageLayout.IsPageActive = true;

			if(_prevLayout != null)
			{
				_prevLayout.IsPageActive = false;
			}

			if(_nextLayout != null)
			{
				_nextLayout.IsPageActive = false;
			}

			// The index is clamped at 0. For example, DataIndex 3 going back over 5 bands becomes
			// 0 rather than -2.
			actualDataIndex = Math.Max(ViewModel.DataIndex + dataIndexDelta, 0);

			ViewModel.SetDataIndex(actualDataIndex, DataInvalidationReason.Paging);

			// The neighbours are rebuilt around the new index, reusing the rotated layouts where
			// they exist.
			UpdateVisibleItemBandCount();
			UpdatePrevPage();
			UpdateNextPage();
			UpdatePageBoundaries();
			ScrollToCurrentPage();

			OnPageGestureCompleted(EventArgs.Empty);
		}

		private void UpdatePageBoundaries()
		{
			// Pages are stacked in the order previous, current, next. For example, with a previous
			// extent of 800 and a current extent of 600, the offsets are 0, 800 and 1400; a
			// missing page takes no space.
			var boundary = 0d;

			var layoutHandlers = new[]
								 {
									 _prevLayout,
									 CurrentPageLayout,
									 _nextLayout
								 };

			foreach(var layoutHandler in layoutHandlers)
			{
				if(layoutHandler != null)
				{
					var canvas = PagePanelFromLayout(layoutHandler);

					canvas.SetValue(Dimensions.BoundaryProperty, boundary);

					boundary += PageExtent(layoutHandler);
				}
			}
		}

		protected override void HandleGestureCanceled()
		{
			// The panel animates from wherever the drag left it back to the negated offset of the
			// current page, over 500 ms.
			_cancellationAnimation = new DoubleAnimation
									 {
										 Duration = TimeSpan.FromMilliseconds(500),
										 EasingFunction = new PowerEase
														  {
															  EasingMode = EasingMode.EaseOut,
															  Power = 6,
														  },
										 From = Dimensions.BoundaryValue(ScrollPanel),
										 To = 0 - CurrentPageBoundaryValue,
									 };

			_cancellationAnimation.Completed += CancelAnimation_Completed;

			ScrollPanel.BeginAnimation(Dimensions.BoundaryProperty, _cancellationAnimation);
		}

		private void CancelAnimation_Completed(Object? sender, EventArgs e)
		{
			// The handler unsubscribes before releasing the gesture so that the animation object
			// can be dropped.
			if(_cancellationAnimation != null)
			{
				_cancellationAnimation.Completed -= CancelAnimation_Completed;

				_cancellationAnimation = null;
			}

			ReleasePageGesture();

			OnPageGestureCanceled(EventArgs.Empty);
		}

		protected override void Dispose(Boolean disposing)
		{
			if(IsDisposed)
				return;

			// The neighbour layouts are released here before the base class disposes the rest.
			if(disposing)
			{
				DisposePrevPage();
				DisposeNextPage();
			}

			base.Dispose(disposing);
		}
	}
}
