using System;
using System.Linq;

namespace Signage.LiveData
{
	/// <summary>
	/// Scroll toward later rows: the boundary goes negative, leading bands are dropped and new rows
	/// are appended at the end.
	/// </summary>
	internal class ForwardScrollOperation : ContinuousScrollOperation
	{
		public ForwardScrollOperation(ContinuousScrollPageArranger pageArranger) : base(pageArranger)
		{
		}

		protected override double ComputeResultingBoundary(double proposedBoundary, out bool didReachScrollLimit)
		{
			// Lowest boundary at which the page end still meets the container end. For a container
			// of 400 and a page of 1000 this is -600; for a page shorter than the container it is
			// 0.
			double visibleMax = Math.Min(PageContainerActualExtent - PageActualExtent, 0);	// it the container is larger than the page, the high-water mark will be 0, not the difference in their scroll direction extents

			// if we have reached the visible min, we need to see if we have any more data to load: if not, and we have not reached the scroll limit, we don’t have to adjust the proposed boundary to the visibleMax

			didReachScrollLimit = (!ViewModel.HasNextPage && proposedBoundary < visibleMax);

			return (didReachScrollLimit ? visibleMax : proposedBoundary);
		}

		protected override void RemoveBandsDueToScroll()
		{
			int removedItemCount;
			double removedExtent;

			PageArranger.RemoveBandsDueToForwardScroll(ResultingBoundary, out removedItemCount, out removedExtent);
			AdjustViewModelIndexAndCompensateVisibleItemCount(removedItemCount);
			TranslateBandsAndCompensateBoundary(-removedExtent);
		}

		protected override bool HasBandsToLayOut
		{
			get
			{
				return ViewModel.HasNextPage;
			}
		}

		protected override void LayOutBands()
		{
			IBand lastBand = PageArranger.AllBands.LastOrDefault();
			// With no bands left the edge is 0, so the whole container counts as free.
			double lastBandEdge = (lastBand == null ? 0 : ResultingBoundary + Dimensions.BoundaryValue(lastBand) + Dimensions.ActualExtentValue(lastBand));		// where the last band in Bands clips out in the scroll dimension

			// Appends only while part of the container past the last band is empty.
			if (PageContainerActualExtent - lastBandEdge > 0)
			{
				BandType bandType;
				LiveDataRect bounds;
				GetBandTypeAndBoundsOrDefault(lastBand, out bandType, out bounds);

				BandLayoutOperation operation = ViewModel.CreateBandLayoutOperation();
				operation.IsAppending = true;
				// New rows start right after the rows already shown: the data index plus the
				// number of item bands on the page.
				operation.LayOutBandsForward(ViewModel.DataIndex + PageArranger.ItemBands.Count(), -1, bounds, bandType, LayoutHandler);

				ViewModel.VisibleItemBandCount += operation.ItemBandCount;
			}
		}
	}
}
