/*
 * Places bands for a layout that scrolls continuously along one axis and decides whether each band
 * still falls inside the visible window. GetBandPosition sends each request to a forward or
 * reverse helper by direction: the first band goes to the layout margins, and later bands come
 * from the subclass hooks. Each result is then checked against the container extent shifted by
 * ScrollPanelBoundary. The flag telling whether the latest request grew the extent is reset in
 * BeforeLayout and read by the page arranger as bands are created. PerformScroll hands scrolling
 * to the arranger, whose operations write ScrollPanelBoundary back.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using static Logging;
using Signage.Scripts;
using Signage.Video;

namespace Signage.LiveData
{
	public abstract class ContinuousScrollLayoutHandler : FreeFormLayoutHandler
	{
		private readonly DimensionComputer _dimensions;

		public DimensionComputer Dimensions { get { return _dimensions; } }
		/// <summary>
		/// Overwritten by every GetBandPosition call, so it reflects only the most recent band
		/// request.
		/// </summary>
		public bool DidBandRequestIncreaseExtent { get; private set; }
		/// <summary>
		/// Offset added to band positions along the scroll axis: a band's on-screen position is
		/// boundary plus its Top or Left.
		/// </summary>
		public double ScrollPanelBoundary { get; set; }
		protected ContinuousScrollPageArranger TypedPageArranger { get { return (ContinuousScrollPageArranger) PageArranger; } }

		public ContinuousScrollLayoutHandler(LiveDataPlayer player, IElement pageContainer, ILiveDataMeasurer measurer, BandLayoutOrientation orientation) : base(player, pageContainer, measurer)
		{
			// Orientation is fixed for the handler's lifetime, so every axis choice below follows
			// it.
			_dimensions = new DimensionComputer(orientation);

			ScrollPanelBoundary = 0;
		}

		protected override PageArranger CreatePageArranger(LiveDataViewModel viewModel, LiveDataPage page, IBandCreator bandCreator)
		{
			return new ContinuousScrollPageArranger(this, viewModel, page, bandCreator);
		}

		public ContinuousScrollOperation PerformScroll(double currentBoundary, double delta)
		{
			AssertIsManagingPage();

			return TypedPageArranger.PerformScroll(currentBoundary, delta);
		}

		public override void BeforeLayout()
		{
			base.BeforeLayout();
			// Cleared at the start of each pass so that a true value from an earlier pass is not
			// counted against new bands.
			DidBandRequestIncreaseExtent = false;
		}

		protected override bool GetBandPosition(BandRequest request, out double left, out double top)
		{
			bool ok;
			bool didExtend;
			if (request.Direction == BandLayoutDirection.Forward)
				ok = GetBandPositionForward(request, out left, out top, out didExtend);
			else
				ok = GetBandPositionReverse(request, out left, out top, out didExtend);

			DidBandRequestIncreaseExtent = didExtend;

			return ok;
		}

		private bool GetBandPositionForward(BandRequest request, out double left, out double top, out bool didExtend)
		{
			// An empty previous bounds marks the first band, which always counts as extending the
			// page.
			if (request.PrevBounds.IsEmpty)
			{
				GetFirstBandLocation(out left, out top);
				didExtend = true;
			}
			else
				GetNextBandPositionForward(request, out left, out top, out didExtend);

			// Accepts the band while boundary plus its leading edge stays within the container;
			// e.g. container 600 and boundary -200 accept any top up to 800.
			return (_dimensions.ScrollOrientation == BandLayoutOrientation.Vertical ? top : left) <= _dimensions.ActualExtentValue(PageContainer) - ScrollPanelBoundary;
		}

		private void GetFirstBandLocation(out double left, out double top)
		{
			// Left comes from the layout's margin, while top uses the handler's own TopMargin.
			EventListLayout flayout = Layout;

			left = flayout.LeftMargin;
			top = TopMargin;
		}

		protected abstract void GetNextBandPositionForward(BandRequest request, out double left, out double top, out bool didExtend);

		private bool GetBandPositionReverse(BandRequest request, out double left, out double top, out bool didExtend)
		{
			if (request.PrevBounds.IsEmpty)
			{
				GetFirstBandLocation(out left, out top);
				didExtend = true;
			}
			else
				GetNextBandPositionReverse(request, out left, out top, out didExtend);

			// Uses the trailing edge, because in reverse a band is still wanted while any part of
			// it reaches the visible area.
			double location = (_dimensions.ScrollOrientation == BandLayoutOrientation.Vertical ? top + request.BandViewModel.Height : left + request.BandViewModel.Width);
			// E.g. boundary 150, top -200, height 60 gives location -140; 150 - 140 = 10 >= 0, so
			// the band is accepted.
			return ScrollPanelBoundary + location >= 0;
		}

		protected abstract void GetNextBandPositionReverse(BandRequest request, out double left, out double top, out bool didExtend);
	}
}
