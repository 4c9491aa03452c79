/*
 * Records a hit on a path intersection. The constructor looks up the entry at the given position
 * in PathManager.CurrentIntersections and uses its vertex as the hit's map location. These hits
 * can't be deleted, and their description names both crossing paths.
 */
using System.Drawing;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Base;

namespace ContentManager.UI.Wayfinding
{
    internal class IntersectionHitTestInfo : FeatureHitTestInfo
    {
        private readonly MapLocation _mapLocation;

        public override MapLocation MapLocation
        {
            get { return _mapLocation; }
        }

        public int IntersectionIndex
        {
            get;
        }

        public PathSystemIntersection Intersection
        {
            get;
        }

        public override bool CanDelete
        {
            get { return false; }
        }

        public override string Description
        {
            get { return "Intersection of " + Intersection.Path1.Name + " and " + Intersection.Path2.Name; }
        }

        public IntersectionHitTestInfo(Point deviceLocation, int intersectionIndex, PathManager pathManager) : base(deviceLocation)
        {
            // ElementAt walks the sequence, so an index outside CurrentIntersections throws here.
            Intersection = pathManager.CurrentIntersections.ElementAt(intersectionIndex);
            _mapLocation = Intersection.Vertex;
            IntersectionIndex = intersectionIndex;
        }
    }
}
