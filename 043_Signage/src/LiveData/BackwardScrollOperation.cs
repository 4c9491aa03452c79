using System.Linq;

namespace Signage.LiveData
{
    /// <summary>
    /// Represents and carries out backward scroll operations.
    /// </summary>
    internal class BackwardScrollOperation : ContinuousScrollOperation
    {
        #region Fields
        private bool _hasPrevData;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BackwardScrollOperation"/> class.
        /// </summary>
        /// <param name="pageArranger">The page arranger.</param>
        public BackwardScrollOperation(ContinuousScrollPageArranger pageArranger)
            : base(pageArranger)
        {
        }

        private bool IsUsingGroupByBandsAndFirstBandIsItemBand
        {
            get
            {
                // With no bands at all, earlier data is assumed to exist.
                IBand firstBand = this.PageArranger.AllBands.FirstOrDefault();

                return
                    firstBand == null ||
                    ViewModel.Player.HasGroupBy && firstBand.ViewModel.BandType == BandType.Item;
            }
        }

        /// <summary>
        /// Computes the resulting boundary.
        /// </summary>
        protected override double ComputeResultingBoundary(double proposedBoundary, out bool didReachScrollLimit)
        {
            // Stored for HasBandsToLayOut, which reads this value after the boundary is computed.
            _hasPrevData = ViewModel.HasPrevPage || IsUsingGroupByBandsAndFirstBandIsItemBand;
            // The limit is hit only when no earlier data exists and the proposed boundary is
            // positive. The boundary is then clamped to 0: 40 becomes 0, while -15 passes through
            // unchanged.
            didReachScrollLimit = !_hasPrevData && proposedBoundary > 0;

            if (!didReachScrollLimit)
            {
                return proposedBoundary;
            }

            return 0;
        }

        /// <summary>
        /// Removes bands from logical and visual indexes due to scroll operation.
        /// </summary>
        protected override void RemoveBandsDueToScroll()
        {
            int itemCount;
            double backwardDelta;

            this.PageArranger.RemoveBandsDueToBackwardScroll(
                ResultingBoundary, this.PageContainerActualExtent, out itemCount, out backwardDelta);
            // Removed item bands no longer count as visible.
            ViewModel.VisibleItemBandCount -= itemCount;
        }

        /// <summary>
        /// Gets a value indicating whether there are bands to layout.
        /// </summary>
        protected override bool HasBandsToLayOut
        {
            get
            {
                // New bands are needed only when earlier data exists and a gap remains before the
                // first band.
                return _hasPrevData && ResultingBoundary > 0;
            }
        }

        /// <summary>
        /// Lays out bands.
        /// </summary>
        protected override void LayOutBands()
        {
            BandType bandType;
            LiveDataRect boundingBox;

            // The first current band anchors the reverse layout. With no bands, defaults are used.
            this.GetBandTypeAndBoundsOrDefault(
                this.PageArranger.AllBands.FirstOrDefault(), out bandType, out boundingBox);
            
            BandLayoutOperation layoutOperation = ViewModel.CreateBandLayoutOperation();
            layoutOperation.IsAppending = true;
            
            // Layout starts at the data item just before ViewModel.DataIndex and moves backwards.
            layoutOperation.LayOutBandsReverse(
                ViewModel.DataIndex - 1, -1, boundingBox, bandType, this.LayoutHandler);

            // The new bands go before the existing ones, so everything shifts by the created
            // extent to keep the visible position.
            TranslateBandsAndCompensateBoundary(this.PageArranger.CreatedExtent);

            // Negative, because the data index moves back by one per item band laid out. Three
            // bands give -3.
            AdjustViewModelIndexAndCompensateVisibleItemCount(-layoutOperation.ItemBandCount);
        }
    }
}
