/*
 * Manages the bands on one live data page. CreateBand places a band, reusing a removed band of the
 * same type when one is pooled, and RemoveBand moves bands back into that pool. A label text
 * change on a grow-to-fit label triggers a relayout from the earliest affected band: its bounds
 * are updated, later bands are repositioned until the layout handler declines one, the remainder
 * are trimmed, more bands are laid out, and BandsChanged fires when bands were removed or added.
 * The constructor subscribes to the page's label event, and Dispose(true) unsubscribes, clears the
 * page and disposes the pooled bands.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Signage.LiveData
{
    public class PageArranger : IDisposable
    {
        private readonly IBandCreator _bandCreator;
        /// <summary>
        /// Pool of bands taken off the page; RemoveBand fills it, RecycleBand takes from it and
        /// DisposeOfRecycledBands empties it.
        /// </summary>
        private readonly List<IBand> _recycledBands = new List<IBand>();

        public FreeFormLayoutHandler LayoutHandler { get; }
        public LiveDataViewModel ViewModel { get; }
        public LiveDataPage Page { get; }
        public IEnumerable<IBand> AllBands
        {
            get { return Page.AllBands; }
        }
        public IEnumerable<IBand> ItemBands
        {
            get { return Page.ItemBands; }
        }

        public PageArranger(FreeFormLayoutHandler layoutHandler, LiveDataViewModel liveDataViewModel,
            LiveDataPage page, IBandCreator bandCreator)
        {
            LayoutHandler = layoutHandler;
            ViewModel = liveDataViewModel;
            Page = page;
            _bandCreator = bandCreator;
            // This subscription is removed only in Dispose(true); the finalizer path leaves it in
            // place.
            Page.LabelTextChanged += Page_LabelTextChanged;
        }

        #region Public Methods

        public virtual void BeforeLayout()
        {
        }

        public virtual void AfterLayout()
        {
        }

        // Add a new band to the the page.
        public void CreateBand(BandCreationRequest request)
        {
            // If there's a recycled band of the correct type, then use it. Otherwise create a new band.
            var band = RecycleBand(request.BandViewModel.BandType);
            // A recycled band still holds its previous view model state, so its dimensions, its
            // field values from the shared container and, for item bands, its highlight state are
            // refreshed from the request.
            if (band != null)
            {
                band.ViewModel.AssignDimensions(request.BandViewModel);
                band.ViewModel.UpdateFieldDataValues(ViewModel.Container, null);
                if (band.ViewModel.BandType == BandType.Item)
                {
                    band.ViewModel.UpdateHighlightedIndex(request.DataIndex, ViewModel.HighlightedIndices);
                }
            }
            else
            {
                band = _bandCreator.CreateBand(Page, request.BandViewModel);
            }

            // The position is copied for both recycled and newly created bands.
            band.ViewModel.Left = request.BandViewModel.Left;
            band.ViewModel.Top = request.BandViewModel.Top;
            // Media retrieval is enabled here and disabled again in RemoveBand before the band
            // enters the pool.
            band.ViewModel.CanRetrieveMedia = true;
            // Forward layout appends at the end of the page; any other direction inserts at index
            // 0, ahead of the existing bands.
            if (request.Direction == BandLayoutDirection.Forward)
            {
                Page.AddBand(band);
            }
            else
            {
                Page.InsertBand(0, band);
            }

            HandleBandCreated(band);
        }

        /// <summary>
        /// Called after the band has been added or inserted, so an override sees it already on the
        /// page.
        /// </summary>
        protected virtual void HandleBandCreated(IBand band) { }

        protected void RemoveBand(IBand band)
        {
            band.ViewModel.CanRetrieveMedia = false;
            Page.RemoveBand(band);
            _recycledBands.Add(band);
        }

        private IBand RecycleBand(BandType bandType)
        {
            // Takes the first pooled band whose type matches; null means none of that type is
            // pooled and the caller must create one.
            var band = _recycledBands.Find(b => b.ViewModel.BandType == bandType);
            if (band != null)
            {
                _recycledBands.Remove(band);
            }

            return band;
        }

        void Page_LabelTextChanged(object sender, PageLabelEventArgs e)
        {
            HandlePageLabelTextChanged(e.BandsAndLabels);
        }

        protected virtual void HandlePageLabelTextChanged(IEnumerable<Tuple<IBand, LabelViewModel>> bandsAndLabels)
        {
            // Only grow-to-fit labels can change a band's size, so other label changes are
            // ignored. The query is deferred and is enumerated again in MinBandIndexOnPage.
            var bands = from bandAndLabel in bandsAndLabels
                        where bandAndLabel.Item2.SizeBehavior == ContentManager.DataModel.TextSizeBehavior.GrowToFit
                        select bandAndLabel.Item1;
            if (!bands.Any())
            {
                return;
            }

            // For bands at page indices 4 and 2, the result is 2; bands not found on the page are
            // logged and skipped, and -1 means none were found.
            int minBandIndex = MinBandIndexOnPage(Page, bands);
            if (minBandIndex < 0)
            {
                Logging.Logger.Error("FreeFormLayoutHandler.HandlePageLabelTextChanged: minBandIndex < 0.");
                return;
            }

            UpdateBandBounds(minBandIndex);
        }

        private int MinBandIndexOnPage(LiveDataPage page, IEnumerable<IBand> bands)
        {
            int result = -1;
            foreach (var band in bands)
            {
                int index = page.IndexOfBand(band);
                if (index < 0)
                {
                    Logging.Logger.ErrorFormat("FreeFormLayoutHandler.HandlePageLabelTextChanged: band {0} not found.", band);
                    continue;
                }

                // result < 0 accepts the first band found; after that only smaller indices replace
                // it.
                if (result < 0 || index < result)
                {
                    result = index;
                }
            }

            return result;
        }

        private void UpdateBandBounds(int startIndex)
        {
            // Update the specified band height.
            var band = Page.BandAt(startIndex);
            // The start band is updated with LiveDataRect.Empty as its previous bounds, and the
            // handler's return value is not checked for it.
            var request = new BandUpdateRequest(band.ViewModel, LiveDataRect.Empty, BandLayoutDirection.Forward);
            this.LayoutHandler.HandleUpdateRequest(request);

            // Update the bounds of each subsequent band.
            int lastAffectedBandIndex = UpdateSubsequentBandBounds(startIndex + 1, band.ViewModel.Bounds);

            // Remove excess bands
            int removeCount = Page.BandCount - 1 - lastAffectedBandIndex;
            // With 10 bands and the last affected band at index 6, removeCount is 3, dropping
            // indices 7 to 9; when every band was updated it is 0.
            int removedBandCount = RemoveExcessBands(removeCount);

            // Try to lay out more bands.
            int bandCountAdded = LayOutMoreBands();

            // Bounds changes alone raise nothing; the event fires only when bands were removed or
            // added.
            if (removedBandCount > 0 || bandCountAdded > 0)
            {
                OnBandsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each band is placed after the bounds of the one before it. The loop stops at the first
        /// band the handler declines, and if it declines the first one, bandIndex - 1 is returned.
        /// </summary>
        private int UpdateSubsequentBandBounds(int bandIndex, LiveDataRect prevBounds)
        {
            // Return the index of the last band affected.

            int lastBandIndex = bandIndex - 1;
            for (int index = bandIndex; index < Page.BandCount; index++)
            {
                var request = new BandUpdateRequest(Page.BandAt(index).ViewModel, prevBounds, BandLayoutDirection.Forward);
                if (!this.LayoutHandler.HandleUpdateRequest(request))
                {
                    break;
                }

                lastBandIndex = index;
                prevBounds = request.BandViewModel.Bounds;
            }

            return lastBandIndex;
        }

        private int RemoveExcessBands(int removeCount)
        {
            int removedBandCount = 0;
            // Bands are removed from the end of the page, and the loop stops early if the page
            // runs out of bands.
            for (int iBand = 0; iBand < removeCount; iBand++)
            {
                var band = Page.AllBands.LastOrDefault();
                if (band == null) { break; } // Break for loop.
                RemoveBand(band);
                ++removedBandCount;
            }

            // Don't leave a group-by band as the last band on the page.
            if (!this.CanLastBandBeGroupBy)
            {
                // Only one trailing group-by band is removed; if the band now last is also
                // group-by, it stays.
                var band = Page.AllBands.LastOrDefault();
                if (band != null && band.ViewModel.BandType == BandType.GroupBy)
                {
                    RemoveBand(band);
                    ++removedBandCount;
                }
            }

            return removedBandCount;
        }

        /// <summary>
        /// Subclasses override this to let a group-by band end the page.
        /// </summary>
        protected virtual bool CanLastBandBeGroupBy
        {
            get { return false; }
        }

        private int LayOutMoreBands()
        {
            // Only item bands consume data rows: with DataIndex 20 and 5 item bands on the page,
            // layout continues from row 25.
            int nextDataIndex = ViewModel.DataIndex + Page.ItemBands.Count();
            var endmostBand = Page.AllBands.LastOrDefault();
            var endmostBandViewModel = (endmostBand != null) ? endmostBand.ViewModel : null;
            // On an empty page, layout starts from empty bounds with the Item band type and
            // IsAppending false.
            var endmostBandBounds = (endmostBandViewModel == null) ? LiveDataRect.Empty : endmostBandViewModel.Bounds;
            var endmostBandType = (endmostBandViewModel != null) ? endmostBandViewModel.BandType : BandType.Item;
            var layoutOp = this.ViewModel.CreateBandLayoutOperation();
            layoutOp.IsAppending = (endmostBand != null);
            layoutOp.LayOutBandsForward(nextDataIndex, -1, endmostBandBounds, endmostBandType, this.LayoutHandler);
            // The sum of both band counts is how many bands were added; UpdateBandBounds uses it
            // to decide whether to raise BandsChanged.
            return layoutOp.GroupByBandCount + layoutOp.ItemBandCount;
        }

        public void ClearPage()
        {
            Page.Clear();
        }

        public event EventHandler BandsChanged;

        protected virtual void OnBandsChanged(EventArgs e)
        {
            // The delegate is copied to a local first, so a handler detached between the null
            // check and the call cannot cause a null invocation.
            var temp = this.BandsChanged;
            if (null != temp)
            {
                temp(this, e);
            }
        }

        public bool IsDisposed { get; private set; }

        ~PageArranger()
        {
            // With false, Dispose only marks the instance disposed and does no cleanup.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return immediately.
            if (this.IsDisposed) { return; }
            if (disposing)
            {
                Page.LabelTextChanged -= Page_LabelTextChanged;
                this.Page.Clear();

                this.DisposeOfRecycledBands();
            }

            this.IsDisposed = true;
            return;
        }

        private void DisposeOfRecycledBands()
        {
            // The pool is emptied before the loop; each band is disposed if it implements
            // IDisposable, and its view model is disposed as well.
            var bandsToDispose = _recycledBands.ToList();
            _recycledBands.Clear();
            foreach (var band in bandsToDispose)
            {
                (band as IDisposable)?.Dispose();
                band.ViewModel?.Dispose();
            }
        }

        #endregion Public Methods

        /// <summary>
        /// (Re)populate the dynamic variables that are bound on the page.
        /// </summary>
        public void UpdatePageValues(int startIndex, int eventCount, ZalvaTro.Download.LiveData.LiveDataContainer container, ZalvaTro.Download.Context.VariableSetEventArgs variableSetEventArgs)
        {
            // Walks the bands in page order. Only item bands advance dataIndex, so a group-by band
            // reads the same row as the item band after it. With startIndex 8, eventCount 10 and
            // bands [GroupBy, Item, Item, Item], rows 8, 8 and 9 are set, and the last band is
            // skipped.
            int dataIndex = startIndex;
            this.Page.BeginUpdate();
            foreach (var bandVM in this.AllBands.Select(x => x.ViewModel))
            {
                if (dataIndex >= eventCount) { break; }
                container.SetEvent(dataIndex);
                bandVM.UpdateFieldDataValues(container, variableSetEventArgs);
                if (bandVM.BandType == BandType.Item)
                {
                    ++dataIndex;
                }
            }
            this.Page.EndUpdate();
        }
    }
}
