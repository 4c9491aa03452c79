/*
 * Represents a hit on one vertex of a path. It keeps the path's grid row index and the vertex
 * index, and looks both up through the PathManager each time MapLocation or Delete is used, so the
 * result follows the current grid rows and points.
 */
using ContentManager.DataModel;
using System.Drawing;

namespace ContentManager.UI.Wayfinding
{
    class PathPointHitTestInfo : FeatureHitTestInfo
    {
        public override MapLocation MapLocation => _pathManager.PathByIndex(this.PathIndex).PointAt(this.PathPointIndex);

        public int PathIndex { get; }

        public int PathPointIndex { get; }

        public override bool CanDelete => true;

        private readonly PathManager _pathManager;

        public override void Delete()
        {
            // RemovePathPoint clears the cached graph before removing the point, so the
            // intersections are rebuilt.
            _pathManager.RemovePathPoint(_pathManager.PathByIndex(this.PathIndex), this.PathPointIndex);
        }

        public override string Description
        {
            get { return "Path Point Routing Attributes"; }
        }

        public PathPointHitTestInfo(Point deviceLocation, int pathIndex, int pathPointIndex,
                                                                                PathManager pathManager)
            : base(deviceLocation)
        {
            _pathManager = pathManager;
            this.PathIndex = pathIndex;
            this.PathPointIndex = pathPointIndex;
        }
    }
}
