namespace Signage.LiveData
{
    /// <summary>Base class for BandRequests, which contain info about new or existing BandViewModels creation/layout that BandLayoutOperations produce.</summary>
    public abstract class BandRequest
    {
        /// <summary>Constructs a new BandRequest.</summary>
        /// <param name="bandViewModel">The BandViewModel being created or updated.</param>
        /// <param name="prevBounds">The bounds of the previous BandViewModel as laid out, or LiveDataRect.Empty if it is the first BandViewModel.</param>
        /// <param name="direction">The direction in which the BandViewModel is laid out.</param>
        public BandRequest(BandViewModel bandViewModel, LiveDataRect prevBounds, BandLayoutDirection direction)
        {
            BandViewModel = bandViewModel;
            PrevBounds = prevBounds;
            Direction = direction;
        }

        /// <summary>Gets or sets whether the BandLayoutHandler has accepted the BandViewModel in the request.</summary>
        public bool Accepted { get; set; }

        /// <summary>Gets or sets whether this BandViewModel led to the last live data band being tiled horizontally.</summary>
        public bool DidTile { get; set; }

        /// <summary>Gets the bounds of the BandViewModel preceding the new BandViewModel, or LiveDataRect.Empty if it is the first one.</summary>
        public LiveDataRect PrevBounds { get; }

        /// <summary>Gets or sets whether the BandLayoutHandler should be prompted to begin a new tile.</summary>
        public bool WantNewTile { get; set; }

        /// <summary>Gets the direction in which LiveDataBandViewModels are laid out.</summary>
        public BandLayoutDirection Direction { get; }

        /// <summary>Gets the BandViewModel being created or updated.</summary>
        public BandViewModel BandViewModel { get; }
    }
}
