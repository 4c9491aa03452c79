/*
 * Serves as the base for the wayfinding editing modes drawn over a floor plan. The host forwards
 * mouse, context-menu and paint calls through the public MouseDown, MouseMove, MouseUp,
 * ContextMenu and Draw methods. These keep shared state, such as whether the button is held, and
 * then call virtual Handle and Initialize hooks that derived editors override. Hit testing builds
 * a FeatureHitTest limited to the layers the dialog view model shows, and the result drives both
 * the Shift+right-click attributes request and the Attributes/Delete context menu. Drawing
 * refreshes the path graph, then paints areas, paths, intersections and locations with renderers
 * coloured from the view model; Dispose must be called to detach from the view model.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
  /// <summary>
  /// Implements IDisposable because it owns a context menu and holds a subscription on the shared
  /// view model.
  /// </summary>
  internal abstract class FeatureEditor : INotifyPropertyChanged, IDisposable
  {
    public FeatureEditor( LocationManager locationManager, PathManager pathManager,
      AreaManager areaManager, WayfindingDialogViewModel dialogViewModel,
      FloorPlanViewer floorPlanViewer )
    {
      // One context menu is created here and reused; each right-click on a feature clears and
      // refills its items.
      _contextMenu = new ContextMenuStrip() { Name = "_featureEditorContextMenu" };
      // Starting with an empty string matches the Status setter's rule that Status is never null.
      _status = string.Empty;

      LocationManager = locationManager;
      PathManager = pathManager;
      AreaManager = areaManager;
      DialogViewModel = dialogViewModel;
      // From here on the view model holds a reference to this editor, until Dispose removes the
      // handler.
      DialogViewModel.PropertyChanged += DialogViewModel_PropertyChanged;
      FloorPlanViewer = floorPlanViewer;
    }

    /// <summary>
    /// DialogViewModel PropertyChanged event handler
    /// </summary>
    private void DialogViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      // Only the property name is passed on, so overrides react to which setting changed without
      // needing the sender.
      HandleDialogViewModelPropertyChanged( e.PropertyName );
    }

    /// <summary>
    /// Derived classes can override this method to handle a change in the DialogViewModel
    /// </summary>
    protected virtual void HandleDialogViewModelPropertyChanged( string propertyName )
    {
    }

    protected internal LocationManager LocationManager { get; }

    protected internal PathManager PathManager { get; }

    protected internal AreaManager AreaManager { get; }

    protected internal WayfindingDialogViewModel DialogViewModel { get; }

    protected internal FloorPlanViewer FloorPlanViewer { get; }

    /// <summary>
    /// Set by MouseDown and cleared by MouseUp before the matching virtual handler runs, so
    /// handlers and Draw see the button state of the current event.
    /// </summary>
    protected internal bool IsMouseDown { get; private set; }

    protected internal PointD DeviceToActual( Point deviceP )
    {
      // The GDI point is first converted to the viewer's integer point type, then mapped from
      // device to actual map coordinates.
      return FloorPlanViewer.DeviceToActual( ContentManager.Util.Forms.GdiPointToPointI( deviceP ) );
    }
    protected internal PointD DeviceToActual( PointI deviceP )
    {
      return FloorPlanViewer.DeviceToActual( deviceP );
    }

    protected internal PointI ActualToDevice( PointD actualP )
    {
      return FloorPlanViewer.ActualToDevice( actualP );
    }

    protected internal double ActualToDevice( double actualDistance )
    {
      // Scales a length, not a point, from map units to device units.
      return FloorPlanViewer.ActualToDevice( actualDistance );
    }

    protected internal PointF PixelsToDevice( PointD pixelP )
    {
      // Maps image pixel coordinates to device coordinates, narrowing both doubles to float for
      // GDI use.
      FloorPlanViewer.CoordinateSystem.PixelsToDevice( pixelP.X, pixelP.Y,
        out double deviceX, out double deviceY );

      return new PointF( (float)deviceX, (float)deviceY );
    }
    protected internal PointI DeviceToPixels( PointF deviceP )
    {
      // The float device point is rounded to the nearest whole point before it is mapped to image
      // pixels.
      return FloorPlanViewer.CoordinateSystem.DeviceToPixels( ContentManager.Util.Forms.GdiPointToPointI( Point.Round( deviceP ) ) );
    }

    protected bool IsMouseEventForRouteAttribute( MouseEventArgs e )
    {
      // Reads the global modifier state rather than the event args, together with the event's
      // button.
      return e.Button == MouseButtons.Right && IsShiftKeyPressed;
    }

    /// <summary>
    /// ModifierKeys is a flag set compared for equality, so Shift+Ctrl gives false here and in
    /// IsControlKeyPressed; only the single modifier held alone counts.
    /// </summary>
    protected internal bool IsShiftKeyPressed => Control.ModifierKeys == Keys.Shift;
    protected internal bool IsControlKeyPressed => Control.ModifierKeys == Keys.Control;

    public event EventHandler Invalidated;

    protected virtual void OnInvalidated( EventArgs e )
    {
      Invalidated?.Invoke( this, e );
    }

    protected internal void Invalidate()
    {
      // The host listens to Invalidated to repaint; editors call this after changing features.
      OnInvalidated( EventArgs.Empty );
    }

    public event EventHandler<RoutingAttributesEventArgs> EditRoutingAttributesRequested;

    protected virtual void OnEditRoutingAttributesRequested( RoutingAttributesEventArgs e )
    {
      EditRoutingAttributesRequested?.Invoke( this, e );
    }

    /// <summary>
    /// Activates path settings dialog
    /// </summary>
    protected void RequestEditRoutingAttributes( FeatureHitTestInfo info )
    {
      // Handlers run synchronously inside OnEditRoutingAttributesRequested and report edits
      // through the same event args, so the flag can be read right after.
      RoutingAttributesEventArgs e = new RoutingAttributesEventArgs( info );
      OnEditRoutingAttributesRequested( e );

      if( e.DidChangeFeatureAttributes )
      {
        // Nothing is written to the feature unless a handler marked the attributes as changed.
        e.CommitFeatureAttributes();

        // Extended attributes affect graph building and graph intersections.
        if( info is IntersectionHitTestInfo )
        {
          // Uses the same order as Draw and TestIntersections: the graph is rebuilt first, then
          // its intersections are computed from it.
          PathManager.InvalidateGraph();
          PathManager.UpdateGraph();
          PathManager.ComputeGraphIntersections();
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Derived classes can override this method to handle the event
    /// </summary>
    protected virtual void OnPropertyChanged( PropertyChangedEventArgs e )
    {
      PropertyChanged?.Invoke( this, e );
    }

    protected void RaisePropertyChanged( string propertyName )
    {
      OnPropertyChanged( new PropertyChangedEventArgs( propertyName ) );
    }

    public bool MouseDown( MouseEventArgs e )
    {
      // Set before the handler, so overrides and any Draw during the drag already see the button
      // as held.
      IsMouseDown = true;
      return HandleMouseDown( e );
    }

    protected virtual bool HandleMouseDown( MouseEventArgs e )
    {
      // Check for attributes command
      if( IsMouseEventForRouteAttribute( e ) )
      {
        FeatureHitTestInfo info = HitTestAssets( e.Location );

        // Attributes are only requested for hits that carry a map location; a miss, or a hit
        // without one, does nothing.
        if( info?.MapLocation != null )
        {
          RequestEditRoutingAttributes( info );
        }

        // Shift+right-click is reported as handled even when nothing was hit.
        return true;
      }

      return false;
    }

    public bool ContextMenu( Point clientLocation, Control clientControl )
    {
      FeatureHitTestInfo info = HitTestAssets( clientLocation );
      // On a miss no menu is built and false is returned, leaving the event to the caller.
      if( info == null )
      {
        return false;
      }

      return HandleContextMenu( clientLocation, clientControl, info );
    }

    protected virtual bool HandleContextMenu( Point clientLocation,
      Control clientControl, FeatureHitTestInfo hitTestInfo )
    {
      // The Tag carries the hit info to the item Click handlers, which read it back through the
      // item's Owner.
      _contextMenu.Tag = hitTestInfo;
      // Items from the previous right-click are removed before the hooks add the items for this
      // hit.
      _contextMenu.Items.Clear();
      InitializeContextMenu( _contextMenu, hitTestInfo );

      if( _contextMenu != null && _contextMenu.Items.Count > 0 )
      {
        // An empty menu is not shown, yet true is still returned because a feature was hit.
        _contextMenu.Show( clientControl, clientLocation );
      }

      return true;
    }

    /// <summary>
    /// Adds items to the context menu for the hit test info object that is about
    /// to be displayed.
    /// </summary>
    protected virtual void InitializeContextMenu( ContextMenuStrip contextMenu,
      FeatureHitTestInfo hitTestInfo )
    {
      // Attributes are offered only for hits with a map location, the same rule HandleMouseDown
      // applies.
      if( hitTestInfo.MapLocation != null )
      {
        ToolStripMenuItem attributesToolStripMenuItem = new ToolStripMenuItem
        {
          Name = "_featureEditorAttributesToolStripMenuItem",
          Text = "&Attributes",
        };
        attributesToolStripMenuItem.Click += AttributesToolStripMenuItem_Click;

        contextMenu.Items.Add( attributesToolStripMenuItem );
      }

      if( hitTestInfo.CanDelete )
      {
        ToolStripMenuItem deleteToolStripMenuItem = new ToolStripMenuItem()
        {
          Name = "_featureEditorDeleteToolStripMenuItem",
          Text = "&Delete"
        };
        deleteToolStripMenuItem.Click += DeleteToolStripMenuItem_Click;

        contextMenu.Items.Add( deleteToolStripMenuItem );
      }
    }

    /// <summary>
    /// Calls RequestEditRoutingAttributes for hit test object associated with the context menu item.
    /// </summary>
    private void AttributesToolStripMenuItem_Click( object sender, EventArgs e )
    {
      FeatureHitTestInfo info = HitTestInfoFromContextMenuItem( sender );
      RequestEditRoutingAttributes( info );
    }

    /// <summary>
    /// Calls Delete for hit test object associated with the context menu item.
    /// </summary>
    private void DeleteToolStripMenuItem_Click( object sender, EventArgs e )
    {
      FeatureHitTestInfo info = HitTestInfoFromContextMenuItem( sender );

      // CanDelete is checked again at click time, because the base Delete throws when it is false.
      if( info.CanDelete )
      {
        info.Delete();
        // Raises Invalidated so the host repaints without the deleted feature.
        Invalidate();
      }
    }

    private FeatureHitTestInfo HitTestInfoFromContextMenuItem( object sender )
    {
      // Recovers the hit info that HandleContextMenu stored in the menu's Tag; sender must be an
      // item of that menu.
      return (FeatureHitTestInfo)( (ToolStripMenuItem)sender ).Owner.Tag;
    }

    public FeatureHitTestInfo HitTestAssets( Point clientLocation )
    {
      FeatureHitTest hitTest = new FeatureHitTest();

      // A manager is set only for a visible layer; FeatureHitTest skips null managers, so hidden
      // features cannot be hit.
      if( DialogViewModel.WantViewLocations )
      {
        hitTest.LocationManager = LocationManager;
      }

      if( DialogViewModel.WantViewPaths )
      {
        hitTest.PathManager = PathManager;
      }

      if( DialogViewModel.WantViewAreas )
      {
        hitTest.AreaManager = AreaManager;
      }

      hitTest.Run( clientLocation );

      // Null when no visible feature lies under the point.
      return hitTest.Info;
    }

    public bool MouseMove( MouseEventArgs e )
    {
      return HandleMouseMove( e );
    }

    protected virtual bool HandleMouseMove( MouseEventArgs e )
    {
      return false;
    }

    public bool MouseUp( MouseEventArgs e )
    {
      // Cleared before the handler, so HandleMouseUp overrides already see the button as released.
      IsMouseDown = false;
      return HandleMouseUp( e );
    }

    protected virtual bool HandleMouseUp( MouseEventArgs e )
    {
      return false;
    }

    public string Status
    {
      get => _status;
      protected set
      {
        // Null is stored as an empty string, so setting null while Status is already empty raises
        // no event.
        if( value == null )
        {
          value = string.Empty;
        }

        // PropertyChanged is raised only when the text actually changes.
        if( _status != value )
        {
          _status = value;
          RaisePropertyChanged( StatusPropertyName );
        }
      }
    }

    public virtual void CompleteCurrentOperation()
    {
    }

    public virtual bool CanCloseHostDialog()
    {
      return true;
    }

    /// <summary>
    /// Computes graph, updates path intersections, calls HandleDraw
    /// </summary>
    /// <param name="g">Active graphics context</param>
    public void Draw( Graphics g )
    {
      // The graph is refreshed on every paint so the renderers draw the current paths.
      PathManager.UpdateGraph();

      // While a mouse button is held, intersections are not recomputed; the first paint after
      // release recomputes them.
      if( !IsMouseDown )
      {
        PathManager.ComputeGraphIntersections();
      }

      HandleDraw( g );
    }

    /// <summary>
    /// Draws areas, paths, intersections, locations.
    /// Derived classes can override to provide additional drawing behavior.
    /// </summary>
    protected virtual void HandleDraw( Graphics g )
    {
      // Paint order sets the stacking: areas at the bottom, then paths, intersections, and
      // locations on top.
      AreaRenderer areaRenderer = CreateAreaRenderer( g );
      DrawAreas( areaRenderer );

      PathRenderer pathRenderer = CreatePathRenderer( g );
      DrawPaths( pathRenderer );

      IntersectionRenderer intersectionRenderer = CreateIntersectionRenderer( g );
      DrawIntersections( intersectionRenderer );

      LocationRenderer locationRenderer = CreateLocationRenderer( g );
      DrawLocations( locationRenderer );
    }

    private AreaRenderer CreateAreaRenderer( Graphics g )
    {
      // New renderers are built on every paint and bound to this Graphics, so colours and the
      // annotated-only filter follow the view model's current values.
      AreaRenderer renderer = new AreaRenderer( AreaManager, FloorPlanViewer, g )
      {
        UnselectedArcColor = DialogViewModel.EditorAreaColor,
        SelectedArcColor = DialogViewModel.EditorSelectedPathColor,
        WantAnnotatedOnly = DialogViewModel.WantViewAnnotatedOnly,
      };

      // The hook runs after the view model values are applied, so an override can replace any of
      // them.
      InitializeAreaRenderer( renderer );

      return renderer;
    }

    protected virtual void InitializeAreaRenderer( AreaRenderer renderer )
    {
    }

    private void DrawAreas( AreaRenderer renderer )
    {
      // The renderer is built and initialised even when its layer is hidden; only Draw is skipped.
      if( DialogViewModel.WantViewAreas )
      {
        renderer.Draw();
      }
    }

    private PathRenderer CreatePathRenderer( Graphics g )
    {
      PathRenderer renderer = new PathRenderer( PathManager.CurrentPaths, FloorPlanViewer, g )
      {
        UnselectedPathColor = DialogViewModel.EditorUnselectedPathColor,
        SelectedPathColor = DialogViewModel.EditorSelectedPathColor,
        WantArrows = DialogViewModel.WantViewExtendedAttributes,
        WantAnnotatedOnly = DialogViewModel.WantViewAnnotatedOnly,
      };

      InitializePathRenderer( renderer );

      return renderer;
    }

    protected virtual void InitializePathRenderer( PathRenderer renderer )
    {
    }

    private void DrawPaths( PathRenderer renderer )
    {
      if( DialogViewModel.WantViewPaths )
      {
        renderer.Draw();
      }
    }

    private IntersectionRenderer CreateIntersectionRenderer( Graphics g )
    {
      IntersectionRenderer renderer = new IntersectionRenderer( PathManager, FloorPlanViewer, g )
      {
        IntersectionColor = DialogViewModel.EditorIntersectionColor,
        WantAnnotatedOnly = DialogViewModel.WantViewAnnotatedOnly,
      };

      InitializeIntersectionRenderer( renderer );

      return renderer;
    }

    protected virtual void InitializeIntersectionRenderer( IntersectionRenderer renderer )
    {
    }

    private void DrawIntersections( IntersectionRenderer renderer )
    {
      // Intersections belong to the paths layer, so they follow WantViewPaths rather than a
      // setting of their own.
      if( DialogViewModel.WantViewPaths )
      {
        renderer.Draw();
      }
    }

    private LocationRenderer CreateLocationRenderer( Graphics g )
    {
      // Select is deferred, so the locations are read from the current assets when the renderer
      // enumerates them.
      LocationRenderer renderer = new LocationRenderer( LocationManager.CurrentAssets.Select( x => x.Location ), FloorPlanViewer, g )
      {
        UnselectedLocationColor = DialogViewModel.EditorLocationColor,
        SelectedLocationColor = DialogViewModel.EditorSelectedLocationColor,
        WantAnnotatedOnly = DialogViewModel.WantViewAnnotatedOnly,
      };

      InitializeLocationRenderer( renderer );

      return renderer;
    }

    protected virtual void InitializeLocationRenderer( LocationRenderer renderer )
    {
    }

    private void DrawLocations( LocationRenderer locationRenderer )
    {
      if( DialogViewModel.WantViewLocations )
      {
        locationRenderer.Draw();
      }
    }

    public virtual string InstructionsTitle => "Wayfinding";

    /// <summary>
    /// Default instruction text; derived editors can override the title, this body and the cursor.
    /// </summary>
    public virtual string InstructionsBody => "* Store locations, paths, and areas for maps." + Environment.NewLine +
      "* Edit locations to record specific points such as offices, meeting rooms, or landmarks." + Environment.NewLine +
      "* Create and edit paths to record travel routes on the map." + Environment.NewLine +
      "* Create and edit areas to specify irregularly shaped spaces." + Environment.NewLine +
      "* Test route to calculate and view the best route between two points.";

    public virtual Cursor Cursor => Cursors.Cross;

    ~FeatureEditor()
    {
      // The finalizer passes false, so the base releases nothing there; the menu and subscription
      // are only released by an explicit Dispose.
      Dispose( false );
    }

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( _contextMenu != null )
        {
          _contextMenu.Dispose();
        }

        // Removing the handler drops the view model's reference to this editor and stops further
        // HandleDialogViewModelPropertyChanged calls.
        DialogViewModel.PropertyChanged -= DialogViewModel_PropertyChanged;
      }
    }

    private readonly ContextMenuStrip _contextMenu;
    /// <summary>
    /// The name raised in PropertyChanged for Status, so listeners can compare against it.
    /// </summary>
    public const string StatusPropertyName = nameof( Status );
    private string _status;
  }
}
