/*
 * Floors mode of the feature editor, which keeps all of FeatureEditor's shared behaviour and only
 * shows a hand cursor over the map.
 */
using System.Windows.Forms;
using ContentManager.UI.ViewModels.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    internal class FloorsEditor : FeatureEditor
    {
        public FloorsEditor(LocationManager locationManager, PathManager pathManager, AreaManager areaManager, WayfindingDialogViewModel dialogViewModel, 
            FloorPlanViewer floorPlanViewer) :
            base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        { }

        public override Cursor Cursor
        {
            get { return Cursors.Hand; }
        }
    }
}
