/*
 * Base for the editor's renderers: each subclass implements Draw using the viewer and Graphics
 * passed at construction. Helpers convert map positions to GDI device points and draw a map
 * location either filled or outlined. A location that has variables is drawn as a square, and any
 * other as a circle.
 */
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ZalvaTro.Base;
using System.Drawing;

namespace ContentManager.UI.Wayfinding
{
  internal abstract class FeatureEditorRenderer
  {
    public abstract void Draw();

    protected FloorPlanViewer FloorPlanViewer => _floorPlanViewer;
    protected Graphics Graphics => _graphics;

    /// <summary>
    /// Only stored here; each subclass decides how it filters what it draws.
    /// </summary>
    public bool WantAnnotatedOnly { get; set; }

    public FeatureEditorRenderer( FloorPlanViewer floorPlanViewer, Graphics graphics )
    {
      _floorPlanViewer = floorPlanViewer;
      _graphics = graphics;
    }

    protected Point ActualToDevice( MapLocation location )
    {
      return _floorPlanViewer.ActualToDevice( location.Position )
        .PointIToGdiPoint();
    }

    protected Point ActualToDevice( PointD p )
    {
      return _floorPlanViewer.ActualToDevice( p )
        .PointIToGdiPoint();
    }

    protected void DrawMapLocation( MapLocation location, Brush brush, int radius )
    {
      Point p = ActualToDevice( location.Position );

      // The square is given radius + 1, so a radius of 4 draws a square of size 5, while other
      // locations get a circle of radius 4.
      if( location.HasVariables )
      {
        Graphics.FillSquare( brush, p, radius + 1 );
      }
      else
      {
        Graphics.FillCircle( brush, p, radius );
      }
    }

    protected void DrawMapLocation( MapLocation location, Pen pen, int radius )
    {
      Point p = ActualToDevice( location.Position );

      // Outline form of the same marker, with the same square-or-circle choice.
      if( location.HasVariables )
      {
        Graphics.DrawSquare( pen, p, radius + 1 );
      }
      else
      {
        Graphics.DrawCircle( pen, p, radius );
      }
    }

    private readonly FloorPlanViewer _floorPlanViewer;
    private readonly Graphics _graphics;
  }
}
