/*
 * Data format that points at a piece of content by Guid instead of a URL; equality, hashing and
 * copying rest on that one ContentId.
 */
using System;

namespace ContentManager.DataModel
{
    [ExternalProperty(250)]
    public class MapDataFormat : DataFormat
    {
        [ExternalProperty("property_map")]
        public virtual Guid ContentId
        {
            get { return _contentId; }
            set { _contentId = value; }
        }

        /// <summary>
        /// No URL is needed, since the data is identified by ContentId.
        /// </summary>
        public override bool RequiresUrl => false;

        #region Overrides

        public override string ToString()
        {
            return "Map content: " + ContentId.ToString();
        }

        /// <summary>
        /// Uses an as-cast without an exact-type check, so a subclass instance with the same
        /// ContentId compares equal.
        /// </summary>
        public override bool Equals(object other)
        {
            bool result = false;
            var otherMap = other as MapDataFormat;

            if (otherMap != null)
            {
                result = ContentId == otherMap.ContentId;
            }
            return result;
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }

        /// <summary>
        /// Base state is copied first; a source of another type fails the cast.
        /// </summary>
        public override void Assign(object source)
        {
            if (this == source) return;
            base.Assign(source);
            var thatMap = (MapDataFormat)source;
            ContentId = thatMap.ContentId;
        }
        #endregion

        #region Private members

        private Guid _contentId = Guid.Empty;

        #endregion
    }
}
