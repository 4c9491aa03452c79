/*
 * Tracks an opacity that several sources set, clamping each value to 0..1 and multiplying them
 * together.
 */
using System.Collections.Generic;

namespace ZalvaTro.PlayerViewWpf.Transitions
{
    internal class OpacityProperty : MultiSourceProperty<double>
    {
        #region Ctors and such

        public OpacityProperty()
        {
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// With no sources the result is 1; sources of 0.5 and 0.4 give 0.2.
        /// </summary>
        protected override double ComputeValue(IEnumerable<double> sourceValues)
        {
            // Opacities of all sources combine multiplicatively.
            double result = 1d;
            foreach (double sourceValue in sourceValues)
                result *= sourceValue;
            return result;
        }

        /// <summary>
        /// E.g. -0.2 becomes 0 and 1.3 becomes 1; NaN fails both comparisons and passes through
        /// unchanged.
        /// </summary>
        protected override double ValidateValue(double value)
        {
            // Clamp to the valid opacity range.
            if (value < 0d)
                value = 0d;
            else if (value > 1d)
                value = 1d;
            return value;
        }

        #endregion
    }
}
