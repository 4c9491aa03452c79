/*
 * Holds one map marker's settings: an optional MapLocation, a field name and a static value. Floor
 * and Zone read through to that location, returning 0 or null when there is none, and their
 * setters create a default location first. Equality, hashing and Assign all work over the base
 * data, the two strings and the location. The dependent persistent items are the base's plus the
 * click behaviors.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
   public class MapMarkerData : FieldData
   {
      #region Fields

      private string _fieldName;
      private MapLocation _location;
      private string _staticValue;

      #endregion

      #region Constructors

      public MapMarkerData() { }

      #endregion

      #region Properties

      [XmlIgnore]
      [ExternalProperty("property_mapLocation")]
      public virtual MapLocation Location
      {
         get { return _location; }
         set { _location = value; }
      }

      /// <summary>
      /// Ensures an instance of <see cref="MapLocation"/> is created and is stored in
      /// <see cref="_location"/>.
      /// </summary>
      private void EnsureLocationExists()
      {
         if (_location == null)
            _location = new MapLocation();
      }
      /// <summary>
      /// Gets/sets the floor index of this marker's location.
      /// </summary>
      public virtual int Floor
      {
         // Reading does not create a location. On a new marker Floor reads 0 and _location stays
         // null; setting Floor = 2 creates a default MapLocation and stores floor 2 in it.
         get { return _location?.Floor ?? 0; }
         set
         {
            EnsureLocationExists();
            _location.Floor = value;
         }
      }

      /// <summary>
      /// Gets/sets the zone for this marker's location.
      /// </summary>
      public virtual string Zone
      {
         // Returns null when there is no location, without creating one.
         get { return _location?.Zone; }
         set
         {
            EnsureLocationExists();
            _location.Zone = value;
         }
      }

      [ExternalProperty("property_fieldName")]
      public virtual string FieldName
      {
         get { return _fieldName; }
         set { _fieldName = value; }
      }

      /// <summary>
      /// Gets/sets the static value used if the named <see cref="FieldName"/> is not
      /// present in the search results.
      /// </summary>
      [ExternalProperty("property_staticValue")]
      public virtual string StaticValue
      {
         get { return _staticValue; }
         set { _staticValue = value; }
      }

      #endregion

      #region object/Persistence Members

      /// <inherit-doc />
      public override bool Equals(object obj)
      {
         // The type test runs first, so base.Equals and the string matches only see another
         // MapMarkerData. The current-culture string comparison means case and culture rules of
         // the running thread apply.
         return obj is MapMarkerData that
            && base.Equals(obj)
            && Text.StringsMatch(FieldName, that.FieldName, StringComparison.CurrentCulture)
            && Text.StringsMatch(StaticValue, that.StaticValue, StringComparison.CurrentCulture)
            && LocationsMatch(that);
      }

      private bool LocationsMatch(MapMarkerData that)
      {
         // Two markers with no location match. A marker with no location never matches one that
         // has a location, so MapLocation.Equals is never called with null.
         if (Location is null)
            return that.Location is null;

         return that.Location is not null && Location.Equals(that.Location);
      }

      /// <inherit-doc />
      public override int GetHashCode()
      {
         // Combines the base hash with hashes of the three members Equals compares; Location is
         // passed as is and may be null.
         return HashHelper.GetHashCode(
            base.GetHashCode(),
            HashHelper.GetFuzzyHashCode(FieldName),
            HashHelper.GetFuzzyHashCode(StaticValue),
            Location
         );
      }

      /// <inherit-doc/>
      public override void Assign(object source)
      {
         // Assigning a marker to itself does nothing.
         if (this != source)
         {
            base.Assign(source);

            var otherObj = (MapMarkerData)source;
            // Without Cloning both markers hold the same MapLocation instance, so a later Floor or
            // Zone set on either marker changes the other as well.
            Location = Cloning ? Clone(otherObj.Location) : otherObj.Location;
            FieldName = otherObj.FieldName;
            StaticValue = otherObj.StaticValue;
         }
      }

      /// <inherit-doc/>
      protected override IList<ILevel> DependentPersistentItems
      {
         get
         {
            // The base list is copied before adding, so the click behaviors are never appended to
            // the list the base returns.
            var children = new List<ILevel>(base.DependentPersistentItems);
            children.AddRange(ClickBehaviors);
            return children;
         }
      }

      #endregion Persistence
   }
}
