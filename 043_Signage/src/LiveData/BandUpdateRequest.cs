namespace Signage.LiveData
{
    /// <summary>Contains info about an existing BandViewModel laid out by a BandLayoutOperation.</summary>
    public class BandUpdateRequest : BandRequest
    {
        /// <summary>
        /// Carries the same data as a creation request, for a band that already exists.
        /// </summary>
        public BandUpdateRequest(BandViewModel bandViewModel, LiveDataRect prevBounds, BandLayoutDirection direction)
            : base(bandViewModel, prevBounds, direction) { }
    }
}
