using System;
using System.Collections.Generic;

namespace Signage.LiveData
{
    /// <summary>
    /// Compares bands according to scroll boundary position.
    /// </summary>
    /// <remarks>
    /// <para>In case both the normal boundary and the transverse boundary values overlap,
    /// the band is essentially a "miss".</para>
    /// </remarks>
    public class BandBoundaryComparer : IComparer<IBand>
    {
        private readonly DimensionComputer _dimensions;

        /// <summary>
        /// Initializes a new instance of the <see cref="BandBoundaryComparer"/> class.
        /// </summary>
        /// <param name="dimensions">
        /// The dimensions.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dimensions"/> was null.
        /// </exception>
        public BandBoundaryComparer(DimensionComputer dimensions)
        {
            // A null DimensionComputer is rejected here, since Compare dereferences it on every
            // call.
            if (dimensions == null)
            {
                throw new ArgumentNullException("dimensions");
            }

            _dimensions = dimensions;
        }

        /// <summary>
        /// Compares the specified objects.
        /// </summary>
        /// <param name="a">The first object to compare.</param>
        /// <param name="b">The second object to compare.</param>
        /// <returns>
        /// The relative order of the objects.
        /// </returns>
        public int Compare(IBand a, IBand b)
        {
            // Bands are ordered by scroll boundary, with the transverse boundary breaking ties.
            // Boundaries 10 and 10 with transverse values 5 and 20 put a first. Only a match on
            // both keys returns 0.
            double aBoundary = _dimensions.BoundaryValue(a);
            double bBoundary = _dimensions.BoundaryValue(b);

            int result = aBoundary.CompareTo(bBoundary);
            if (result == 0)
            {
                double aTransverseBoundary = _dimensions.TransverseBoundaryValue(a);
                double bTransverseBoundary = _dimensions.TransverseBoundaryValue(b);

                result = aTransverseBoundary.CompareTo(bTransverseBoundary);
            }

            return result;
        }
    }
}
