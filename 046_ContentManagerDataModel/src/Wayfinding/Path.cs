using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents a path in the <see cref="PathSystem"/>. A path is a sequential list
    /// of zero or more <see cref="MapLocation"/> objects, which is narrower than its length.
    /// </summary>
    [global::System.Serializable]
    public class Path : BaseLevel
    {
        #region Constructors

        /// <summary>
        /// Creates a new Path object.
        /// </summary>
        public Path() : base()
        {
        }

        #endregion Constructors

        #region Name

        /// <summary>
        /// Paths have no default name, so an unnamed path shows as null in ToString.
        /// </summary>
        protected override string DefaultName()
        {
            return null;
        }

        #endregion

        #region Properties

        private IList<MapLocation> _locations = new List<MapLocation>();
        /// <summary>
        /// Gets or sets the <see cref="MapLocation"/> objects representing
        /// this path.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_mapLocations")]
        public virtual IEnumerable<MapLocation> Locations
        {
            get
            {
                return _locations;
            }
            set
            {
                ProcessListChange(this._locations, value);
                // After new locations are set, each is given the path's floor and zone so every
                // point agrees with its path.
                UpdateLocationZones();
            }
        }

        /// <summary>
        /// Writes FloorIndex and Zone into every location; it must run after any change to the
        /// list, the floor or the zone.
        /// </summary>
        private void UpdateLocationZones()
        {
            foreach(var loc in this._locations)
            {
                loc.Floor = FloorIndex;
                loc.Zone = Zone;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MapLocation"/> objects representing this
        /// path for serialization.
        /// </summary>
        [global::System.Xml.Serialization.XmlArray("Locations")]
        public virtual MapLocation[] SerializableLocations
        {
            get
            {
                // A fresh array is built on each read, so changes to the serialized array do not
                // reach the path.
                return Locations.ToArray();
            }
            set
            {
                // The serializer's array is copied into a list and then given the path's floor and
                // zone.
                Locations = new List<MapLocation>(value);
            }
        }

        private int _floorIndex;
        /// <summary>
        /// Gets or sets the index of the <see cref="Floor"/> object
        /// associated with this path.
        /// </summary>
        [ExternalProperty("property_floor")]
        public virtual int FloorIndex
        {
            get
            {
                return _floorIndex;
            }
            set
            {
                _floorIndex = value;
                // Changing the floor moves every existing point to the new floor at once.
                UpdateLocationZones();
            }
        }

        private string _zone;
        /// <summary>
        /// Gets or sets the zone.
        /// </summary>
        [ExternalProperty("property_zone")]
        public virtual string Zone
        {
            get
            {
                return _zone;
            }
            set
            {
                _zone = value;
                // Changing the zone updates every existing point, as with the floor.
                UpdateLocationZones();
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
                _egressId = value;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds a new point to the end of the path.
        /// </summary>
        /// <param name="p">The location of the point.</param>
        /// <returns>The index of the added point.</returns>
        public virtual int AddPoint(PointD p)
        {
            // A new MapLocation is built from the coordinates so the caller's point is not shared;
            // it takes the path's floor and zone.
            _locations.Add(new MapLocation(p.X, p.Y) { Floor = FloorIndex, Zone = Zone }); // clone the p object
            return _locations.Count - 1;
        }

        /// <summary>
        /// Inserts a new point into the path at a specified position.
        /// </summary>
        /// <param name="index">The position at which to insert the point.</param>
        /// <param name="p">The location of the point.</param>
        /// <returns>The index of the new point.</returns>
        public virtual int InsertPoint(int index, PointD p)
        {
            // Index may be equal to Count to append; any larger value makes the list throw.
            _locations.Insert(index, new MapLocation(p.X, p.Y) { Floor = FloorIndex, Zone = Zone });
            return index;
        }

        /// <summary>
        /// Removes the point at the specified position.
        /// </summary>
        /// <param name="index">The position of the point to remove.</param>
        public virtual void RemovePointAt(int index)
        {
            _locations.RemoveAt(index);
        }

        /// <summary>
        /// Gets the <see cref="MapLocation"/> at the specified position.
        /// </summary>
        /// <param name="index">The position.</param>
        /// <returns>The <see cref="MapLocation"/> at the specified position.</returns>
        public virtual MapLocation PointAt(int index)
        {
            return this._locations[index];
        }

        /// <summary>
        /// Change the position of a point.
        /// </summary>
        /// <param name="index">The index of the point whose position should be changed.</param>
        /// <param name="value">The new point position.</param>
        public virtual void SetPoint(int index, PointD value)
        {
            // This moves the existing location object, so any other holders of that location see
            // the move.
            _locations[index].Position = value;
        }

        #endregion Methods

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="Path" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The Path to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as Path;
            if (that == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;

            // Location order matters: the same points in reverse order make a different path.
            return
                EqualsHelpers.ListEquals(Locations, that.Locations) &&
                EqualsHelpers.ObjectEquals(EgressId, that.EgressId) &&
                EqualsHelpers.ObjectEquals(Name, that.Name) &&
                EqualsHelpers.ObjectEquals(Zone, that.Zone) &&
                this.FloorIndex == that.FloorIndex;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(
              this.FloorIndex,
              this.EgressId,
              this.Name,
              this.Zone,
              EqualsHelpers.ListGetHashCode(this.Locations));
        }

        public override void Assign(object source)
        {
            if (object.ReferenceEquals(this, source)) return;
            base.Assign(source);

            var s = (Path)source;
            // When cloning, each location is deep copied; otherwise the two paths share location
            // objects.
            Locations = (Cloning) ? CloneEnumerable(s.Locations) : s.Locations;
            EgressId = s.EgressId;
            // Floor and zone are set after the locations, and each setter writes them into the new
            // locations again.
            FloorIndex = s.FloorIndex;
            Zone = s.Zone;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Returns a list of objects referenced by this object that
        /// do not belong to its parent but must be persisted separately.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Every location is persisted apart from the path, in path order.
                return (new List<ILevel>(base.DependentPersistentItems))
                  .Concat(Locations)
                  .ToList();
            }
        }

        #endregion Object overrides

        public virtual ZalvaTro.Wayfinding.Path ToImpl()
        {
            // Locations are converted lazily by Select, so the engine path reads the editor
            // locations as they are when it is enumerated.
            return new ZalvaTro.Wayfinding.Path
            {
                EgressId = this.EgressId,
                FloorIndex = this.FloorIndex,
                Name = Name,
                Zone = this.Zone,
                Locations = Locations.Select<MapLocation, ZalvaTro.Wayfinding.MapLocation>(
                    loc => loc.ToImpl())
            };
        }

        public static Path FromImpl(ZalvaTro.Wayfinding.Path impl)
        {
            // Name is carried over from the engine path, so a round trip keeps it.
            return new Path
            {
                EgressId = impl.EgressId,
                Name = impl.Name,
                FloorIndex = impl.FloorIndex,
                Zone = impl.Zone,
                Locations = impl.Locations.Select<ZalvaTro.Wayfinding.MapLocation, MapLocation>(
                    loc => MapLocation.FromImpl(loc))
            };
        }
    }
}
