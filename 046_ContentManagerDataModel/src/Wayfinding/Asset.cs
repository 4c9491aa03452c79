using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents an asset in the <see cref="PathSystem"/>.
    /// </summary>
    [global::System.Serializable]
    public class Asset : BaseLevel
    {
        #region Constructors

        public Asset() : base() { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets whether the name has been explicitly set or is defaulted.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            // An asset never reports an explicit name, so serialization treats the name as
            // defaulted.
            get
            {
                return false;
            }
        }

        private MapLocation _location;
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [ExternalProperty("property_mapLocation")]
        public virtual MapLocation Location
        {
            get
            {
                return _location;
            }
            set
            {
                ProcessChange(ref _location, value);
            }
        }

        /// <summary>
        /// The backing list starts empty, so Attributes is not null unless a null list is assigned.
        /// </summary>
        private IList<string> _attributes = new List<string>();
        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        [XmlIgnore()]
        [ExternalProperty("property_attributes")]
        public virtual IEnumerable<string> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                // Assignment goes through ProcessListChange into the same list object instead of
                // replacing it, so holders of the old list reference see the new contents.
                ProcessListChange(_attributes, value);
            }
        }

        public virtual void AddAttribute(string attribute)
        {
            _attributes.Add(attribute);
        }

        public virtual void RemoveAttributeAt(int index)
        {
            _attributes.RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the attributes for serialization.
        /// </summary>
        [XmlArray("Attributes")]
        public virtual string[] SerializableAttributes
        {
            get
            {
                // A fresh array is built on each read, so changing the serialized array does not
                // change the asset.
                return (new List<string>(Attributes)).ToArray();
            }
            set
            {
                // A null value from the serializer would throw here, since the list constructor
                // rejects null.
                Attributes = new List<string>(value);
            }
        }

        private string _egressId;
        /// <summary>
        /// Gets or sets the egress ID.
        /// </summary>
        [ExternalProperty("property_egressId")]
        public virtual string EgressId
        {
            get
            {
                return _egressId;
            }
            set
            {
                ProcessChange(ref _egressId, value);
            }
        }

        /// <summary>
        /// Gets the dependent persistent items.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var result = new List<ILevel>(base.DependentPersistentItems);
                if (Location != null)
                    result.Add(Location);
                return result;
            }
        }

        #endregion Properties

        #region Object overrides

        /// <summary>
        /// Gets a text representation of the asset, suitable only for display purposes.
        /// </summary>
        /// <returns>A text representation of the asset.</returns>
        public override string ToString()
        {
            // Where the decimal separator is a comma, fields are joined with a semicolon so
            // numbers inside the location text stay readable; for example "(1,5; 2,5);E1;door".
            char delimiter = (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == ",")
                ? ';' : ',';

            string result = (Location == null) ? "(null)" : Location.ToString();
            if (! string.IsNullOrEmpty(EgressId))
                result += delimiter + EgressId;
            if (Attributes != null && Attributes.Any())
                result += delimiter + string.Join(delimiter.ToString(), Attributes);

            return result;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Asset" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The Asset to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as Asset;
            if (that == null) return false;
            // The reference check comes after the type check, so an identical object still needs
            // to be an Asset to be equal.
            if (object.ReferenceEquals(this, obj)) return true;

            return ZalvaTro.Base.EqualsHelpers.ListEquals(Attributes, that.Attributes) &&
              ZalvaTro.Base.EqualsHelpers.ObjectEquals(Location, that.Location) &&
              ZalvaTro.Base.EqualsHelpers.ObjectEquals(EgressId, that.EgressId);
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            return ZalvaTro.Base.HashHelper.GetHashCode(
              Location,
              EgressId,
              ZalvaTro.Base.HashHelper.GetHashCode(Attributes)
              );
        }

        public override void Assign(object source)
        {
            if (object.ReferenceEquals(this, source)) return;
            base.Assign(source);

            var s = (Asset)source;
            // When cloning, the location is deep copied so the two assets do not share one
            // MapLocation.
            Location = Cloning ? Clone(s.Location) : s.Location;
            Attributes = Cloning ? CloneEnumerable(s.Attributes) : s.Attributes;

            EgressId = s.EgressId;
        }

        public virtual ZalvaTro.Wayfinding.Asset ToImpl()
        {
            // Location must be set before conversion, as ToImpl is called on it with no null
            // check.
            return new ZalvaTro.Wayfinding.Asset
            {
                EgressId = this.EgressId,
                Location = Location.ToImpl(),
                Attributes = this.Attributes
            };
        }

        /// <summary>
        /// This returns a new asset and leaves the current instance unchanged.
        /// </summary>
        public virtual Asset FromImpl(ZalvaTro.Wayfinding.Asset impl)
        {
            return new Asset
            {
                EgressId = impl.EgressId,
                Location = MapLocation.FromImpl(impl.Location),
                Attributes = impl.Attributes
            };
        }
        #endregion Object overrides
    }
}
