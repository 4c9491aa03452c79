using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents part of a <see cref="Path"/> by reference.
    /// </summary>
    public class ArcRef : ICloneable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the index of the node from which the arc starts.
        /// </summary>
        public virtual int FromNodeIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the node to which the arc ends.
        /// </summary>
        public virtual int ToNodeIndex { get; set; }

        /// <summary>
        /// Gets or sets the inner points to be connected to reach from the start to the end of the arc.
        /// </summary>
        public virtual PointD[] InnerPoints { get; set; }

        /// <summary>
        /// Gets or sets the index of the <see cref="AreaRef"/> on the left side of the arc.
        /// </summary>
        public virtual int LeftAreaIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the <see cref="AreaRef"/> on the right side of the arc.
        /// </summary>
        public virtual int RightAreaIndex { get; set; }

        #endregion Properties

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="ArcRef" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The ArcRef to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Two arcs are equal only when both node indexes, both area indexes and every inner
            // point match in order; a subclass instance still compares by these five values.
            var that = obj as ArcRef;
            return that != null &&
                FromNodeIndex == that.FromNodeIndex &&
                ToNodeIndex == that.ToNodeIndex &&
                EqualsHelpers.ListEquals(InnerPoints, that.InnerPoints) &&
                LeftAreaIndex == that.LeftAreaIndex &&
                RightAreaIndex == that.RightAreaIndex;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            // A null point array hashes as zero, so a null array and a missing array give the same
            // hash as Equals would expect for two nulls.
            var innerPointsHash = (InnerPoints == null) ? 0 : HashHelper.GetHashCode(InnerPoints);
            return HashHelper.GetHashCode(
                FromNodeIndex,
                ToNodeIndex,
                innerPointsHash,
                LeftAreaIndex,
                RightAreaIndex);
        }

        #endregion Object overrides

        #region ICloneable Members

        /// <summary>
        /// Creates a new <see cref="ArcRef"/> object that is a non-destructive copy of the current instance.
        /// </summary>
        /// <returns><see cref="System.Object"/> clone.</returns>
        public virtual object Clone()
        {
            // The inner point array is copied, so changing points on the clone does not reach this
            // arc; the indexes are plain values.
            return new ArcRef
            {
                FromNodeIndex = FromNodeIndex,
                ToNodeIndex = ToNodeIndex,
                InnerPoints = CollectionsUtil.Clone(InnerPoints),
                LeftAreaIndex = LeftAreaIndex,
                RightAreaIndex = RightAreaIndex,
            };
        }

        #endregion ICloneable Members
    }
}
