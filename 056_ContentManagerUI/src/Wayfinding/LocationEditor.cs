/*
 * Location-editing mode of the map. A Ctrl-click deletes the location it hits. A click on empty
 * map adds a location, and a click on an existing one selects it. The added or selected point
 * stays captured, so mouse moves drag it until the button is released. Clicks meant for route
 * attributes go to the base editor.
 */
using System.Windows.Forms;
using ContentManager.UI.ViewModels.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    internal class LocationEditor : FeatureEditor
    {
        private bool HasCapturedPoint
        {
            get { return _capturedPointIndex >= 0; }
        }

        /// <summary>
        /// -1 means nothing is captured. Otherwise the value is a row index in LocationManager.
        /// </summary>
        private int _capturedPointIndex = -1;

        public LocationEditor(LocationManager locationManager, PathManager pathManager, AreaManager areaManager, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer) :
            base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        {
            LocationManager.ClearSelectedLocation();
        }

        protected override bool HandleMouseDown(MouseEventArgs e)
        {
            if (IsMouseEventForRouteAttribute(e))
                return base.HandleMouseDown(e);
            // Any earlier capture is dropped first, so a Ctrl-click always ends with nothing
            // captured.
            ClearCapturedPoint();
            var hitIdx = LocationManager.HitTestLocations(e.Location);
            if (IsControlKeyPressed)
            {
                if(hitIdx >= 0)
                    LocationManager.DeleteLocationAt(hitIdx);
            }
            else if (hitIdx < 0)
            {
                var actual = DeviceToActual(e.Location);
                LocationManager.AddLocationGridRow(actual);
                // The new row's index is read back from SelectedLocationIndex, so this relies on
                // AddLocationGridRow selecting the row it adds.
                _capturedPointIndex = LocationManager.SelectedLocationIndex;
            }
            else
            {
                LocationManager.SelectedLocationIndex = hitIdx;
                _capturedPointIndex = hitIdx;
            }
            Invalidate();
            return true;
        }

        private void ClearCapturedPoint()
        {
            if (HasCapturedPoint)
            {
                _capturedPointIndex = -1;
                Invalidate();
            }
        }

        protected override bool HandleMouseMove(MouseEventArgs e)
        {
            if (HasCapturedPoint)
            {
                var location = DeviceToActual(e.Location);
                // Each mouse position is converted to actual coordinates and written straight into
                // the captured row.
                LocationManager.SetLocationGridRowPoint(_capturedPointIndex, location);

                Invalidate();
                return true;
            }

            return false;
        }

        protected override bool HandleMouseUp(MouseEventArgs e)
        {
            ClearCapturedPoint();
            // A mouse-up is always reported as handled, even when nothing was captured.
            return true;
        }

        protected override void InitializeLocationRenderer(LocationRenderer renderer)
        {
            base.InitializeLocationRenderer(renderer);
            // The point being dragged is highlighted. When nothing is captured, the manager's
            // selection is highlighted instead.
            renderer.SelectedLocationIndex = _capturedPointIndex >= 0 ? _capturedPointIndex : LocationManager.SelectedLocationIndex;
        }

        public override string InstructionsTitle
        {
            get
            {
                return "Edit Locations";
            }
        }

        public override string InstructionsBody
        {
            get
            {
                return @"* Click on the map to add locations.
* Add custom location attributes using the grid.
* Click and drag existing points to adjust their location.
* Hold Ctrl while clicking existing points to delete.
* Hold Ctrl and Shift while dragging to pan map.";
            }
        }
    }
}
