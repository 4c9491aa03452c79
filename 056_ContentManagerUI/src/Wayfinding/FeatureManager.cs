/*
 * Base for wayfinding feature managers sharing the dialog view model and floor plan viewer. Floor
 * data and the selected floor index are read live from the view model. Changes to those two
 * properties are routed to virtual hooks, and other property changes are ignored. Coordinate
 * conversion goes through the viewer, Invalidated and SelectionChanged notify the host, and
 * HitTestPoints finds the nearest point within a device-space radius.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace ContentManager.UI.Wayfinding
{
  internal abstract class FeatureManager
  {
    protected WayfindingDialogViewModel DialogViewModel => _dialogViewModel;

    protected FeatureManager( WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer )
    {
      _dialogViewModel = dialogViewModel;
      // The handler reacts only to FloorData and SelectedFloorIndex.
      _dialogViewModel.PropertyChanged += DialogViewModel_PropertyChanged;

      _floorPlanViewer = floorPlanViewer;
    }

    /// <summary>
    /// Read through the view model on each access, so it always reflects the current floor data.
    /// </summary>
    protected FloorData FloorData => _dialogViewModel.FloorData;

    protected int SelectedFloorIndex => _dialogViewModel.SelectedFloorIndex;

    public PointD DeviceToActual( PointI devicePoint )
    {
      return _floorPlanViewer.DeviceToActual( devicePoint );
    }

    public PointI ActualToDevice( PointD actualPoint )
    {
      return _floorPlanViewer.ActualToDevice( actualPoint );
    }

    public double ActualToDevice( double actualDistance )
    {
      return _floorPlanViewer.ActualToDevice( actualDistance );
    }

    public event EventHandler Invalidated;

    protected virtual void OnInvalidated( EventArgs e )
    {
      Invalidated?.Invoke( this, e );
    }

    /// <summary>
    /// Raises Invalidated so the host repaints.
    /// </summary>
    protected void Invalidate()
    {
      OnInvalidated( EventArgs.Empty );
    }

    public event EventHandler SelectionChanged;

    protected virtual void OnSelectionChanged( EventArgs e )
    {
      SelectionChanged?.Invoke( this, e );
    }


    /// <summary>
    /// DialogViewModel.PropertyChanged event handler
    /// </summary>
    private void DialogViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      switch( e.PropertyName )
      {
      case nameof( WayfindingDialogViewModel.FloorData ):
        HandleFloorDataChanged();
        break;

      case nameof( WayfindingDialogViewModel.SelectedFloorIndex ):
        HandleSelectedFloorIndexChanged();
        break;
      }
    }

    protected virtual void HandleFloorDataChanged()
    {
    }

    protected virtual void HandleSelectedFloorIndexChanged()
    {
    }

    public int HitTestPoints( IEnumerable<PointD> points, Point devicePoint, double searchRadius,
      out double distance2 )
    {
      // These defaults describe a miss, -1 and double.MaxValue, which is also the result for an
      // empty sequence.
      int retVal = -1;
      distance2 = double.MaxValue;

      // Distances are compared squared, in device pixels, so no square root is needed.
      double searchRadius2 = searchRadius * searchRadius;

      // Points are mapped to device coordinates lazily, as the loop enumerates them.
      var devicePoints = points.Select( pathPoint => ActualToDevice( pathPoint ) );

      int index = 0;

      foreach( PointI pt in devicePoints )
      {
        double x2 = devicePoint.X - pt.X;
        double y2 = devicePoint.Y - pt.Y;

        double d2 = x2 * x2 + y2 * y2;

        // A point must be strictly inside the radius and strictly closer than the best so far, so
        // ties keep the earlier index. With radius 5 the limit is 25: an offset of (3,4) gives 25
        // and is rejected, while (3,3) gives 18 and is accepted.
        if( d2 < searchRadius2 && d2 < distance2 )
        {
          retVal = index;
          distance2 = d2;
        }

        ++index;
      }

      return retVal;
    }

    private readonly WayfindingDialogViewModel _dialogViewModel;
    private readonly FloorPlanViewer _floorPlanViewer;
  }
}
