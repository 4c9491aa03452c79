/*
 * Stores how a marker image is placed: the image URL, a maximum width and height, and a horizontal
 * and vertical offset. Each setter hands the new value and a readable label to ProcessChange from
 * the base class. Equals and GetHashCode compare the same five values. Assign copies them from
 * another MarkerImage, and copies the URL object only when the base class reports Cloning.
 * DependentPersistentItems adds the URL to the base list, so it is saved on its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ContentManager.Util;

namespace ContentManager.DataModel.Wayfinding
{
    [global::System.Serializable]
    public class MarkerImage : BaseLevel, ICloneable
    {
        public MarkerImage()
        {
        }

        #region Properties

        /// <summary>
        /// A new instance starts with a DynamicUrl whose deployment behavior is CopySource, so
        /// ImageUrl is not null unless a caller sets it to null.
        /// </summary>
        private DynamicUrl _imageUrl = new DynamicUrl(DeploymentBehavior.CopySource);
        [ExternalProperty("property_location",
          ExternalPropertyAttribute.TabType.General, true, 1)]
        public virtual DynamicUrl ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                // The image URL, like the size and offset setters, goes through change tracking.
                ProcessChange(ref _imageUrl, value, "Image URL");
            }
        }

        private double _maxWidth;
        [ExternalProperty("property_width",
          ExternalPropertyAttribute.TabType.General, true, 10)]
        public virtual double MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                // Like the other numeric setters, this passes a label that names the property,
                // here "Max Width".
                ProcessChange(ref _maxWidth, value, "Max Width");
            }
        }

        private double _maxHeight;
        [ExternalProperty("property_height",
          ExternalPropertyAttribute.TabType.General, true, 11)]
        public virtual double MaxHeight
        {
            get
            {
                return _maxHeight;
            }
            set
            {
                ProcessChange(ref _maxHeight, value, "Max Height");
            }
        }

        private double _offsetX;
        [ExternalProperty("property_horizontalOffset",
          ExternalPropertyAttribute.TabType.General, true, 20)]
        public virtual double OffsetX
        {
            get
            {
                return _offsetX;
            }
            set
            {
                ProcessChange(ref _offsetX, value, "Offset X");
            }
        }

        private double _offsetY;
        [ExternalProperty("property_verticalOffset",
          ExternalPropertyAttribute.TabType.General, true, 21)]
        public virtual double OffsetY
        {
            get
            {
                return _offsetY;
            }
            set
            {
                ProcessChange(ref _offsetY, value, "Offset Y");
            }
        }

        #endregion Properties

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="MarkerImage" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The MarkerImage to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as MarkerImage;
            // Returning false here also covers null and any object that is not a MarkerImage.
            if (that == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;

            // The doubles are compared with ==, so 10.0 and 10.0 match but any tiny rounding
            // difference counts as unequal.
            return
                ZalvaTro.Base.EqualsHelpers.ObjectEquals(ImageUrl, that.ImageUrl) &&
                MaxWidth == that.MaxWidth &&
                MaxHeight == that.MaxHeight &&
                OffsetX == that.OffsetX &&
                OffsetY == that.OffsetY;
        }

        /// <summary>
        /// Hashes the same five values that Equals compares, so instances that are equal get the
        /// same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return ZalvaTro.Base.HashHelper.GetHashCode(
              ImageUrl,
              MaxWidth,
              MaxHeight,
              OffsetX,
              OffsetY);
        }

        public override void Assign(object source)
        {
            // Assigning an instance to itself does nothing, so base.Assign is never run against
            // its own source.
            if (object.ReferenceEquals(this, source)) return;
            base.Assign(source);

            // The cast throws InvalidCastException when source is not a MarkerImage.
            var s = (MarkerImage)source;
            // When Cloning is set, this gets its own copy of the URL. Otherwise both instances
            // share the same DynamicUrl object.
            ImageUrl = (Cloning) ? Clone(s.ImageUrl) : s.ImageUrl;
            MaxWidth = s.MaxWidth;
            MaxHeight = s.MaxHeight;
            OffsetX = s.OffsetX;
            OffsetY = s.OffsetY;
        }

        /// <summary>
        /// Returns a list of objects referenced by this object that
        /// do not belong to its parent but must be persisted separately.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Copies the base list before adding, so the list from the base class is never
                // changed.
                var result = new List<ILevel>(base.DependentPersistentItems);
                // With a null URL, the result is just the base items.
                if (ImageUrl != null)
                    result.Add(ImageUrl);
                return result;
            }
        }
        #endregion Object overrides
    }
}
