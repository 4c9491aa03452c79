/*
 * Draws a floor's locations on the plan: first every location (or only those with variables when
 * WantAnnotatedOnly is set) with the unselected brush and radius, then the selected location on
 * top with the selected brush and larger radius. The brushes are created for each Draw call and
 * disposed when it ends, even if drawing throws.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// LocationRenderer implements drawing for the location setup page.
    /// This includes drawing for navigation features and egresses.
    /// </summary>
    class LocationRenderer : FeatureEditorRenderer
    {
        private readonly List<MapLocation> _allLocations;
        private RendererDrawingObjects _drawingObjects;

        public LocationRenderer(IEnumerable<MapLocation> locations, FloorPlanViewer floorPlanViewer, Graphics graphics) :
            base(floorPlanViewer, graphics)
        {
            // The locations are copied to a list so that SelectedLocationIndex can index them.
            _allLocations = locations.ToList();
        }

        public override void Draw()
        {
            // The drawing objects exist only during Draw; DrawSelectedLocation depends on them and
            // must not be called outside it.
            _drawingObjects = new RendererDrawingObjects(UnselectedLocationColor, SelectedLocationColor);
            try
            {
                foreach (var location in LocationsToDraw)
                    DrawMapLocation(location, _drawingObjects.UnselectedBrush, LocationRadius);
                DrawSelectedLocation();
            }
            finally
            {
                _drawingObjects?.Dispose();
            }
            _drawingObjects = null;
        }

        private IEnumerable<MapLocation> LocationsToDraw
        {
            get
            {
                IEnumerable<MapLocation> locations = _allLocations;
                if (WantAnnotatedOnly)
                    locations = locations.Where(loc => loc.HasVariables);
                return locations;
            }
        }

        private void DrawSelectedLocation()
        {
            if (SelectedLocationIndex < 0)
                return;
            // The index refers to the unfiltered list; an out-of-range index is logged and nothing
            // is highlighted.
            if (SelectedLocationIndex >= _allLocations.Count)
            {
                global::Logging.Logger.ErrorFormat("LocationRenderer: SelectedLocationIndex {0} is outside range of _locations.Count={1}.", SelectedLocationIndex, _allLocations.Count);
                return;
            }
            DrawMapLocation(_allLocations[SelectedLocationIndex], _drawingObjects.SelectedBrush, SelectedLocationRadius);
        }

        /// <summary>
        /// -1 means no location is highlighted.
        /// </summary>
        public int SelectedLocationIndex { get; set; } = -1;

        public Color UnselectedLocationColor { get; set; }
        public Color SelectedLocationColor { get; set; }
        public int LocationRadius { get; set; } = 6;
        public int SelectedLocationRadius { get; set; } = 8;
    }
}
