/*
 * Built-in field holding a dynamic URL. Equality, hashing and the description all come from that
 * URL, and two instances are equal when EqualsHelpers.ObjectEquals finds their locations equal.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class UrlBuiltin : FieldDataBuiltin
    {
        private DynamicUrl _location;

        /// <summary>
        /// Starts with a default DynamicUrl rather than null.
        /// </summary>
        public UrlBuiltin()
        {
            _location = new DynamicUrl();
        }

        public UrlBuiltin(string url) => _location = new DynamicUrl(url);

        #region Properties

        [ExternalProperty("property_location")]
        public DynamicUrl Location
        {
            // The setter accepts any value, null included, so Location can be null.
            get => _location;
            set => _location = value;
        }

        #endregion

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            UrlBuiltin other = obj as UrlBuiltin;

            if (other == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            return EqualsHelpers.ObjectEquals(_location, other.Location);
        }

        public override int GetHashCode() => EqualsHelpers.ObjectGetHashCode(this.Location);

        #endregion

        #region Overrides of FieldDataBuiltin

        public override string Description => $"URL[{this.Location}]";

        #endregion
    }
}
