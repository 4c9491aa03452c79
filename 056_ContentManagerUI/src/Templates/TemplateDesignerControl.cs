/*
 * A user control that hosts a single FormatTemplateViewer in a design panel, below a strip with a
 * close button and an Actual Size checkbox. ShowViewer builds a viewer only when the scheduled
 * template differs from the current one; StopViewer disposes it and hides the control, and the
 * close button does the same and then raises DesignerUserStopped. Drag and mouse events from the
 * viewer are re-raised as this control's own events, so a host subscribes here and maps pointer
 * positions to levels with LevelFromLocation. _templateViewer is the one piece of shared state,
 * read by IsViewing, IsViewingItem and InvalidateViewer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Properties;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Templates {
  public partial class TemplateDesignerControl : UserControl {
    #region Constructors 

    public TemplateDesignerControl() {
      InitializeComponent();
    }

    #endregion

    #region Properties 

    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),]
    public int ControlPanelHeight {
      get => _designControlPanel.Height;
      set => _designControlPanel.Height = value;
    }

    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),]
    public bool IsViewing { get => _templateViewer != null; }

    #endregion Properties

    #region Methods 

    /// <summary>
    /// Returns true only when a new viewer was created. Passing the template already shown changes
    /// nothing and returns false; passing null stops any viewer, hides the control and returns
    /// false.
    /// </summary>
    public bool ShowViewer(ScheduledFormatTemplate selectedTemplate,
        IPlayerContext? context) {

      // finally, create a viewer for the template on a panel
      bool reloaded = false;

      // start a viewer with the scheduled template
      if (_templateViewer == null ||
           _templateViewer.ScheduledTemplate != selectedTemplate) {
        // see if a viewer exists already and destroy it if it does
        StopViewer();

        // now, have to make a new one
        if (selectedTemplate != null) {
          // Undoes the hiding done by StopViewer, which ran just before.
          _designContainer.Visible = true;
          _designContainer.Dock = DockStyle.Fill;

          Dock = DockStyle.Fill;
          Visible = true;

          // create the viewer
          _templateViewer = new FormatTemplateViewer(selectedTemplate, context) {
            AllowDrop = true,
          };
          // Forwarded through the handlers below to this control's own drag and mouse events.
          _templateViewer.DragOver += TemplateViewer_DragOver;
          _templateViewer.DragDrop += TemplateViewer_DragDrop;
          _templateViewer.MouseDown += TemplateViewer_MouseDown;
          _templateViewer.MouseClick += TemplateViewer_MouseClick;

          _designPanel.Controls.Add(_templateViewer);
          reloaded = true;

          // Setting the scroll to true makes the control lose its ability to be sized correctly.
          CheckDesignActualSize();
        }
      }

      return reloaded;
    }

    /// <summary>
    /// The field is cleared before Dispose, so IsViewing already reports false while the old viewer
    /// is being disposed. The control is hidden even when no viewer existed.
    /// </summary>
    public void StopViewer() {
      if (_templateViewer != null) {
        FormatTemplateViewer old = _templateViewer;
        _templateViewer = null;
        old.Dispose();
      }

      _designContainer.Visible = false;
      Visible = false;
    }

    #region Mouse
    
    /// <summary>
    /// e.Location is used as is, which is in viewer coordinates when e arrives through the
    /// forwarded viewer mouse events.
    /// </summary>
    public ILevel? LevelFromLocation(MouseEventArgs e) {
      FormatTemplateViewer viewer = _templateViewer;
      Point point = e.Location;
      return LevelFromLocation(point, viewer);
    }

    /// <summary>
    /// Drag events carry screen coordinates, so they are converted to viewer client coordinates
    /// first; this needs a viewer to exist.
    /// </summary>
    public ILevel? LevelFromLocation(DragEventArgs e) {
      FormatTemplateViewer viewer = _templateViewer;
      Point point = viewer.PointToClient(new Point(e.X, e.Y));
      return LevelFromLocation(point, viewer);
    }

    /// <summary>
    /// False when no viewer is shown.
    /// </summary>
    public bool IsViewingItem(Guid changedTemplateId) => _templateViewer != null &&
      _templateViewer.ScheduledTemplate.ContentUniqueId == changedTemplateId;

    public void InvalidateViewer()=>  _templateViewer?.Invalidate();

    /// <summary>
    /// Returns null when the point lies outside every region.
    /// </summary>
    private static ILevel? LevelFromLocation(Point point, FormatTemplateViewer viewer) {
      ILevel? result = null;
      FormatTemplateRegionViewer? regionViewer = viewer.RegionViewerAtLocation(point);
      if (regionViewer != null) {
        // Translates into region-local coordinates: a point (120,80) over a region whose bounds
        // start at (100,50) becomes (20,30).
        Point regionPoint = new Point(point.X - regionViewer.Bounds.Left, point.Y - regionViewer.Bounds.Top);
        // Falls back to the region itself when no finer level lies under the point.
        result = regionViewer.LevelFromLocation(regionPoint) ?? regionViewer.ScheduledRegion;
      }
      return result;
    }

    #endregion

    #region Events 

    public event EventHandler? DesignerUserStopped;

    private void OnDesignerUserStopped() => DesignerUserStopped?.Invoke(this, EventArgs.Empty);

    private void TemplateViewer_DragOver(object? sender, DragEventArgs e) => OnDragOver(e);

    private void TemplateViewer_DragDrop(object? sender, DragEventArgs e) => OnDragDrop(e);

    private void TemplateViewer_MouseDown(object? sender, MouseEventArgs e) => OnMouseDown(e);

    private void TemplateViewer_MouseClick(object? sender, MouseEventArgs e) => OnMouseClick(e);

    private void DesignActualSizeCheckBox_CheckedChanged(object? sender, EventArgs e) => CheckDesignActualSize();

    /// <summary>
    /// Runs after a viewer is created and whenever the checkbox changes, so a new viewer picks up
    /// the current Actual Size setting.
    /// </summary>
    private void CheckDesignActualSize() {
      // If operator says not, then turn off scroll so that the image shows full size
      if (_templateViewer != null) {
        _templateViewer.IsActualSize = designActualSizeCheckBox.Checked;
      }
      _designPanel.AutoScroll = designActualSizeCheckBox.Checked;
    }

    private void DesignerCloseButton_Click(object? sender, EventArgs e) {
      // The viewer is stopped before the event is raised, so handlers already see IsViewing as
      // false.
      StopViewer();
      OnDesignerUserStopped();
    }

    private FormatTemplateViewer? _templateViewer;

    #endregion

    #region Events - Designer

    /// <summary>
    /// Has no effect when no viewer is shown.
    /// </summary>
    private void DesignContainer_Resize(object? sender, EventArgs e) => _templateViewer?.CheckSize();

    #endregion

    #endregion Methods
  }
}
