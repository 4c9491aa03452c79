/*
 * Records a hit on a location row. It keeps the LocationManager and row index and looks up the map
 * location and asset from the manager each time they are read. Delete removes that row, and the
 * constructor rejects negative indexes.
 */
using System;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    internal class LocationHitTestInfo : FeatureHitTestInfo
    {
        private readonly LocationManager _locationManager;
        private readonly int _locationIndex;

        public override MapLocation MapLocation
        {
            get { return _locationManager.MapLocationFromRow(_locationIndex); }
        }

        public Asset AssetFromRow => _locationManager.AssetFromRow(_locationIndex);

        public override bool CanDelete
        {
            get { return true; }
        }

        public override void Delete()
        {
            _locationManager.DeleteLocationAt(_locationIndex);
        }

        public override string Description
        {
            get { return "Location Routing Attributes"; }
        }

        public LocationHitTestInfo(Point deviceLocation, int locationIndex, LocationManager locationManager)
            : base(deviceLocation)
        {
            if(locationIndex < 0)
                throw new ArgumentException("Location index must be non-negative", "locationIndex");
            _locationManager = locationManager;
            _locationIndex = locationIndex;
        }
    }
}
