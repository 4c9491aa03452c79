using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using static Logging;

namespace Signage.LiveData
{
	// LiveDataLayouts like FreeFormLayout, BarterLayout and BlueboxDepartureBoard can be continuously scrolled horizontally, vertically or in both dimensions. The details of layout
	// for a scrollable layout are delegated to an instance of a ContinuousScrollLayoutHandler. For example, the layout handler for BarterLayout in BarterLayoutHandler. When the
	// player wants to have a scrollable layout apply another page of unlaid out bands, it sends it to its current layout handler, which passes control down to its page arranger.
	// A ContinuousScrollLayoutHandler is associated with a ContinuousScrollPageArranger instance, whose main purpose is to lay out bands on top of a page container until it doesn’t
	// have any unlaid out data brands (or until the area in the “scroll direction” exceeds the area of the container across it).

	// A layout handler has a ScrollPanelBoundary, which is where to start laying out bands. When a downward scroll is requested, the boundary is increased by the relevant extent,
	// so bands get laid out more toward the bottom of the container (they’re positioned closer to their maximum Top offsets). Likewise, when an upwward scroll is requested,
	// the boundary is decreased, and the bands get laid out closer to their minimum offsets.

	public class ContinuousScrollPageArranger : PageArranger
	{
		public ContinuousScrollLayoutHandler	TypedHandler		{ get { return (ContinuousScrollLayoutHandler) LayoutHandler; } }
		protected DimensionComputer				Dimensions			{ get { return TypedHandler.Dimensions; } }
		public double PageActualExtent { get { return Dimensions.ActualExtentValue(Page); } }
		public double CreatedExtent { get; private set; }

		public ContinuousScrollPageArranger(ContinuousScrollLayoutHandler layoutHandler, LiveDataViewModel viewModel, LiveDataPage page, IBandCreator bandCreator) : base(layoutHandler, viewModel, page, bandCreator)
		{
		}

		/// <summary>
		/// The created extent is counted per layout pass, so it starts again from zero here.
		/// </summary>
		public override void BeforeLayout()
		{
			ClearCreatedExtent();
		}

		public override void AfterLayout()
		{
			// do nothing - called intermittently as page arranger fetches bands on reverse scroll, but BeforeLayout() must always be called
		}

		private void ClearCreatedExtent()
		{
			CreatedExtent = 0;
		}

		public void RemoveBandsDueToBackwardScroll(double boundary, double containerExtent, out int removedItemCount, out double removedExtent)
		{
			// Drops bands whose start lies past the container end once the boundary is applied.
			RemoveBands((b) => boundary + Dimensions.BoundaryValue(b) > containerExtent, out removedItemCount, out removedExtent);
		}

		public void RemoveBandsDueToForwardScroll(double boundary, out int removedItemCount, out double removedExtent)
		{
			// Drops bands whose far edge lies before zero once the boundary is applied, i.e. fully
			// scrolled out at the start.
			RemoveBands((b) => boundary + Dimensions.BoundaryValue(b) + Dimensions.ActualExtentValue(b) < 0, out removedItemCount, out removedExtent);
		}

		private void RemoveBands(Func<IBand, bool> bandSelector, out int removedItemCount, out double removedExtent)
		{
			double minOrigin = double.MaxValue;
			double maxClip = double.MinValue;
			int nRemovedItemCount = 0;

			// The selection is copied to a list first because RemoveBand changes the collection
			// being enumerated.
			foreach (IBand b in Page.AllBands.Where(bandSelector).ToList())
			{
				double bOrigin = Dimensions.BoundaryValue(b);

				if (bOrigin < minOrigin)
					minOrigin = bOrigin;

				double bClip = bOrigin + Dimensions.ActualExtentValue(b);

				if (bClip > maxClip)
					maxClip = bClip;

				if (b.ViewModel.BandType == BandType.Item)
					++nRemovedItemCount;

				RemoveBand(b);
			}

			// Covers the span from the lowest start to the highest end of the removed bands. When
			// nothing was removed, maxClip is still double.MinValue and the result is 0.
			removedExtent = (maxClip > 0 ? maxClip - minOrigin : 0);
			removedItemCount = nRemovedItemCount;
		}

		protected override void HandleBandCreated(IBand band)
		{
			base.HandleBandCreated(band);

			// Only bands placed past the previous extent add to CreatedExtent.
			if (TypedHandler.DidBandRequestIncreaseExtent)
				CreatedExtent += Dimensions.ExtentValue(band.ViewModel.Bounds);

			EnsurePageExtentIncludesAllBands();
		}

		private void EnsurePageExtentIncludesAllBands()	// the page extent must include all its bands because GetPageExtentWithoutLastBand() relies on this
		{
			IBand lastBand = AllBands.LastOrDefault();

			if (lastBand != null)
			{
				BandViewModel vm = lastBand.ViewModel;
				double extent = (Dimensions.ScrollOrientation == BandLayoutOrientation.Vertical ? vm.Height : ViewModel.Player.BandWidth);	// different extents for item and group bands cause layout to fail

				double newExtent = Dimensions.BoundaryValue(lastBand) + extent;

				// The page is stretched to the end of its last band, but only when that exceeds
				// the minimum; otherwise the explicit extent is cleared so the minimum applies.
				if (newExtent > Dimensions.MinExtentValue(Page))
					Dimensions.SetExtentValue(Page, newExtent);
				else
					Dimensions.ClearExtentValue(Page);
			}
		}

		public ContinuousScrollOperation PerformScroll(double currentBoundary, double delta)
		{
			ContinuousScrollOperation operation;

			// A positive delta moves the content toward larger offsets, which reveals earlier
			// rows, so it counts as a backward scroll.
			if (delta > 0)
				operation = new BackwardScrollOperation(this);
			else
				operation = new ForwardScrollOperation(this);

			operation.Perform(currentBoundary + delta);

			// Removal and appending may have changed the last band, so the page extent is
			// recomputed after the operation.
			EnsurePageExtentIncludesAllBands();

			return operation;
		}

		// override so that changes in the label text cause the page extent to be adjusted (making it longer when text gets longer)
		protected override void HandlePageLabelTextChanged(IEnumerable<Tuple<IBand, LabelViewModel>> bandsAndLabels)
		{
			base.HandlePageLabelTextChanged(bandsAndLabels);
			EnsurePageExtentIncludesAllBands();
		}

		protected override bool CanLastBandBeGroupBy { get { return true; } }
	}
}
