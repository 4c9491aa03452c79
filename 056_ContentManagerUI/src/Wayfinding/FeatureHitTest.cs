/*
 * Finds the feature under a device point by testing in priority order: locations, then paths, then
 * path intersections, then area arc points. It stops at the first kind that hits. A manager left
 * null is skipped, which is how the caller limits testing to visible layers. Run resets the result
 * and the running squared distance, so one instance can be reused; Info holds the last result, or
 * null on a miss.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Utilities;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MapLocation = ContentManager.DataModel.MapLocation;
using Path = ContentManager.DataModel.Wayfinding.Path;

namespace ContentManager.UI.Wayfinding
{
  internal class FeatureHitTest
  {
    public LocationManager LocationManager
    {
      get => _locationManager;
      set => _locationManager = value;
    }

    public PathManager PathManager
    {
      get => _pathManager;
      set => _pathManager = value;
    }

    public AreaManager AreaManager
    {
      get => _areaManager;
      set => _areaManager = value;
    }

    public FeatureHitTestInfo Info { get; private set; }

    public FeatureHitTest()
    {
    }

    /// <summary>
    /// Hit tests locations, paths, intersections, and areas.
    /// </summary>
    /// <param name="clientLocation">Mouse hit test location</param>
    public void Run( Point clientLocation )
    {
      _inputLocation = clientLocation;
      // A hit must be strictly closer than this, so the first location or path hit always
      // qualifies.
      _minDistance2 = double.MaxValue;

      Info = null;

      // Each later stage runs only if the earlier ones found nothing, so a location wins over a
      // path beneath it even when the path point is closer.
      TestLocations();

      if( Info == null )
      {
        TestPaths();

        if( Info == null )
        {
          TestIntersections();

          if( Info == null )
          {
            TestAreas();
          }
        }
      }
    }

    private void TestLocations()
    {
      if( LocationManager == null )
      {
        return;
      }

      int index = LocationManager.HitTestLocations( _inputLocation,
        out double distance2 );

      // The nearest-location search is done by LocationManager; a negative index means a miss.
      if( index >= 0 && distance2 < _minDistance2 )
      {
        Info = new LocationHitTestInfo( _inputLocation, index, LocationManager );
      }
    }

    private void TestPaths()
    {
      if( PathManager == null )
      {
        return;
      }

      // The paths are copied into a list so the loop can index them backwards.
      List<Path> paths = PathManager.CurrentPaths.ToList();

      // Arranged in z-order with topmost path tested first
      for( int index = paths.Count - 1; index >= 0; --index )
      {
        Path path = paths[index];

        int pointIndex = PathManager.HitTestPath( path, _inputLocation, out double distance2 );

        // A lower path replaces the current hit only if strictly closer, so on a tie the topmost
        // path keeps it.
        if( pointIndex >= 0 && distance2 < _minDistance2 )
        {
          _minDistance2 = distance2;
          // The path index is the position in the copied list, not in a filtered set.
          Info = new PathPointHitTestInfo( _inputLocation, index, pointIndex, PathManager );
        }
      }
    }

    private void TestIntersections()
    {
      if( PathManager == null )
      {
        return;
      }

      // The graph and its intersections are rebuilt first, so the tested vertices match the
      // current paths.
      PathManager.UpdateGraph();
      PathManager.ComputeGraphIntersections();

      IEnumerable<MapLocation> vertices = PathManager.CurrentIntersections.Select( x => x.Vertex );

      int index = PathManager.HitTestPathPoints( vertices, _inputLocation, out double distance2 );

      if( index >= 0 && distance2 < _minDistance2 )
      {
        Info = new IntersectionHitTestInfo( _inputLocation, index, PathManager );
      }
    }

    private void TestAreas()
    {
      if( AreaManager == null )
      {
        return;
      }

      // Coordinate convert
      PointD actualP = AreaManager.DeviceToActual( new PointI( _inputLocation.X,
        _inputLocation.Y ) );

      Arc arc = AreaManager.HitTestArcPoint( actualP, out int index );

      // Area hits have no distance comparison; any arc point the area manager reports is taken.
      if( arc != null )
      {
        Info = new ArcPointHitTestInfo( _inputLocation, arc, index, AreaManager );
      }
    }

    private Point _inputLocation;
    private double _minDistance2;

    private LocationManager _locationManager;
    private PathManager _pathManager;
    private AreaManager _areaManager;
  }
}
