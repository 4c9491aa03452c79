using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents an <see cref="ArcRef"/> node by location.
    /// </summary>
    public class NodeRef : ICloneable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the location of the node.
        /// </summary>
        public virtual PointD Location { get; set; }

        #endregion Properties

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="NodeRef" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The NodeRef to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Location must not be null here, or Equals throws on the call to its Equals.
            var that = obj as NodeRef;
            if (that != null)
                return Location.Equals(that.Location);
            else
                return false;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            // A null location makes this throw, like Equals and ToString.
            return Location.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Location.ToString();
        }

        #endregion Object overrides

        #region ICloneable Members

        /// <summary>
        /// Creates a new <see cref="NodeRef"/> object that is a non-destructive copy of the current instance.
        /// </summary>
        /// <returns><see cref="System.Object"/> clone.</returns>
        public virtual object Clone()
        {
            // The location reference is shared with the clone, not copied.
            return new NodeRef
            {
                Location = this.Location
            };
        }

        #endregion ICloneable Members
    }
}
