/*
 * Carries out one scroll step in a fixed order. It clamps the proposed boundary, removes the bands
 * scrolled out and shifts the rest, stores the boundary on the layout handler, and then lays out
 * new bands if the subclass reports any. Subclasses supply the clamping, the removal, the test for
 * remaining bands and the layout, and reach the shared arranger, view model and dimensions through
 * the protected properties.
 */
using static Logging;

namespace Signage.LiveData
{
	public abstract class ContinuousScrollOperation
	{
		private readonly ContinuousScrollPageArranger _pageArranger;

		/// <summary>
		/// Starts as the clamped boundary and is then adjusted by
		/// TranslateBandsAndCompensateBoundary during band removal.
		/// </summary>
		public double ResultingBoundary { get; private set; }
		public bool DidReachScrollLimit { get; protected set; }

		protected ContinuousScrollPageArranger PageArranger { get { return _pageArranger; } }
		protected ContinuousScrollLayoutHandler LayoutHandler	{ get { return PageArranger.TypedHandler; } }
		protected DimensionComputer Dimensions					{ get { return LayoutHandler.Dimensions; } }
		protected LiveDataViewModel ViewModel					{ get { return PageArranger.ViewModel; } }
		protected IElement PageContainer                        { get { return LayoutHandler.PageContainer; } }

		public ContinuousScrollOperation(ContinuousScrollPageArranger pageArranger)
		{
			_pageArranger = pageArranger;
		}

		public void Perform(double proposedBoundary)
		{
			bool didReachScrollLimit;
			ResultingBoundary = ComputeResultingBoundary(proposedBoundary, out didReachScrollLimit);
			DidReachScrollLimit = didReachScrollLimit;

			// Removal runs before the boundary is stored because translating bands changes
			// ResultingBoundary; LayOutBands then positions new bands through the handler using
			// the compensated value.
			RemoveBandsDueToScroll();
			LayoutHandler.ScrollPanelBoundary = ResultingBoundary;

			if (HasBandsToLayOut)
				LayOutBands();
		}

		protected abstract double ComputeResultingBoundary(double proposedBoundary, out bool didReachScrollLimit);

		protected abstract void RemoveBandsDueToScroll();

		protected void AdjustViewModelIndexAndCompensateVisibleItemCount(int delta)
		{
			// Moves the data index forward by the removed item count and shrinks the visible count
			// by the same amount; e.g. index 10, visible 8 and delta 3 give index 13 and visible
			// 5.
			ViewModel.SetDataIndexAndVisibleItemBandCount(ViewModel.DataIndex + delta, ViewModel.VisibleItemBandCount - delta, DataInvalidationReason.ContinuousSeek);
		}

		protected abstract bool HasBandsToLayOut { get; }

		protected abstract void LayOutBands();

		protected void GetBandTypeAndBoundsOrDefault(IBand band, out BandType bandType, out LiveDataRect bounds)
		{
			// Without a band, the result falls back to the Item type with empty bounds.
			if (band == null)
			{
				bandType = BandType.Item;
				bounds = LiveDataRect.Empty;
				return;
			}

			bandType = band.ViewModel.BandType;
			bounds = band.ViewModel.Bounds;
		}

		/// <summary>
		/// Shifts every band by delta along the scroll axis and subtracts delta from the boundary,
		/// so each sum of boundary and origin is unchanged. E.g. delta -120 moves top 300 to 180
		/// and boundary -400 to -280, and the sum stays -100.
		/// </summary>
		protected void TranslateBandsAndCompensateBoundary(double delta)
		{
			foreach (IBand b in _pageArranger.AllBands)
			{
				double bOrigin = Dimensions.BoundaryValue(b);
				Dimensions.SetBoundaryValue(b, bOrigin + delta);
			}

			ResultingBoundary -= delta;
		}

		protected double PageActualExtent { get { return _pageArranger.PageActualExtent; } }
		protected double PageContainerActualExtent { get { return Dimensions.ActualExtentValue(PageContainer); } }
	}
}
