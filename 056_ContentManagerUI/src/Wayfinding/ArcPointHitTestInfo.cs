/*
 * Describes a hit on a point of an arc in the floor plan by storing the arc, the point index and
 * the AreaManager that owns them. Checking and performing deletion are both delegated to that
 * manager. Unlike other features, it has no map location. Its description is "Point N of arc",
 * followed by the first attribute value of the arc's right area when that area has attributes.
 */
using ZalvaTro.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    ///     Hit-test info for an arc (path) end point in the floor plan.
    /// </summary>
    internal class ArcPointHitTestInfo : FeatureHitTestInfo
    {
        private readonly AreaManager _areaManager;

        #region Public Properties

        public override ContentManager.DataModel.MapLocation MapLocation
        {
            // An arc point has no map location, so callers receive null here.
            get { return null; }
        }

        /// <summary>
        ///     Arc hit.
        /// </summary>
        public Arc Arc { get; }

        /// <summary>
        ///     PointIndex hit. This can be 0 or GetPointCount-i.
        /// </summary>
        public int PointIndex { get; }

        #endregion

        #region Public Methods

        public override bool CanDelete
        {
            get { return _areaManager.CanRemoveArcPointAt(Arc, PointIndex); }
        }

        /// <seealso cref="CanDelete" />
        public override void Delete()
        {
            // Delete checks CanDelete again, so calling it on a point the manager will not remove
            // does nothing.
            if (CanDelete)
                _areaManager.RemoveArcPoint(Arc, PointIndex);
        }

        public override string Description
        {
            get
            {
                var description = "Point " + PointIndex + " of arc";
                var rightArea = Arc.RightArea;
                // If RightArea is null, the null-conditional comparison is false, and no suffix is
                // added. For PointIndex 2 and a right area whose first attribute value is X, the
                // result is "Point 2 of arc X".
                if (rightArea?.AttributeValueCount > 0)
                    description += " " + rightArea.AttributeValueAt(0);
                return description;
            }
        }

        #endregion

        public ArcPointHitTestInfo(System.Drawing.Point deviceLocation, Arc arc, int pointIndex,
            AreaManager areaManager)
            : base(deviceLocation)
        {
            Arc = arc;
            PointIndex = pointIndex;
            _areaManager = areaManager;
        }
    }
}
