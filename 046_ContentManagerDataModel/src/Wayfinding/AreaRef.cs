using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents an area in a <see cref="PathSystem"/> by reference.
    /// </summary>
    public class AreaRef : ICloneable
    {
        /// <summary>
        /// Gets or sets the attribute values.
        /// </summary>
        public virtual string[] AttributeValues { get; set; }

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="AreaRef" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The AreaRef to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on the attribute values in order; a null array on one side and
            // an empty array on the other go to the list helper to decide.
            var that = obj as AreaRef;
            return that != null &&
                EqualsHelpers.ListEquals(AttributeValues, that.AttributeValues);
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            // Null attribute values hash as zero, so two areas with null arrays hash alike.
            if (AttributeValues != null)
                return HashHelper.GetHashCode(AttributeValues);
            return 0;
        }

        #endregion Object overrides

        #region ICloneable Members

        /// <summary>
        /// Creates a new <see cref="AreaRef"/> object that is a non-destructive copy of the current instance.
        /// </summary>
        /// <returns><see cref="System.Object"/> clone.</returns>
        public virtual object Clone()
        {
            // The attribute array is copied so that the clone's values can be changed on their
            // own.
            return new AreaRef()
            {
                AttributeValues = CollectionsUtil.Clone(AttributeValues)
            };
        }

        #endregion ICloneable Members
    }
}
