/*
 * Hosts the modal editor for wayfinding floor plans. The screen has a map panel drawn by a
 * FloorPlanViewer, a column of tool buttons, and a side pane whose panel, caption and instructions
 * follow the selected tool. Mouse input on the map goes first to the zoom control, then to the
 * active FeatureEditor, and otherwise to the viewer for panning; holding Ctrl+Shift skips the
 * editor. The view model is the shared state: its PropertyChanged events drive repaints and viewer
 * styling, and the location, path and area managers bind their grids to it and store edits back
 * when a floor-data commit is requested. Each tool switch builds a new editor and disposes the
 * previous one, and import and export commit pending grid edits before they touch FloorData.
 */
using ContentManager;
using ContentManager.Util;
using ZalvaTro.Base;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContentAlignment = System.Drawing.ContentAlignment;
using FontStyle = System.Drawing.FontStyle;
using Orientation = System.Windows.Forms.Orientation;

namespace ContentManager.UI.Wayfinding
{
	/// <summary>
	/// Implements IMessageFilter only to see every key-up in the application, which clears the
	/// key-repeat latch that ProcessCmdKey sets.
	/// </summary>
	internal class WayfindingDialog : Form, IMessageFilter
	{
        /// <summary>
        /// Side panels for the tools, listed in the same order as _toolButtons; only the panel for
        /// the selected tool is made visible.
        /// </summary>
        private readonly Panel[] _toolPanels;
        /// <summary>
        /// Tool buttons; when no floor is selected, every button except Floors is hidden.
        /// </summary>
        private readonly ToolStripButton[] _toolButtons;
        private readonly WayfindingDialogViewModel _viewModel;
        /// <summary>
        /// Keeps one tool button selected at a time; once OnLoad has run, its SelectedButtonChanged
        /// event rebuilds the active editor.
        /// </summary>
        private readonly Controls.ToolStripButtonGroup _toolButtonGroup;
        /// <summary>
        /// Active tool editor. It is replaced and disposed on every tool switch and stays null
        /// until the first switch in OnLoad.
        /// </summary>
        FeatureEditor _currEditor;
        private readonly FloorPlanViewer _floorPlanViewer;
        private readonly Controls.DoubleBufferedPanel _mapPanel;
        private readonly DynamicUrls.DynamicUrlListEditor _floorListEditor;
        private readonly Controls.TabbablePropertyGrid _settingsPropertyGrid;
        private readonly Controls.TabbablePropertyGrid _coordinateSystemPropertyGrid;
        private readonly ZoomControl _zoomControl;
        /// <summary>
        /// Map coordinates of the last mouse move over the map, kept so Copy Current Coordinates
        /// (Ctrl+W) can use them after the pointer has stopped moving.
        /// </summary>
        PointD _currentActualP;
        /// <summary>
        /// Set in OnLoad; until then painting and floor-change handling return at once.
        /// </summary>
        private bool _isLoaded;
        private readonly LocationManager _locationManager;
        private readonly PathManager _pathManager;
        private readonly AreaManager _areaManager;
        /// <summary>
        /// Latch so that a held key, which repeats through ProcessCmdKey, acts only once per press;
        /// it is cleared by any WM_KEYUP seen in PreFilterMessage.
        /// </summary>
        private bool _isCmdKeyRepeating;
        /// <summary>
        /// Modifier combination that hands mouse input to the viewer. It is compared for equality
        /// with ModifierKeys, so Ctrl+Shift+Alt does not count.
        /// </summary>
        private const Keys PanZoomKey = Keys.Shift | Keys.Control;

        private IContainer components;
        private Button _okButton;
        private Button _cancelButton;
        private SplitContainer _mainSplitContainer;
        private ContextMenuStrip _locationGridHeaderMenu;
        private ToolStripMenuItem _locationGridHeaderAddAttributeMenuItem;
        private ToolStripMenuItem _locationGridHeaderEditAttributeMenuItem;
        private ToolStripTextBox _locationGridHeaderEditNameTextMenuItem;
        private ToolStripMenuItem _locationGridHeaderDeleteAttributeMenuItem;
        private ContextMenuStrip _locationGridCellMenu;
        private ToolStripMenuItem _locationGridDeleteLocationMenuItem;
        private MenuStrip _mainMenu;
        private ToolStripMenuItem _viewMenu;
        private ToolStripMenuItem _viewLocationsMenuItem;
        private ToolStripMenuItem _viewPathsMenuItem;
        private ToolStripMenuItem _viewAreasMenuItem;
        private ToolStripMenuItem _viewExtendedAttributesMenuItem;
        private ToolStripMenuItem _viewAnnotatedOnlyMenuItem;
        private ToolStripMenuItem _viewYouAreHereMenuItem;
        private ToolStripMenuItem _editMenu;
        private ToolStripMenuItem _editCopyCurrentCoordinatesMenuItem;
        private ToolStripMenuItem _toolsMenu;
        private ToolStripMenuItem _toolsEditorSettingsMenuItem;
        private ToolStripMenuItem _toolsTransformCoordinatesMenuItem;
        private ToolStripMenuItem _toolsImportMenuItem;
        private ToolStripMenuItem _toolsExportMenuItem;
        private ToolStripSeparator _viewSeparatorMenuItem1;
        private ToolStripMenuItem _viewHelpMenuItem;
        private ToolStrip _mainToolStrip;
        private Label _mouseCoordinatesLabel;
        private ContextMenuStrip _areaGridHeaderMenu;
        private ToolStripMenuItem _areaGridHeaderAddAttributeMenuItem;
        private ToolStripMenuItem _areaGridHeaderEditAttributeMenuItem;
        private ToolStripTextBox _areaGridHeaderEditNameTextMenuItem;
        private ToolStripMenuItem _areaGridHeaderDeleteAttributeMenuItem;
        private SplitContainer _sideSplitContainer;
        private Label _instructionsTitleLabel;
        private TextBox _instructionsBodyTextBox;
        private ToolStripSeparator _toolsSeparator1;
        private ToolStripButton _settingsToolStripButton;
        private ToolStripButton _locationsToolStripButton;
        private ToolStripButton _pathsToolStripButton;
        private ToolStripButton _areasToolStripButton;
        private ToolStripButton _coordinateSystemToolStripButton;
        private Panel _locationsPanel;
        private FlowLayoutPanel _locationsButtonPanel;
        private Button _locationsAddAttributeButton;
        private DataGridView _locationGrid;
        private DataGridViewTextBoxColumn locationGridXColumn;
        private DataGridViewTextBoxColumn locationGridYColumn;
        private DataGridViewTextBoxColumn locationGridZoneColumn;
        private DataGridViewTextBoxColumn locationGridEgressIdColumn;
        private Label _toolPanelCaptionLabel;
        private Panel _pathsPanel;
        private FlowLayoutPanel _pathsButtonPanel;
        private Button _pathsCreateButton;
        private Button _pathsDeleteButton;
        private DataGridView _pathGrid;
        private DataGridViewTextBoxColumn pathGridNameColumn;
        private DataGridViewTextBoxColumn pathGridZoneColumn;
        private Panel _areasPanel;
        private FlowLayoutPanel _areasButtonPanel;
        private Button _areasCreateButton;
        private Button _areasDeleteButton;
        private DataGridView _areaGrid;
        private DataGridViewTextBoxColumn _areaGridIndexColumn;
        private Panel _coordinateSystemPanel;
        private FlowLayoutPanel _coordinateSystemButtonPanel;
        private ComboBox _coordinateSystemPreserveComboBox;
        private Panel _settingsPanel;
        private ToolStripButton _testRouteToolStripButton;
        private Panel _testRoutePanel;
        private TextBox _testRouteTextBox;
        private Label _toolStatusLabel;
        private ToolStripButton _floorsToolStripButton;
        private Panel _floorsPanel;

        /// <summary>
        /// Builds the designer controls, then adds a double-buffered map panel to the left split
        /// pane in code and wires its mouse, resize and paint events. The FloorPlanViewer is
        /// created over this panel here, so it already exists when the public constructor styles it
        /// and hands it to the managers.
        /// </summary>
        private WayfindingDialog()
        {
            InitializeComponent();
            InitializeCoordinateSystemPreserveComboBox();
            // Docked to fill, so the size given here only applies until the first layout pass.
            _mapPanel = new Controls.DoubleBufferedPanel
            {
                Dock = DockStyle.Fill,
                Location = new Point(0, 0),
                Margin = new Padding(0),
                Name = "_mapPanel",
                Size = new Size(660, 586)
            };
            _mainSplitContainer.Panel1.Controls.Add(_mapPanel);
            _floorPlanViewer = new Wayfinding.FloorPlanViewer(_mapPanel);
            _mouseCoordinatesLabel.Text = string.Empty;
            // The header rename boxes are made single-line, so Enter never inserts a line break
            // and is left to the KeyDown handler, which treats it as the commit key.
            _locationGridHeaderEditNameTextMenuItem.AcceptsReturn = false;
            _locationGridHeaderEditNameTextMenuItem.AcceptsTab = false;
            _locationGridHeaderEditNameTextMenuItem.TextBox.Multiline = false;
            _locationGridHeaderEditNameTextMenuItem.KeyDown += LocationGridHeaderEditNameTextMenuItem_KeyDown;
            _areaGridHeaderEditNameTextMenuItem.AcceptsReturn = false;
            _areaGridHeaderEditNameTextMenuItem.AcceptsTab = false;
            _areaGridHeaderEditNameTextMenuItem.TextBox.Multiline = false;
            _areaGridHeaderEditNameTextMenuItem.KeyDown += AreaGridHeaderEditNameTextMenuItem_KeyDown;
            _mapPanel.MouseDown += MapPanel_MouseDown;
            _mapPanel.MouseMove += MapPanel_MouseMove;
            _mapPanel.MouseUp += MapPanel_MouseUp;
            _mapPanel.Resize += MapPanel_Resize;
            _mapPanel.Paint += MapPanel_Paint;
        }

        /// <summary>
        /// Mirrors the view model's workspace color onto the map panel background. It runs at the
        /// end of construction and again whenever EditorWorkspaceColor changes.
        /// </summary>
        private void UpdateWorkspaceColor()
        {
            _mapPanel.BackColor = _viewModel.EditorWorkspaceColor;
        }

        /// <summary>
        /// Item order matters: CoordinateSystemEditor_QueryPreserveBehavior casts SelectedIndex
        /// straight to CoordinateSystemPreserveBehavior, so the first item maps to the enum value 0
        /// and the second to 1. Index 0 is selected by default.
        /// </summary>
        private void InitializeCoordinateSystemPreserveComboBox()
        {
            _coordinateSystemPreserveComboBox.BeginUpdate();
            _coordinateSystemPreserveComboBox.Items.Clear();
            _coordinateSystemPreserveComboBox.Items.Add("Preserve pixel coordinates");
            _coordinateSystemPreserveComboBox.Items.Add("Preserve real-world coordinates");
            _coordinateSystemPreserveComboBox.EndUpdate();
            _coordinateSystemPreserveComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Order of setup: the property grids are created and placed in their panels, the form
        /// joins message filtering, view-model events are hooked, the tool arrays and renderer are
        /// built, and the viewer is styled before the managers receive it. After that the menus,
        /// bounds, zoom control and grid layout are synced to the current state.
        /// </summary>
        public WayfindingDialog(WayfindingDialogViewModel viewModel) : this()
        {
            _settingsPropertyGrid = new Controls.TabbablePropertyGrid(); // must initialize before dialog is displayed
            InitializeSettingsPropertyGrid();
            _coordinateSystemPropertyGrid = new Controls.TabbablePropertyGrid(); // must initialize before dialog is displayed
            InitializeCoordinateSystemPropertyGrid();

            // Registers the form for application-wide message filtering; OnFormClosed removes it
            // again.
            Application.AddMessageFilter(this);

            _viewModel = viewModel;
            // Loads the editor colors before anything reads them, for example UpdateWorkspaceColor
            // at the end of this constructor.
            _viewModel.LoadEditorSettings();
            _viewModel.FloorDataCommitRequested += ViewModel_FloorDataCommitRequested;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            _viewModel.QueryFloorDelete += ViewModel_QueryFloorDelete;
            _viewModel.SelectedItemChanged += ViewModel_SelectedItemChanged;
            // Both arrays list the tools in the same order: Floors, Locations, Paths, Areas,
            // Coordinate System, Test Route, Settings.
            _toolPanels = new Panel[] { _floorsPanel, _locationsPanel, _pathsPanel, _areasPanel, _coordinateSystemPanel, _testRoutePanel, _settingsPanel };
            _toolButtons = new ToolStripButton[] { _floorsToolStripButton, _locationsToolStripButton, _pathsToolStripButton, _areasToolStripButton, _coordinateSystemToolStripButton, _testRouteToolStripButton, _settingsToolStripButton };
            _toolButtonGroup = new Controls.ToolStripButtonGroup(_toolButtons);
            // The custom renderer gives the checked tool button a highlighted background, so the
            // current tool stays visible in the strip.
            _mainToolStrip.Renderer = new SelectedToolButtonRenderer(_toolButtons);
            InitializeFloorPlanViewer();
            _floorListEditor = new DynamicUrls.DynamicUrlListEditor();
            InitializeFloorListEditor();
            // All three managers share the same view model and viewer. They must exist before
            // OnLoad, which subscribes to their events, and before any tool editor, which receives
            // all three.
            _locationManager = new LocationManager(_locationGrid, _viewModel, _floorPlanViewer);
            _pathManager = new PathManager(_pathGrid, _viewModel, _floorPlanViewer);
            _areaManager = new AreaManager(_areaGrid, _viewModel, _floorPlanViewer);
            // Pushes the view model's current flags into the View menu check marks. The view model
            // is the source of truth, and the menu only reflects it.
            HandleWantViewLocationsChanged();
            HandleWantViewPathsChanged();
            HandleWantViewAreasChanged();
            HandleWantViewExtendedAttributesChanged();
            HandleWantViewAnnotatedOnlyChanged();
            HandleWantViewYouAreHereChanged();
            // The Help item has no Checked value set in the designer, so the instructions pane
            // starts collapsed.
            UpdateHelpVisibility();
            // Restores the saved bounds only when both width and height are positive. An empty
            // default Rectangle (0 x 0) is skipped, which leaves the designer size and the
            // CenterParent start position in effect.
            Rectangle bounds = Properties.Settings.Default.WayfindingDialogBounds;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                Bounds = bounds;
            }
            // The zoom control is painted over the map by MapPanel_Paint and gets first chance at
            // mouse-down in MapPanel_MouseDown.
            _zoomControl = new ZoomControl(_floorPlanViewer)
            {
                ButtonSize = new Size(23, 23),
                CanClose = false,
            };
            UpdateZoomControl();
            _zoomControl.ZoomInClick += ZoomControl_ZoomInClick;
            _zoomControl.ZoomOutClick += ZoomControl_ZoomOutClick;
            // Places each grid below its button strip now; the Resize handlers of the button
            // panels keep them in place later.
            UpdateLocationGridSize();
            UpdatePathGridSize();
            UpdateAreaGridSize();
            UpdateCoordinateSystemPropertyGridSize();
            UpdateWorkspaceColor();
        }
        
        /// <summary>
        /// Copies the zoom and close button positions and the close permission from the view model.
        /// It runs again whenever any of those three properties change.
        /// </summary>
        private void UpdateZoomControl()
        {
            _zoomControl.ZoomButtonLocation = _viewModel.ZoomControlLocation;
            _zoomControl.CloseButtonLocation = _viewModel.CloseControlLocation;
            _zoomControl.CanClose = _viewModel.CanUserClose;
        }

        /// <summary>
        /// Raised by the managers. Only the path and area managers drive delete buttons that depend
        /// on the selection, but any manager's change repaints the map.
        /// </summary>
        private void Manager_SelectionChanged(object sender, EventArgs e)
        {
            if (sender == _pathManager)
            {
                UpdatePathsDeleteButtonEnabled();
            }
            else if (sender == _areaManager)
            {
                UpdateAreasDeleteButtonEnabled();
            }
            InvalidateMapPanel();
        }

        private void Manager_Invalidated(object sender, EventArgs e)
        {
            InvalidateMapPanel();
        }

        /// <summary>
        /// The managers write their grid data back into the view model, in the order locations,
        /// paths, areas. They only do so while a floor is selected and the path manager reports
        /// that it can store.
        /// </summary>
        private void ViewModel_FloorDataCommitRequested(object sender, EventArgs e)
        {
            if (_viewModel.HasSelectedFloor && _pathManager.CanStoreCurrentFloorData)
            {
                _locationManager.StoreCurrentFloorData();
                _pathManager.StoreCurrentFloorData();
                _areaManager.StoreCurrentFloorData();
            }
        }

        /// <summary>
        /// Routes view-model property names to view updates; names not listed are ignored. Editor
        /// colors only need a repaint because they are read at paint time, while path and egress
        /// styles are pushed into the viewer, which holds its own copies.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.SelectedFloorIndex):
                    HandleSelectedFloorChanged();
                    break;
                case nameof(_viewModel.SelectedFloorCoordinateSystemDefinition):
                    UpdateFloorPlanViewerCoordinateSystemDefinition();
                    break;
                case nameof(_viewModel.WantViewExtendedAttributes):
                    HandleWantViewExtendedAttributesChanged();
                    break;
                case nameof(_viewModel.WantViewLocations):
                    HandleWantViewLocationsChanged();
                    break;
                case nameof(_viewModel.WantViewPaths):
                    HandleWantViewPathsChanged();
                    break;
                case nameof(_viewModel.WantViewAreas):
                    HandleWantViewAreasChanged();
                    break;
                case nameof(_viewModel.WantViewAnnotatedOnly):
                    HandleWantViewAnnotatedOnlyChanged();
                    break;
                case nameof(_viewModel.WantViewYouAreHere):
                    HandleWantViewYouAreHereChanged();
                    break;
                case nameof(_viewModel.EditorLocationColor):
                case nameof(_viewModel.EditorSelectedLocationColor):
                case WayfindingDialogViewModel.EditorInactivePathColorPropertyName:
                case nameof(_viewModel.EditorSelectedPathColor):
                case nameof(_viewModel.EditorIntersectionColor):
                    InvalidateMapPanel();
                    break;
                case nameof(_viewModel.PathColor):
                    _floorPlanViewer.PathColor = _viewModel.PathColor;
                    break;
                case nameof(_viewModel.PathThickness):
                    _floorPlanViewer.PathThickness = _viewModel.PathThickness;
                    break;
                case nameof(_viewModel.PathStyle):
                    _floorPlanViewer.PathStyle = _viewModel.PathStyle;
                    break;
                case nameof(_viewModel.EgressColor):
                    _floorPlanViewer.EgressColor = _viewModel.EgressColor;
                    break;
                case nameof(_viewModel.EgressThickness):
                    _floorPlanViewer.EgressThickness = _viewModel.EgressThickness;
                    break;
                case nameof(_viewModel.EgressStyle):
                    _floorPlanViewer.EgressStyle = _viewModel.EgressStyle;
                    break;
                case nameof(_viewModel.CanUserClose):
                    UpdateZoomControl();
                    break;
                case nameof(_viewModel.CloseControlLocation):
                    UpdateZoomControl();
                    break;
                case nameof(_viewModel.ZoomControlLocation):
                    UpdateZoomControl();
                    break;
                case nameof(_viewModel.YouAreHereLocation):
                case nameof(_viewModel.YouAreHereMarkerProperties):
                case nameof(_viewModel.YouAreHereVariableName):
                    InvalidateMapPanel();
                    break;
                case nameof(_viewModel.EditorWorkspaceColor):
                    UpdateWorkspaceColor();
                    break;
            }
        }

        /// <summary>
        /// Turns the view model's delete query into a Yes/No box; answering No sets Cancel.
        /// </summary>
        private void ViewModel_QueryFloorDelete(object sender, WayfindingDialogQueryFloorDeleteEventArgs e)
        {
            e.Cancel = MessageBox.Show(e.Message, "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No;
        }

        /// <summary>
        /// A change of selected item reloads the map image and refits it to the panel.
        /// </summary>
        private void ViewModel_SelectedItemChanged(object sender, EventArgs e)
        {
            UpdateFloorPlanViewerImage();
        }

        /// <summary>
        /// Ignored before OnLoad, which calls it once directly. Otherwise it refreshes the
        /// coordinate system and image, then sets which tool buttons show. With no floor selected,
        /// the Floors tool is forced and the caption, status and menu states are set here directly.
        /// </summary>
        private void HandleSelectedFloorChanged()
        {
            if (!_isLoaded)
            {
                return;
            }
            UpdateFloorPlanViewerCoordinateSystemDefinition();
            UpdateFloorPlanViewerImage();
            foreach (ToolStripButton button in _toolButtons)
            {
                // With no floor selected only the Floors button stays visible; with any floor
                // selected all seven are shown.
                button.Visible = button == _floorsToolStripButton || _viewModel.HasSelectedFloor;
            }
            if (_viewModel.HasSelectedFloor)
            {
                // With a floor selected, the editor for the current tool is rebuilt so it works
                // against the newly selected floor.
                SetEditorForSelectedTool();
            }
            else
            {
                _toolButtonGroup.SelectedButton = _floorsToolStripButton;
                _toolPanelCaptionLabel.Text = "Floors";
                UpdateToolStatusLabel();
                UpdateToolsCommandsEnabled();
            }
            InvalidateMapPanel();
        }

        /// <summary>
        /// Copy Current Coordinates needs only a selected floor. Transform, Import and Export also
        /// need the Floors tool to be the active editor.
        /// </summary>
        private void UpdateToolsCommandsEnabled()
        {
            _editCopyCurrentCoordinatesMenuItem.Enabled = _viewModel.HasSelectedFloor;
            _toolsTransformCoordinatesMenuItem.Enabled = _toolsImportMenuItem.Enabled = _toolsExportMenuItem.Enabled = _viewModel.HasSelectedFloor && _currEditor is FloorsEditor;
        }

        private void UpdateFloorPlanViewerCoordinateSystemDefinition()
        {
            _floorPlanViewer.CoordinateSystemDefinition = _viewModel.SelectedFloorCoordinateSystemDefinition;
        }

        /// <summary>
        /// Floor indexes 0 to FloorCount - 1; for example 3 floors yield 0, 1, 2, and no floors
        /// yield an empty sequence.
        /// </summary>
        private IEnumerable<int> AllFloors => Enumerable.Range(0, _viewModel.FloorCount);

        ZalvaTro.Download.Context.IPlayerContext Context => _viewModel.Context;

        /// <summary>
        /// With no selected floor the image is set to null. The viewer bounds are refreshed before
        /// EnsureMapFits so the fit uses the current panel size.
        /// </summary>
        private void UpdateFloorPlanViewerImage()
        {
            _floorPlanViewer.MapImage = _viewModel.HasSelectedFloor ? FloorImageAt(_viewModel.SelectedFloorIndex) : null;
            UpdateViewerBounds();
            _floorPlanViewer.EnsureMapFits();
        }

        private void UpdateViewerBounds()
        {
            _floorPlanViewer.Bounds = _mapPanel.ClientRectangle;
        }

        /// <summary>
        /// Runs for every command key, including auto-repeats while a key is held. The Apps key
        /// opens the editor's context menu at the mouse, but only while the pointer is over the
        /// map. Holding the pan keys switches the cursor to a hand. The latch makes each of these
        /// act once per press, and the key still goes to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!_isCmdKeyRepeating)
            {
                if (keyData == Keys.Apps)
                {
                    if (_currEditor != null && MapPanelContainsMousePosition)
                    {
                        _isCmdKeyRepeating = true;
                        _currEditor.ContextMenu(_mapPanel.PointToClient(MousePosition), _mapPanel);
                    }
                }
                else if (IsPanZoomKeyPressed)
                {
                    _isCmdKeyRepeating = true;
                    UpdateMapPanelCursor();
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Returns false so every message is still dispatched normally. Because the filter sees
        /// key-ups for any window in the application, the latch is cleared even when focus is in a
        /// child control.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == 0x0101) // WM_KEYUP
            {
                _isCmdKeyRepeating = false;
                UpdateMapPanelCursor();
            }
            return false; // == filter not handled
        }

        /// <summary>
        /// Shows a hand while the pan keys are held. Otherwise it shows the editor's own cursor, or
        /// the default cursor when there is no editor.
        /// </summary>
        private void UpdateMapPanelCursor()
        {
            if (IsPanZoomKeyPressed)
            {
                _mapPanel.Cursor = Cursors.Hand;
            }
            else
            {
                _mapPanel.Cursor = _currEditor == null ? Cursors.Default : _currEditor.Cursor;
            }
        }

        private bool MapPanelContainsMousePosition => _mapPanel.ClientRectangle.Contains(_mapPanel.PointToClient(MousePosition));

        /// <summary>
        /// A key-up on the form also refreshes the cursor, so releasing the pan keys restores the
        /// editor cursor.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            UpdateMapPanelCursor();
        }

        /// <summary>
        /// Dispatch order is zoom buttons first, then the editor unless the pan keys are held, and
        /// finally the viewer, which starts a pan. A right click goes to the editor's context menu
        /// and other buttons to its MouseDown. The first handler that returns true stops the chain.
        /// </summary>
        private void MapPanel_MouseDown(object sender, MouseEventArgs e)
        {
            bool handled = _zoomControl != null && _zoomControl.HandleMouseDown(e);
            if (!handled && !IsPanZoomKeyPressed && _currEditor != null)
            {
                handled = e.Button == MouseButtons.Right ? _currEditor.ContextMenu(e.Location, _mapPanel) : _currEditor.MouseDown(e);
            }
            if (!handled)
            {
                _floorPlanViewer.HandleMouseDown(e, out _);
            }
        }

        /// <summary>
        /// The coordinate label is updated on every move before dispatch, whichever handler takes
        /// the event. Holding the pan keys skips the editor, so the viewer can drag the map.
        /// </summary>
        private void MapPanel_MouseMove(object sender, MouseEventArgs e)
        {
            PointI mouseLocation = ContentManager.Util.Forms.GdiPointToPointI(e.Location);
            UpdateMouseCoordinates(mouseLocation);

            bool handled;
            if (IsPanZoomKeyPressed)
            {
                handled = false;
            }
            else
            {
                handled = _currEditor != null && _currEditor.MouseMove(e);
            }
            if (!handled)
            {
                _floorPlanViewer.HandleMouseMove(e, out _);
            }
        }

        /// <summary>
        /// Converts the device point through the viewer and formats each axis with up to two
        /// decimals, so (12.5, 7.0) shows as "12.5, 7". With no floor selected the label is cleared
        /// and _currentActualP keeps its previous value.
        /// </summary>
        private void UpdateMouseCoordinates(PointI mouseLocation)
        {
            string coords;
            if (_viewModel.HasSelectedFloor)
            {
                _currentActualP = _floorPlanViewer.DeviceToActual(mouseLocation);
                coords = _currentActualP.X.ToString("0.##") + ", " + _currentActualP.Y.ToString("0.##");
            }
            else
            {
                coords = string.Empty;
            }
            _mouseCoordinatesLabel.Text = coords;
        }

        /// <summary>
        /// True only for exactly Ctrl+Shift, with no other modifier held.
        /// </summary>
        private bool IsPanZoomKeyPressed => ModifierKeys == PanZoomKey;

        /// <summary>
        /// When the editor takes the mouse-up, the viewer is still told to stop panning. This
        /// covers a pan that started while the pan keys were held and the keys were released before
        /// the button.
        /// </summary>
        private void MapPanel_MouseUp(object sender, MouseEventArgs e)
        {
            if (_currEditor != null && _currEditor.MouseUp(e))
            {
                _floorPlanViewer.StopPanning();
            }
            else
            {
                _floorPlanViewer.HandleMouseUp(e, out _);
            }
        }

        /// <summary>
        /// Keeps the viewer's bounds equal to the panel's client area.
        /// </summary>
        private void MapPanel_Resize(object sender, EventArgs e)
        {
            UpdateViewerBounds();
        }

        /// <summary>
        /// The drawing order sets the stacking: map, You Are Here marker, loading message, editor
        /// overlay, and the zoom control on top. With no floors at all, only the add-floor message
        /// is drawn, and the editor and zoom control are not painted.
        /// </summary>
        private void MapPanel_Paint(object sender, PaintEventArgs e)
        {
            if (!_isLoaded)
            {
                return;
            }
            Utilities.UiUtil.SetHighQualityRendering(e.Graphics);
            _floorPlanViewer.DoPaint(e);
            if (_viewModel.FloorCount == 0)
            {
                DrawMapPanelMessage("No floor images have been added. Click Add Floor above.", e.Graphics);
            }
            else
            {
                if (_viewModel.WantViewYouAreHere)
                {
                    DrawYouAreHereMarker(e.Graphics);
                }
                if (_floorPlanViewer.MapImage == null)
                {
                    DrawMapPanelMessage("Loading image...", e.Graphics);
                }
                _currEditor?.Draw(e.Graphics);
                _zoomControl?.DoPaint(e);
            }
        }

        /// <summary>
        /// Centers the text in the panel's client rectangle using the panel's font and foreground
        /// color. The format and brush are disposed after each call.
        /// </summary>
        private void DrawMapPanelMessage(string message, Graphics graphics)
        {
            using (StringFormat format = new StringFormat(StringFormat.GenericDefault) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (SolidBrush brush = new SolidBrush(_mapPanel.ForeColor))
            {
                graphics.DrawString(message, _mapPanel.Font, brush, _mapPanel.ClientRectangle, format);
            }
        }

        private void DrawYouAreHereMarker(Graphics graphics)
        {
            ZalvaTro.Wayfinding.MapLocation location = YouAreHereLocationFromViewModel;
            // The marker is drawn only on the floor it belongs to. A new marker is created and
            // disposed for every paint.
            if (location != null && location.FloorIndex == _viewModel.SelectedFloorIndex)
            {
                using (var youAreHereMarker = new YouAreHereMarker
                {
                    IsDesigning = true
                })
                {
                    // The marker's map position is converted to device pixels on every paint, so
                    // it follows pan and zoom. Marker properties are applied only when the view
                    // model has them, otherwise the marker keeps its own defaults.
                    PointI loc = _floorPlanViewer.ActualToDevice(location.Position);
                    youAreHereMarker.SetLocation(new Point(loc.X, loc.Y));
                    if (_viewModel.YouAreHereMarkerProperties != null)
                    {
                        youAreHereMarker.SetProperties(_viewModel.YouAreHereMarkerProperties);
                    }
                    youAreHereMarker.DoPaint(graphics);
                }
            }
        }
        /// <summary>
        /// Resolution order: if a variable name is set and the player context has a value for it
        /// that parses as a MapLocation, that value is used. Otherwise the fixed YouAreHereLocation
        /// is used, and the result is null when neither exists.
        /// </summary>
        private ZalvaTro.Wayfinding.MapLocation YouAreHereLocationFromViewModel
        {
            get
            {
                ZalvaTro.Wayfinding.MapLocation location = null;
                // The chain short-circuits: an empty name skips the lookup, and a failed lookup
                // skips the parse.
                if (!string.IsNullOrEmpty(_viewModel.YouAreHereVariableName) && Context.TryGetVariableValue(_viewModel.YouAreHereVariableName, out string variableValue) && DataModel.MapLocation.TryParse(variableValue, out DataModel.MapLocation ownedLocation))
                {
                    location = ownedLocation.ToImpl();
                }
                if (location == null)
                {
                    location = _viewModel.YouAreHereLocation?.ToImpl();
                }
                return location;
            }
        }

        /// <summary>
        /// Both zoom buttons delegate to the viewer's interactive zoom; the repaint is left to the
        /// viewer.
        /// </summary>
        private void ZoomControl_ZoomOutClick(object sender, EventArgs e)
        {
            _floorPlanViewer.InteractiveZoomOut();
        }

        private void ZoomControl_ZoomInClick(object sender, EventArgs e)
        {
            _floorPlanViewer.InteractiveZoomIn();
        }

        /// <summary>
        /// Empty when there is no editor or the editor's Status is null.
        /// </summary>
        private void UpdateToolStatusLabel()
        {
            _toolStatusLabel.Text = _currEditor?.Status ?? string.Empty;
        }

        /// <summary>
        /// Mirrors the editor's CanCreatePath onto the button. If the current editor is not a
        /// PathEditor, the soft assert shows an error box and the button is left unchanged.
        /// </summary>
        private void UpdatePathsCreateButtonEnabled()
        {
            PathEditor pathEditor = SoftAssertCurrEditorIs<PathEditor>();
            if (pathEditor != null)
            {
                _pathsCreateButton.Enabled = pathEditor.CanCreatePath;
            }
        }

        /// <summary>
        /// Enabled only when the manager has a selected path, since a negative index means nothing
        /// is selected.
        /// </summary>
        private void UpdatePathsDeleteButtonEnabled()
        {
            _pathsDeleteButton.Enabled = _pathManager.SelectedPathIndex >= 0;
        }

        /// <summary>
        /// Same as the path version, driven by CanCreateArea on an AreaEditor.
        /// </summary>
        private void UpdateAreasCreateButtonEnabled()
        {
            AreaEditor areaEditor = SoftAssertCurrEditorIs<AreaEditor>();
            if (areaEditor != null)
            {
                _areasCreateButton.Enabled = areaEditor.CanCreateArea;
            }
        }

        /// <summary>
        /// Enabled only when the area manager reports a selected row index of 0 or more.
        /// </summary>
        private void UpdateAreasDeleteButtonEnabled()
        {
            _areasDeleteButton.Enabled = _areaManager.SelectedAreaIndex >= 0;
        }

        /// <summary>
        /// Returns the current editor as T, or null. On a mismatch it shows an error message box
        /// instead of throwing, so every caller must check for null.
        /// </summary>
        private T SoftAssertCurrEditorIs<T>() where T : FeatureEditor
        {
            T currEditor = _currEditor as T;
            if (currEditor == null)
            {
                MessageBox.Show($"Assert: expected current editor to be a {typeof(T)}.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            return currEditor;
        }

        private void LocationsButtonPanel_Resize(object sender, EventArgs e)
        {
            UpdateLocationGridSize();
        }

        /// <summary>
        /// The grid fills the panel below the button strip with a one-pixel gap. For example, a
        /// strip ending at 27 in a panel 92 high gives the grid top 28 and height 64.
        /// </summary>
        private void UpdateLocationGridSize()
        {
            _locationGrid.Top = _locationsButtonPanel.Bottom + 1;
            _locationGrid.Height = _locationsPanel.Height - _locationGrid.Top;
            _locationGrid.Left = 0;
            _locationGrid.Width = _locationsPanel.Width;
        }

        /// <summary>
        /// Creation is delegated to the editor, which raises CanCreatePath changes that refresh
        /// this button.
        /// </summary>
        private void PathsCreateButton_Click(object sender, EventArgs e)
        {
            PathEditor pathEditor = SoftAssertCurrEditorIs<PathEditor>();
            if (pathEditor != null)
            {
                pathEditor.CreatePath();
            }
        }

        /// <summary>
        /// The editor asks for confirmation itself before it deletes the selected path.
        /// </summary>
        private void PathsDeleteButton_Click(object sender, EventArgs e)
        {
            PathEditor pathEditor = SoftAssertCurrEditorIs<PathEditor>();
            if (pathEditor != null)
            {
                pathEditor.ConfirmAndDeleteSelectedPath();
            }
        }

        private void PathsButtonPanel_Resize(object sender, EventArgs e)
        {
            UpdatePathGridSize();
        }

        /// <summary>
        /// Same layout rule as UpdateLocationGridSize, applied to the path grid.
        /// </summary>
        private void UpdatePathGridSize()
        {
            _pathGrid.Top = _pathsButtonPanel.Bottom + 1;
            _pathGrid.Height = _pathsPanel.Height - _pathGrid.Top;
            _pathGrid.Left = 0;
            _pathGrid.Width = _pathsPanel.Width;
        }

        /// <summary>
        /// Creation is delegated to the AreaEditor; nothing happens if the soft assert fails.
        /// </summary>
        private void AreasCreateButton_Click(object sender, EventArgs e)
        {
            AreaEditor areaEditor = SoftAssertCurrEditorIs<AreaEditor>();
            if (areaEditor != null)
            {
                areaEditor.CreateArea();
            }
        }

        /// <summary>
        /// The editor confirms before it deletes the selected area.
        /// </summary>
        private void AreasDeleteButton_Click(object sender, EventArgs e)
        {
            AreaEditor areaEditor = SoftAssertCurrEditorIs<AreaEditor>();
            if (areaEditor != null)
            {
                areaEditor.ConfirmAndDeleteSelectedArea();
            }
        }

        private void AreasButtonPanel_Resize(object sender, EventArgs e)
        {
            UpdateAreaGridSize();
        }

        /// <summary>
        /// Same layout rule as UpdateLocationGridSize, applied to the area grid.
        /// </summary>
        private void UpdateAreaGridSize()
        {
            _areaGrid.Top = _areasButtonPanel.Bottom + 1;
            _areaGrid.Height = _areasPanel.Height - _areaGrid.Top;
            _areaGrid.Left = 0;
            _areaGrid.Width = _areasPanel.Width;
        }

        private void CoordinateSystemButtonPanel_Resize(object sender, EventArgs e)
        {
            UpdateCoordinateSystemPropertyGridSize();
        }

        /// <summary>
        /// The null guard is needed because the button panel's Resize is wired inside
        /// InitializeComponent and can fire before the public constructor assigns the property
        /// grid. The combo box is also stretched to the panel width.
        /// </summary>
        private void UpdateCoordinateSystemPropertyGridSize()
        {
            if (_coordinateSystemPropertyGrid == null)
            {
                return;
            }
            _coordinateSystemPreserveComboBox.Width = _coordinateSystemButtonPanel.Width;
            _coordinateSystemPropertyGrid.Top = _coordinateSystemButtonPanel.Bottom + 1;
            _coordinateSystemPropertyGrid.Height = _coordinateSystemPanel.Height - _coordinateSystemPropertyGrid.Top;
            _coordinateSystemPropertyGrid.Left = 0;
            _coordinateSystemPropertyGrid.Width = _coordinateSystemPanel.Width;
        }

        /// <summary>
        /// Every path that needs a redraw funnels through here; the panel repaints later through
        /// MapPanel_Paint.
        /// </summary>
        private void InvalidateMapPanel()
        {
            _mapPanel.Invalidate();
        }

        /// <summary>
        /// The manager and tool-group events are subscribed only here, so nothing reacts to them
        /// while the form is constructed. HandleSelectedFloorChanged then runs once with _isLoaded
        /// set, which creates the first editor, and the tool panels are sized afterwards.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _isLoaded = true;
            foreach (FeatureManager manager in  new FeatureManager[] { _locationManager, _pathManager, _areaManager })
            {
                manager.SelectionChanged += Manager_SelectionChanged;
                manager.Invalidated += Manager_Invalidated;
            }
            _toolButtonGroup.SelectedButtonChanged += ModeButtonGroup_SelectedButtonChanged;
            HandleSelectedFloorChanged();
            _sideSplitContainer.Panel1.Resize += SideSplitContainer_Panel1_Resize;
            UpdateAllToolPanelBounds();
        }

        /// <summary>
        /// The active editor can veto closing by returning false from CanCloseHostDialog.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_currEditor != null && !_currEditor.CanCloseHostDialog())
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// The message filter is removed on every close. Only on OK is the Floors tool selected,
        /// floor data committed, and settings and the normal-state bounds saved; Cancel keeps none
        /// of these.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Application.RemoveMessageFilter(this);
            if (DialogResult == DialogResult.OK)
            {
                // Selected before the commit, so any editor change that this selection causes is
                // finished before the managers store their data.
                _toolButtonGroup.SelectedButton = _floorsToolStripButton;
                _viewModel.RequestFloorDataCommit();
                _viewModel.SaveSettings();
                Properties.Settings.Default.WayfindingDialogBounds = DialogHelper.NormalWindowStateBounds(this);
            }
        }

        /// <summary>
        /// Each View item has a pair of handlers: CheckedChanged writes the view model, and the
        /// matching Handle method copies the view model back into the check mark and repaints.
        /// </summary>
        private void ViewLocationsMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _viewModel.WantViewLocations = _viewLocationsMenuItem.Checked;
        }

        private void HandleWantViewLocationsChanged()
        {
            _viewLocationsMenuItem.Checked = _viewModel.WantViewLocations;
            InvalidateMapPanel();
        }
        private void ViewPathsMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _viewModel.WantViewPaths = _viewPathsMenuItem.Checked;
        }

        private void HandleWantViewPathsChanged()
        {
            _viewPathsMenuItem.Checked = _viewModel.WantViewPaths;
            InvalidateMapPanel();
        }

        private void ViewAreasMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _viewModel.WantViewAreas = _viewAreasMenuItem.Checked;
        }

        private void HandleWantViewAreasChanged()
        {
            _viewAreasMenuItem.Checked = _viewModel.WantViewAreas;
            InvalidateMapPanel();
        }

        private void ViewExtendedAttributesMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _viewModel.WantViewExtendedAttributes = _viewExtendedAttributesMenuItem.Checked;
        }

        /// <summary>
        /// Besides the check mark, this shows or hides the Zone columns of both grids and the
        /// location Egress column.
        /// </summary>
        private void HandleWantViewExtendedAttributesChanged()
        {
            _viewExtendedAttributesMenuItem.Checked = _viewModel.WantViewExtendedAttributes;
            locationGridEgressIdColumn.Visible = pathGridZoneColumn.Visible = locationGridZoneColumn.Visible = _viewModel.WantViewExtendedAttributes;
            InvalidateMapPanel();
        }

        private void ViewAnnotatedOnlyMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _viewModel.WantViewAnnotatedOnly = _viewAnnotatedOnlyMenuItem.Checked;
        }

        private void HandleWantViewAnnotatedOnlyChanged()
        {
            _viewAnnotatedOnlyMenuItem.Checked = _viewModel.WantViewAnnotatedOnly;
            InvalidateMapPanel();
        }

        private void ViewYouAreHereMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _viewModel.WantViewYouAreHere = _viewYouAreHereMenuItem.Checked;
        }

        private void HandleWantViewYouAreHereChanged()
        {
            _viewYouAreHereMenuItem.Checked = _viewModel.WantViewYouAreHere;
            InvalidateMapPanel();
        }

        /// <summary>
        /// A left or right click on a header opens the header menu at the click point, and the
        /// column index is kept in Tag for the Opening and item handlers. For the first visible
        /// column, the display rectangle is clipped when it is partly scrolled off. Example: a
        /// 100-pixel column with 30 pixels hidden gives a 70-pixel rectangle, and a click at cell X
        /// 50 lands at rectangle left + 50 + (70 - 100) = left + 20.
        /// </summary>
        private void LocationGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left || e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // For header clicks e.RowIndex is -1, and passing true asks for only the visible
                // part of the cell.
                Rectangle displayRect = _locationGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Point location = displayRect.Location;
                location.Offset(e.Location);
                if (e.ColumnIndex == _locationGrid.FirstDisplayedScrollingColumnIndex)
                {
                    location.Offset(displayRect.Width - _locationGrid.Columns[e.ColumnIndex].Width, 0);
                }
                _locationGridHeaderMenu.Tag = e.ColumnIndex;
                _locationGridHeaderMenu.Show(_locationGrid, location);
            }
        }

        /// <summary>
        /// Columns 0 to 3 are the fixed X, Y, Zone and Egress columns, so only columns 4 and up are
        /// user attributes that can be renamed or deleted. For column 5 the attribute's name is
        /// loaded into the rename box and the delete item reads Delete "name".
        /// </summary>
        private void LocationGridHeaderMenu_Opening(object sender, CancelEventArgs e)
        {
            int columnIndex = (int)_locationGridHeaderMenu.Tag;
            if (columnIndex > 3)
            {
                _locationGridHeaderEditAttributeMenuItem.Enabled = true;
                string attributeName = _locationManager.AttributeNameFromColumnIndex(columnIndex);
                _locationGridHeaderEditNameTextMenuItem.TextBox.Text = attributeName;
                _locationGridHeaderDeleteAttributeMenuItem.Enabled = true;
                _locationGridHeaderDeleteAttributeMenuItem.Text = $"&Delete \"{attributeName}\"";
            }
            else
            {
                _locationGridHeaderEditAttributeMenuItem.Enabled = false;
                _locationGridHeaderDeleteAttributeMenuItem.Enabled = false;
                _locationGridHeaderDeleteAttributeMenuItem.Text = "&Delete";
            }
        }

        private void LocationGridHeaderAddAttributeMenuItem_Click(object sender, EventArgs e)
        {
            _locationManager.AddNewAttribute();
        }

        /// <summary>
        /// Asks with OK/Cancel before deleting, because all values stored under that attribute are
        /// removed.
        /// </summary>
        private void LocationGridHeaderDeleteAttributeMenuItem_Click(object sender, EventArgs e)
        {
            int columnIndex = (int)_locationGridHeaderMenu.Tag;
            string attributeName = _locationManager.AttributeNameFromColumnIndex(columnIndex);
            string message = $"This will delete all data associated with the attribute \"{attributeName}\"";
            if (DialogResult.OK == MessageBox.Show(message, "Confirm Delete", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning))
            {
                _locationManager.DeleteAttribute(columnIndex);
            }
        }

        /// <summary>
        /// Enter commits the name: the menu is closed first, and empty text is ignored, so an
        /// attribute never gets an empty name. Other keys are ordinary typing.
        /// </summary>
        private void LocationGridHeaderEditNameTextMenuItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                int columnIndex = (int)_locationGridHeaderMenu.Tag;
                string proposedAttributeName = _locationGridHeaderEditNameTextMenuItem.TextBox.Text;
                _locationGridHeaderMenu.Close();
                if (!string.IsNullOrEmpty(proposedAttributeName))
                {
                    _locationManager.SetAttributeName(columnIndex, proposedAttributeName);
                }
            }
        }

        /// <summary>
        /// A right click on a cell stores the row index in the menu's Tag. The rectangle is not
        /// clipped here, so e.Location, which is relative to the whole cell, is offset from the
        /// cell's full origin.
        /// </summary>
        private void LocationGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                _locationGridCellMenu.Tag = e.RowIndex;
                Rectangle displayRect = _locationGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                Point location = displayRect.Location;
                location.Offset(e.Location);
                _locationGridCellMenu.Show(_locationGrid, location);
            }
        }

        /// <summary>
        /// Deletes the row whose index the cell menu was opened with.
        /// </summary>
        private void LocationGridDeleteLocationMenuItem_Click(object sender, EventArgs e)
        {
            int rowIndex = RowIndexFromLocationGridCellMenuItem(sender);
            _locationManager.DeleteLocationAt(rowIndex);
        }

        /// <summary>
        /// The menu item's Owner is the cell context menu, whose Tag holds the row stored by
        /// LocationGrid_CellMouseClick.
        /// </summary>
        private int RowIndexFromLocationGridCellMenuItem(object sender)
        {
            return (int)((ToolStripItem)sender).Owner.Tag;
        }

        /// <summary>
        /// Same placement logic as the location header, applied to the area grid.
        /// </summary>
        private void AreaGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left || e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Rectangle displayRect = _areaGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Point location = displayRect.Location;
                location.Offset(e.Location);
                if (e.ColumnIndex == _areaGrid.FirstDisplayedScrollingColumnIndex)
                {
                    location.Offset(displayRect.Width - _areaGrid.Columns[e.ColumnIndex].Width, 0);
                }
                _areaGridHeaderMenu.Tag = e.ColumnIndex;
                _areaGridHeaderMenu.Show(_areaGrid, location);
            }
        }

        /// <summary>
        /// The area grid has a single fixed Index column at 0, so every column from 1 up is an
        /// editable attribute.
        /// </summary>
        private void AreaGridHeaderMenu_Opening(object sender, CancelEventArgs e)
        {
            int columnIndex = (int)_areaGridHeaderMenu.Tag;
            if (columnIndex > 0)
            {
                _areaGridHeaderEditAttributeMenuItem.Enabled = true;
                string attributeName = _areaManager.AttributeNameFromColumnIndex(columnIndex);
                _areaGridHeaderEditNameTextMenuItem.TextBox.Text = attributeName;
                _areaGridHeaderDeleteAttributeMenuItem.Enabled = true;
                _areaGridHeaderDeleteAttributeMenuItem.Text = $"&Delete \"{attributeName}\"";
            }
            else
            {
                _areaGridHeaderEditAttributeMenuItem.Enabled = false;
                _areaGridHeaderDeleteAttributeMenuItem.Enabled = false;
                _areaGridHeaderDeleteAttributeMenuItem.Text = "&Delete";
            }
        }

        private void AreaGridHeaderAddAttributeMenuItem_Click(object sender, EventArgs e)
        {
            _areaManager.AddNewAttribute();
        }

        /// <summary>
        /// Confirms with OK/Cancel before the attribute's column and data are removed.
        /// </summary>
        private void AreaGridHeaderDeleteAttributeMenuItem_Click(object sender, EventArgs e)
        {
            int columnIndex = (int)_areaGridHeaderMenu.Tag;
            string attributeName = _areaManager.AttributeNameFromColumnIndex(columnIndex);
            string message = $"This will delete all data associated with the attribute \"{attributeName}\"";
            if (DialogResult.OK == MessageBox.Show(message, "Confirm Delete", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning))
            {
                _areaManager.RemoveAttributeAt(columnIndex);
            }
        }

        /// <summary>
        /// Same Enter-to-commit rule as the location header rename box.
        /// </summary>
        private void AreaGridHeaderEditNameTextMenuItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                int columnIndex = (int)_areaGridHeaderMenu.Tag;
                string proposedAttributeName = _areaGridHeaderEditNameTextMenuItem.TextBox.Text;
                _areaGridHeaderMenu.Close();
                if (!string.IsNullOrEmpty(proposedAttributeName))
                {
                    _areaManager.SetAttributeName(columnIndex, proposedAttributeName);
                }
            }
        }

        private void ViewHelpMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            UpdateHelpVisibility();
        }

        /// <summary>
        /// Unchecking Help collapses the lower, instructions half of the side split.
        /// </summary>
        private void UpdateHelpVisibility()
        {
            _sideSplitContainer.Panel2Collapsed = _viewHelpMenuItem.Checked == false;
        }

        private void LocationsAddAttributeButton_Click(object sender, EventArgs e)
        {
            _locationManager.AddNewAttribute();
        }

        private void ModeButtonGroup_SelectedButtonChanged(object sender, EventArgs e)
        {
            SetEditorForSelectedTool();
        }

        /// <summary>
        /// Builds a fresh editor for the selected button on every call; each editor shares the
        /// three managers, the view model and the viewer. Any button not matched above, including
        /// Settings, falls to the Properties branch. Only that tool's panel is shown before the
        /// editor is installed.
        /// </summary>
        private void SetEditorForSelectedTool()
        {
            string caption;
            Panel toolPanel;
            FeatureEditor featureEditor;
            ToolStripButton selectedToolStripButton = _toolButtonGroup.SelectedButton;
            if (selectedToolStripButton == _floorsToolStripButton)
            {
                caption = "Floors";
                toolPanel = _floorsPanel;
                featureEditor = new FloorsEditor(_locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer);
            }
            else if (selectedToolStripButton == _locationsToolStripButton)
            {
                caption = "Locations";
                featureEditor = new LocationEditor(_locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer);
                toolPanel = _locationsPanel;
            }
            else if (selectedToolStripButton == _pathsToolStripButton)
            {
                caption = "Paths";
                featureEditor = new PathEditor(_locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer);
                toolPanel = _pathsPanel;
            }
            else if (selectedToolStripButton == _areasToolStripButton)
            {
                caption = "Areas";
                featureEditor = new AreaEditor(_locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer);
                toolPanel = _areasPanel;
            }
            else if (selectedToolStripButton == _coordinateSystemToolStripButton)
            {
                caption = "Coordinate System";
                var coordinateSystemEditor = new CoordinateSystemEditor(_coordinateSystemPropertyGrid, _locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer);
                // The editor asks this dialog for the preserve mode through QueryPreserveBehavior,
                // and the answer comes from the combo box.
                coordinateSystemEditor.QueryPreserveBehavior += CoordinateSystemEditor_QueryPreserveBehavior;
                featureEditor = coordinateSystemEditor;
                toolPanel = _coordinateSystemPanel;
            }
            else if (selectedToolStripButton == _testRouteToolStripButton)
            {
                caption = "Test Route";
                // The optimization method is read from the view model when the editor is created.
                var testRouteEditor = new TestRouteEditor(_locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer)
                {
                    OptimizationMethod = _viewModel.OptimizationMethod
                };
                testRouteEditor.Completed += TestRouteEditor_Completed;
                featureEditor = testRouteEditor;
                toolPanel = _testRoutePanel;
                // Previous route text is cleared each time the test tool is entered.
                _testRouteTextBox.Clear();
            }
            else
            {
                caption = "Properties";
                featureEditor = new SettingsEditor(_settingsPropertyGrid, _locationManager, _pathManager, _areaManager, _viewModel, _floorPlanViewer);
                toolPanel = _settingsPanel;
            }
            foreach (Panel otherToolPanel in _toolPanels)
            {
                otherToolPanel.Visible = otherToolPanel == toolPanel;
            }
            _toolPanelCaptionLabel.Text = caption;
            SetFeatureEditor(featureEditor);
            UpdateMapPanelCursor();
        }

        private void SideSplitContainer_Panel1_Resize(object sender, EventArgs e)
        {
            UpdateAllToolPanelBounds();
        }

        /// <summary>
        /// Every panel is sized, visible or not, so a tool switch only toggles visibility.
        /// </summary>
        private void UpdateAllToolPanelBounds()
        {
            foreach (Panel toolPanel in _toolPanels)
            {
                UpdateToolPanelBounds(toolPanel);
            }
        }

        /// <summary>
        /// The panel fills Panel1 below the caption: with the caption's bottom at 21, the top is 22
        /// and the height is Panel1.Height - 22.
        /// </summary>
        private void UpdateToolPanelBounds(Panel toolPanel)
        {
            toolPanel.Top = _toolPanelCaptionLabel.Bottom + 1;
            toolPanel.Height = _sideSplitContainer.Panel1.Height - toolPanel.Top;
            toolPanel.Left = 0;
            toolPanel.Width = _sideSplitContainer.Panel1.Width;
        }

        /// <summary>
        /// The old editor finishes its current operation while still subscribed, so its last status
        /// and invalidate events still reach this form before it is unhooked and disposed.
        /// </summary>
        private void SetFeatureEditor(FeatureEditor featureEditor)
        {
            if (_currEditor != null)
            {
                _currEditor.CompleteCurrentOperation();
                DisposeOfCurrEditor();
            }
            _currEditor = featureEditor;
            _currEditor.PropertyChanged += CurrEditor_PropertyChanged;
            _currEditor.Invalidated += CurrEditor_Invalidated;
            _currEditor.EditRoutingAttributesRequested += CurrEditor_EditRoutingAttributesRequested;
            InvalidateMapPanel();
            _instructionsTitleLabel.Text = _currEditor.InstructionsTitle;
            _instructionsBodyTextBox.Text = _currEditor.InstructionsBody;
            // The create buttons are refreshed only for the matching editor type, because their
            // helpers show a soft-assert error box otherwise. The delete buttons read the
            // managers, so they are refreshed for every editor.
            if (_currEditor is PathEditor)
            {
                UpdatePathsCreateButtonEnabled();
            }
            else if (_currEditor is AreaEditor)
            {
                UpdateAreasCreateButtonEnabled();
            }
            UpdateToolStatusLabel();
            UpdateToolsCommandsEnabled();
            UpdateAreasDeleteButtonEnabled();
            UpdatePathsDeleteButtonEnabled();
        }

        /// <summary>
        /// Detaches the same three handlers that SetFeatureEditor attaches, disposes the editor and
        /// clears the field; it does nothing when there is no editor.
        /// </summary>
        private void DisposeOfCurrEditor()
        {
            if (_currEditor != null)
            {
                _currEditor.PropertyChanged -= CurrEditor_PropertyChanged;
                _currEditor.EditRoutingAttributesRequested -= CurrEditor_EditRoutingAttributesRequested;
                _currEditor.Invalidated -= CurrEditor_Invalidated;
                _currEditor.Dispose();
                _currEditor = null;
            }
        }

        /// <summary>
        /// A Status change refreshes the label and the map; the CanCreate properties refresh their
        /// create buttons.
        /// </summary>
        private void CurrEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_currEditor.Status):
                    UpdateToolStatusLabel();
                    InvalidateMapPanel();
                    break;
                case nameof(PathEditor.CanCreatePath):
                    UpdatePathsCreateButtonEnabled();
                    break;
                case nameof(AreaEditor.CanCreateArea):
                    UpdateAreasCreateButtonEnabled();
                    break;
            }
        }

        private void CurrEditor_Invalidated(object sender, EventArgs e)
        {
            InvalidateMapPanel();
        }

        /// <summary>
        /// The form is placed 8 pixels right of the hit point, converted to screen coordinates, and
        /// shown modally over this dialog. The map is repainted afterwards, since the attributes
        /// may change what is drawn.
        /// </summary>
        private void CurrEditor_EditRoutingAttributesRequested(object sender, RoutingAttributesEventArgs e)
        {
            var location = Point.Add(_mapPanel.PointToScreen(e.HitTestInfo.DeviceLocation), new Size(8, 0));
            new RoutingAttributesForm(e, location).ShowDialog(this);
            InvalidateMapPanel();
        }

        /// <summary>
        /// Answers the editor's query directly from the combo box; the cast relies on the item
        /// order set in InitializeCoordinateSystemPreserveComboBox.
        /// </summary>
        private void CoordinateSystemEditor_QueryPreserveBehavior(object sender, Util.FieldEventArgs<CoordinateSystemPreserveBehavior> e)
        {
            e.Value = (CoordinateSystemPreserveBehavior)_coordinateSystemPreserveComboBox.SelectedIndex;
        }

        /// <summary>
        /// Route lines are joined with CRLF so the multiline text box shows one step per line. With
        /// no route, the box is cleared and an information message is shown.
        /// </summary>
        private void TestRouteEditor_Completed(object sender, EventArgs e)
        {
            TestRouteEditor testRouteEditor = (TestRouteEditor)sender;
            if (testRouteEditor.HasTestRoute)
            {
                _testRouteTextBox.Text = string.Join("\r\n", testRouteEditor.RouteDescription);
            }
            else
            {
                _testRouteTextBox.Clear();
                MessageBox.Show("A route couldn't be calculated. Make sure all paths intersect and zones have been correctly set.", "No Path Found", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The same scale and translation are applied to locations, paths and areas. Nothing
        /// changes when the dialog is cancelled or its values fail to convert.
        /// </summary>
        private void ToolsTransformCoordinatesMenuItem_Click(object sender, EventArgs e)
        {
            PointD scale, translation;
            if (TryGetTransformationFromUser(out scale, out translation))
            {
                _locationManager.TransformCoordinates(scale, translation);
                _pathManager.TransformCoordinates(scale, translation);
                _areaManager.TransformCoordinates(scale, translation);
                InvalidateMapPanel();
            }
        }

        /// <summary>
        /// Both outputs stay at their default (zero) values unless true is returned. The two
        /// conversions are guarded separately so the message names which pair failed, and any
        /// exception from the property reads or casts is caught.
        /// </summary>
        private bool TryGetTransformationFromUser(out PointD scale, out PointD translation)
        {
            scale = default(PointD);
            translation = default(PointD);
            using (var form = new TransformCoordinatesDialog())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        scale.X = (double)form.XScaleFactor;
                        scale.Y = (double)form.YScaleFactor;
                    }
                    catch
                    {
                        MessageBox.Show("Invalid scale factor.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    try
                    {
                        translation.X = (double)form.XTranslation;
                        translation.Y = (double)form.YTranslation;
                    }
                    catch
                    {
                        MessageBox.Show("Invalid translation.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        private void ToolsEditorSettingsMenuItem_Click(object sender, EventArgs e)
        {
            ShowEditorSettingsDialog();
        }

        /// <summary>
        /// The dialog is seeded from the view model's colors. On OK the new colors are written to
        /// the application settings and the view model reloads them, so its property changes then
        /// drive the repaint.
        /// </summary>
        private void ShowEditorSettingsDialog()
        {
            using (WayfindingEditorSettingsDialog dialog = new WayfindingEditorSettingsDialog(Context)
            {
                LocationColor = _viewModel.EditorLocationColor,
                SelectedLocationColor = _viewModel.EditorSelectedLocationColor,
                InactivePathColor = _viewModel.EditorUnselectedPathColor,
                SelectedPathColor = _viewModel.EditorSelectedPathColor,
                IntersectionColor = _viewModel.EditorIntersectionColor,
                AreaColor = _viewModel.EditorAreaColor,
                WorkspaceColor = _viewModel.EditorWorkspaceColor,

            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Properties.Settings.Default.WayfindingEditorLocationColor = dialog.LocationColor;
                    Properties.Settings.Default.WayfindingEditorSelectedLocationColor = dialog.SelectedLocationColor;
                    Properties.Settings.Default.WayfindingEditorInactivePathColor = dialog.InactivePathColor;
                    Properties.Settings.Default.WayfindingEditorSelectedPathColor = dialog.SelectedPathColor;
                    Properties.Settings.Default.WayfindingEditorIntersectionColor = dialog.IntersectionColor;
                    Properties.Settings.Default.WayfindingEditorAreaColor = dialog.AreaColor;
                    Properties.Settings.Default.WayfindingEditorWorkspaceColor = dialog.WorkspaceColor;
                    _viewModel.LoadEditorSettings();
                }
            }
        }

        private void EditCopyCurrentCoordinatesMenuItem_Click(object sender, EventArgs e)
        {
            CopyCurrentCoordinatesToClipboard();
        }

        /// <summary>
        /// Builds a MapLocation text from the last mouse map position, the selected floor and a
        /// zone. Zones are the distinct zones of current paths and assets, sorted
        /// case-insensitively. With more than one, the user picks one, with the nearest path's zone
        /// preselected, and cancelling returns without copying. With exactly one it is used, and
        /// with none the zone is null.
        /// </summary>
        private void CopyCurrentCoordinatesToClipboard()
		{
            if (_viewModel.HasSelectedFloor)
            {
                Clipboard.Clear();
                var actual = _currentActualP;
                var paths = _pathManager.CurrentPaths;
                var assets = _locationManager.CurrentAssets;
                var zones = WayfindingDialogViewModel.UniqueZones(paths, assets).OrderBy(z => z, StringComparer.CurrentCultureIgnoreCase);
                string zone;
                if (zones.Count() > 1)
                {
                    using (WayfindingZoneDialog zoneDialog = new WayfindingZoneDialog())
                    {
                        zoneDialog.SetSingleZone();
                        zoneDialog.AvailableFromZones = zones;
                        _pathManager.FindNearestSegment(actual, out var nearestPath, out _);
                        if (nearestPath != null)
                        {
                            zoneDialog.SelectedFromZone = nearestPath.Zone;
                        }
                        if (zoneDialog.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        zone = zoneDialog.SelectedFromZone;
                    }
                }
                else
                {
                    zone = zones.FirstOrDefault();
                }
                // The flag passed to ToString is true only when more than one floor exists.
                Clipboard.SetText(new DataModel.MapLocation(actual.X, actual.Y, _viewModel.SelectedFloorIndex, zone).ToString(_viewModel.FloorCount > 1));
            }
        }

        /// <summary>
        /// The file is read twice. The first pass builds the analysis and runs CheckSanity; after
        /// the user confirms the mapping, the file is reopened from the start for the import. Any
        /// exception from either pass, including from CheckSanity, is reported in an error box.
        /// </summary>
        private void ToolsImportMenuItem_Click(object sender, EventArgs e)
        {
            string filename;
            if (Forms.ExportToCsvUtils.ShowWinFormsOpenFileDialog("Choose Import File", out filename))
            {
                try
                {
                    LocationImportAnalysis analysis;
                    using (StreamReader importFileReader = File.OpenText(filename))
                    {
                        analysis = new LocationImportAnalysis(importFileReader);
                        analysis.CheckSanity();
                    }
                    if (ShowImportLocationsDialog(analysis))
                    {
                        using (StreamReader importFileReader = File.OpenText(filename))
                        {
                            ImportLocations(importFileReader, analysis);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error importing data: {ex.Message}", "Location Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The dialog gets the source columns and floors from the analysis and the destinations
        /// from the user attribute columns and floor indexes. A null dialog result counts as false.
        /// </summary>
        private bool ShowImportLocationsDialog(LocationImportAnalysis analysis)
        {
            var dialog = new Wpf.Wayfinding.ImportLocationsDialog();
            var viewModel = dialog.ViewModel;
            viewModel.Columns = analysis.Columns;
            viewModel.Floors = analysis.Floors;
            viewModel.AvailableDestinationColumns = _locationManager.UserColumnNames;
            viewModel.AvailableDestinationFloors = AllFloors;
            return dialog.ShowFromWinForms(this).GetValueOrDefault();
        }

        /// <summary>
        /// Grid edits are committed first so the cloned data includes them. The import runs into
        /// the object returned by Clone, and FloorData is replaced only after Execute returns, so
        /// an exception leaves the view model's FloorData as it was. The position generator is
        /// sized from the first floor image when there is one.
        /// </summary>
        private void ImportLocations(StreamReader importFileReader, LocationImportAnalysis analysis)
        {
            _viewModel.RequestFloorDataCommit();
            var floorData = (DataModel.FloorData)_viewModel.FloorData.Clone();
            var importer = new LocationImporter(analysis, floorData);
            Image image = FloorImages.FirstOrDefault();
            if (image != null)
            {
                importer.ConfigurePositionGenerator(ContentManager.Util.Forms.GdiSizeToSizeI(image.Size));
            }
            importer.Execute(importFileReader);
            _viewModel.FloorData = floorData;
            InvalidateMapPanel();
            // Chooses the singular only for exactly one, for example "1 record imported." but "0
            // records imported."
            string recordsString = importer.RecordCount == 1 ? "record" : "records";
            MessageBox.Show($"{importer.RecordCount} {recordsString} imported.", "Import Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// The attribute and floor choice comes first, then the file name; cancelling either step
        /// writes nothing. Write errors are shown in an error box.
        /// </summary>
        private void ToolsExportMenuItem_Click(object sender, EventArgs e)
        {
            if (ShowExportLocationsDialog(out var exportViewModel))
            {
                string filename;
                if (Forms.ExportToCsvUtils.ShowWinFormsSaveFileDialog("Choose Export File", out filename))
                {
                    try
                    {
                        using (var writer = File.CreateText(filename))
                        {
                            ExportLocations(exportViewModel, writer);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error exporting data: {ex.Message}", "Location Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
		}

        /// <summary>
        /// Pre-fills each floor with its asset count and selects every floor and attribute before
        /// showing the dialog. A null dialog result counts as false.
        /// </summary>
        private bool ShowExportLocationsDialog(out ViewModels.Wayfinding.ExportLocationsViewModel exportViewModel)
        {
            var dialog = new Wpf.Wayfinding.ExportLocationsDialog();
            exportViewModel = dialog.ViewModel;
            exportViewModel.Attributes = ComputeLocationExporterAttributes().ToList();
            exportViewModel.Floors = AllFloors.Select(index =>  new ViewModels.Wayfinding.LocationExporterFloor(index)
            {
                RecordCount = _locationManager.AssetsOnFloor(index).Count()
            }).ToList();
            exportViewModel.SelectAllFloors();
            exportViewModel.SelectAllAttributes();
            return dialog.ShowFromWinForms(this).GetValueOrDefault();
        }

        /// <summary>
        /// Order in the list: the four system attributes, then the user columns, then the
        /// breadcrumbs.
        /// </summary>
        IEnumerable<ViewModels.Wayfinding.LocationExporterAttribute> ComputeLocationExporterAttributes()
        {
            List<ViewModels.Wayfinding.LocationExporterAttribute> systemAttributes = new List<ViewModels.Wayfinding.LocationExporterAttribute>
            {
                new LocationExporterSystemAttribute(LocationExporterSystemAttributeKind.Coordinates),
                new LocationExporterSystemAttribute(LocationExporterSystemAttributeKind.Floor),
                new LocationExporterSystemAttribute(LocationExporterSystemAttributeKind.Zone),
                new LocationExporterSystemAttribute(LocationExporterSystemAttributeKind.Egress)
            };
            var userAttributes = _locationManager.UserColumnNames.Select(columnName => new LocationExporterUserAttribute(columnName));
            var breadcrumbs = ComputeLocationExporterBreadcrumbs();
            return systemAttributes.Concat(userAttributes).Concat(breadcrumbs);
        }

        /// <summary>
        /// Breadcrumbs are the variable names found on asset locations across all floors,
        /// deduplicated case-insensitively, so "Gate" and "GATE" yield one entry with the spelling
        /// seen first.
        /// </summary>
        private IEnumerable<ViewModels.Wayfinding.LocationExporterAttribute> ComputeLocationExporterBreadcrumbs()
        {
            return AllFloors.SelectMany(index => _locationManager.AssetsOnFloor(index)).SelectMany(a => a.Location.Variables.Keys).Distinct(StringComparer.InvariantCultureIgnoreCase).Select(name => new LocationExporterBreadcrumb(name));
        }

        /// <summary>
        /// Grid edits are committed first. The exporter receives only the selected attributes and
        /// floors, and the record count drives the message, for example "0 records written."
        /// </summary>
        private void ExportLocations(ViewModels.Wayfinding.ExportLocationsViewModel exportViewModel, TextWriter writer)
        {
            _viewModel.RequestFloorDataCommit();
            LocationExporter exporter = new LocationExporter(_viewModel.FloorData)
            {
                Attributes = exportViewModel.Attributes.Where(attribute => attribute.IsSelected),
                Floors = exportViewModel.Floors.Where(floor => floor.IsSelected),
            };
            exporter.Write(writer);
            int recordCount = exporter.RecordCount;
            string recordsString = recordCount == 1 ? "record" : "records";
            MessageBox.Show($"{recordCount.ToString()} {recordsString} written.", "Location Export Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Besides the designer components, this disposes the floor list editor and viewer that
        /// were created in code.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                _floorListEditor.Dispose();
                _floorPlanViewer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adding a floor is delegated to the floor list editor, which owns the floor list view
        /// model.
        /// </summary>
        private void AddFloorToolStripButton_Click(object sender, EventArgs e)
        {
            _floorListEditor.AddFloor();
        }

        /// <summary>
        /// The settings grid is docked to fill its panel and shows categories without a toolbar or
        /// help pane.
        /// </summary>
        private void InitializeSettingsPropertyGrid()
        {
            _settingsPanel.Controls.Add(_settingsPropertyGrid);
            _settingsPropertyGrid.Dock = DockStyle.Fill;
            _settingsPropertyGrid.HelpVisible = false;
            _settingsPropertyGrid.Location = new System.Drawing.Point(0, 0);
            _settingsPropertyGrid.Margin = new System.Windows.Forms.Padding(0);
            _settingsPropertyGrid.Name = "_settingsPropertyGrid";
            _settingsPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            _settingsPropertyGrid.Size = new System.Drawing.Size(274, 29);
            _settingsPropertyGrid.TabIndex = 4;
            _settingsPropertyGrid.ToolbarVisible = false;
        }

        /// <summary>
        /// This grid is anchored rather than docked, and its place below the button panel is set by
        /// UpdateCoordinateSystemPropertyGridSize.
        /// </summary>
        private void InitializeCoordinateSystemPropertyGrid()
        {
            _coordinateSystemPanel.Controls.Add(_coordinateSystemPropertyGrid);
            _coordinateSystemPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            _coordinateSystemPropertyGrid.HelpVisible = false;
            _coordinateSystemPropertyGrid.Location = new System.Drawing.Point(0, 21);
            _coordinateSystemPropertyGrid.Margin = new System.Windows.Forms.Padding(0);
            _coordinateSystemPropertyGrid.Name = "_coordinateSystemPropertyGrid";
            _coordinateSystemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            _coordinateSystemPropertyGrid.Size = new System.Drawing.Size(238, 39);
            _coordinateSystemPropertyGrid.TabIndex = 3;
            _coordinateSystemPropertyGrid.ToolbarVisible = false;
        }

        /// <summary>
        /// Copies the initial path and egress styling into the viewer; later changes arrive through
        /// ViewModel_PropertyChanged.
        /// </summary>
        private void InitializeFloorPlanViewer()
        {
            _floorPlanViewer.PathColor = _viewModel.PathColor;
            _floorPlanViewer.PathThickness = _viewModel.PathThickness;
            _floorPlanViewer.PathStyle = _viewModel.PathStyle;
            _floorPlanViewer.EgressColor = _viewModel.EgressColor;
            _floorPlanViewer.EgressThickness = _viewModel.EgressThickness;
            _floorPlanViewer.EgressStyle = _viewModel.EgressStyle;
        }

        /// <summary>
        /// The list editor is bound to the view model's floor list and fills the Floors panel, with
        /// owner-drawn 80-pixel rows and no editing on double click.
        /// </summary>
        private void InitializeFloorListEditor()
        {
            _floorListEditor.ButtonPanel.BackColor = ProfessionalColors.ToolStripDropDownBackground;
            _floorListEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            _floorListEditor.DrawMode = DrawMode.OwnerDrawFixed;
            _floorListEditor.EditOnDoubleClick = false;
            _floorListEditor.ItemHeight = 80;
            _floorListEditor.ListControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _floorListEditor.Name = "_floorListEditor";
            _floorListEditor.UrlBrowseDialogOwner = this;
            _floorListEditor.ViewModel = _viewModel.FloorList;
            _floorsPanel.Controls.Add(_floorListEditor);
        }

        /// <summary>
        /// Cast throws InvalidCastException when enumerated if any item is not a
        /// FloorImageListItem.
        /// </summary>
        private IEnumerable<FloorImageListItem> FloorItems => _viewModel.FloorItems.Cast<FloorImageListItem>();
        private IEnumerable<Image> FloorImages => FloorItems.Select(item => item.Image);

        /// <summary>
        /// Both lookups cast the view model's item, so a non-image item at the index throws.
        /// </summary>
        private Image FloorImageAt(int index)
        {
            return ItemAt(index).Image;
        }

        private FloorImageListItem ItemAt(int index)
        {
            return (FloorImageListItem)_viewModel.FloorItemAt(index);
        }

        /// <summary>
        /// Designer layout, built with layout suspended. The grid, menu and resize handlers are
        /// wired here, while the map panel, property grids and floor list editor are added in code
        /// afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _okButton = new Button();
            _cancelButton = new Button();
            _mainSplitContainer = new SplitContainer();
            _sideSplitContainer = new SplitContainer();
            _floorsPanel = new Panel();
            _testRoutePanel = new Panel();
            _testRouteTextBox = new TextBox();
            _settingsPanel = new Panel();
            _coordinateSystemPanel = new Panel();
            _coordinateSystemButtonPanel = new FlowLayoutPanel();
            _coordinateSystemPreserveComboBox = new ComboBox();
            _areasPanel = new Panel();
            _areasButtonPanel = new FlowLayoutPanel();
            _areasCreateButton = new Button();
            _areasDeleteButton = new Button();
            _areaGrid = new DataGridView();
            _areaGridIndexColumn = new DataGridViewTextBoxColumn();
            _pathsPanel = new Panel();
            _pathsButtonPanel = new FlowLayoutPanel();
            _pathsCreateButton = new Button();
            _pathsDeleteButton = new Button();
            _pathGrid = new DataGridView();
            pathGridNameColumn = new DataGridViewTextBoxColumn();
            pathGridZoneColumn = new DataGridViewTextBoxColumn();
            _toolPanelCaptionLabel = new Label();
            _locationsPanel = new Panel();
            _locationsButtonPanel = new FlowLayoutPanel();
            _locationsAddAttributeButton = new Button();
            _locationGrid = new DataGridView();
            locationGridXColumn = new DataGridViewTextBoxColumn();
            locationGridYColumn = new DataGridViewTextBoxColumn();
            locationGridZoneColumn = new DataGridViewTextBoxColumn();
            locationGridEgressIdColumn = new DataGridViewTextBoxColumn();
            _instructionsBodyTextBox = new TextBox();
            _instructionsTitleLabel = new Label();
            _locationGridHeaderMenu = new ContextMenuStrip(components);
            _locationGridHeaderAddAttributeMenuItem = new ToolStripMenuItem();
            _locationGridHeaderEditAttributeMenuItem = new ToolStripMenuItem();
            _locationGridHeaderEditNameTextMenuItem = new ToolStripTextBox();
            _locationGridHeaderDeleteAttributeMenuItem = new ToolStripMenuItem();
            _locationGridCellMenu = new ContextMenuStrip(components);
            _locationGridDeleteLocationMenuItem = new ToolStripMenuItem();
            _mainMenu = new MenuStrip();
            _editMenu = new ToolStripMenuItem();
            _editCopyCurrentCoordinatesMenuItem = new ToolStripMenuItem();
            _viewMenu = new ToolStripMenuItem();
            _viewLocationsMenuItem = new ToolStripMenuItem();
            _viewPathsMenuItem = new ToolStripMenuItem();
            _viewAreasMenuItem = new ToolStripMenuItem();
            _viewExtendedAttributesMenuItem = new ToolStripMenuItem();
            _viewAnnotatedOnlyMenuItem = new ToolStripMenuItem();
            _viewYouAreHereMenuItem = new ToolStripMenuItem();
            _viewSeparatorMenuItem1 = new ToolStripSeparator();
            _viewHelpMenuItem = new ToolStripMenuItem();
            _toolsMenu = new ToolStripMenuItem();
            _toolsEditorSettingsMenuItem = new ToolStripMenuItem();
            _toolsSeparator1 = new ToolStripSeparator();
            _toolsTransformCoordinatesMenuItem = new ToolStripMenuItem();
            _toolsImportMenuItem = new ToolStripMenuItem();
            _toolsExportMenuItem = new ToolStripMenuItem();
            _mainToolStrip = new ToolStrip();
            _floorsToolStripButton = new ToolStripButton();
            _locationsToolStripButton = new ToolStripButton();
            _pathsToolStripButton = new ToolStripButton();
            _areasToolStripButton = new ToolStripButton();
            _coordinateSystemToolStripButton = new ToolStripButton();
            _testRouteToolStripButton = new ToolStripButton();
            _settingsToolStripButton = new ToolStripButton();
            _mouseCoordinatesLabel = new Label();
            _areaGridHeaderMenu = new ContextMenuStrip(components);
            _areaGridHeaderAddAttributeMenuItem = new ToolStripMenuItem();
            _areaGridHeaderEditAttributeMenuItem = new ToolStripMenuItem();
            _areaGridHeaderEditNameTextMenuItem = new ToolStripTextBox();
            _areaGridHeaderDeleteAttributeMenuItem = new ToolStripMenuItem();
            _toolStatusLabel = new Label();
            ((ISupportInitialize)_mainSplitContainer).BeginInit();
            _mainSplitContainer.Panel2.SuspendLayout();
            _mainSplitContainer.SuspendLayout();
            ((ISupportInitialize)_sideSplitContainer).BeginInit();
            _sideSplitContainer.Panel1.SuspendLayout();
            _sideSplitContainer.Panel2.SuspendLayout();
            _sideSplitContainer.SuspendLayout();
            _testRoutePanel.SuspendLayout();
            _coordinateSystemPanel.SuspendLayout();
            _coordinateSystemButtonPanel.SuspendLayout();
            _areasPanel.SuspendLayout();
            _areasButtonPanel.SuspendLayout();
            ((ISupportInitialize)_areaGrid).BeginInit();
            _pathsPanel.SuspendLayout();
            _pathsButtonPanel.SuspendLayout();
            ((ISupportInitialize)_pathGrid).BeginInit();
            _locationsPanel.SuspendLayout();
            _locationsButtonPanel.SuspendLayout();
            ((ISupportInitialize)_locationGrid).BeginInit();
            _locationGridHeaderMenu.SuspendLayout();
            _locationGridCellMenu.SuspendLayout();
            _mainMenu.SuspendLayout();
            _mainToolStrip.SuspendLayout();
            _areaGridHeaderMenu.SuspendLayout();
            SuspendLayout();
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Location = new Point(781, 638);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(75, 23);
            _okButton.TabIndex = 100;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new Point(862, 638);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new Size(75, 23);
            _cancelButton.TabIndex = 101;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _mainSplitContainer
            // 
            _mainSplitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _mainSplitContainer.Location = new Point(71, 24);
            _mainSplitContainer.Margin = new Padding(0);
            _mainSplitContainer.Name = "_mainSplitContainer";
            _mainSplitContainer.Panel2.Controls.Add(_sideSplitContainer);
            _mainSplitContainer.Size = new Size(870, 611);
            _mainSplitContainer.SplitterDistance = 609;
            _mainSplitContainer.SplitterWidth = 6;
            _mainSplitContainer.TabIndex = 0;
            // 
            // _sideSplitContainer
            // 
            _sideSplitContainer.Dock = DockStyle.Fill;
            _sideSplitContainer.Location = new Point(0, 0);
            _sideSplitContainer.Margin = new Padding(0);
            _sideSplitContainer.Name = "_sideSplitContainer";
            _sideSplitContainer.Orientation = Orientation.Horizontal;
            _sideSplitContainer.Panel1.Controls.Add(_floorsPanel);
            _sideSplitContainer.Panel1.Controls.Add(_testRoutePanel);
            _sideSplitContainer.Panel1.Controls.Add(_settingsPanel);
            _sideSplitContainer.Panel1.Controls.Add(_coordinateSystemPanel);
            _sideSplitContainer.Panel1.Controls.Add(_areasPanel);
            _sideSplitContainer.Panel1.Controls.Add(_pathsPanel);
            _sideSplitContainer.Panel1.Controls.Add(_toolPanelCaptionLabel);
            _sideSplitContainer.Panel1.Controls.Add(_locationsPanel);
            _sideSplitContainer.Panel2.Controls.Add(_instructionsBodyTextBox);
            _sideSplitContainer.Panel2.Controls.Add(_instructionsTitleLabel);
            _sideSplitContainer.Size = new Size(255, 611);
            _sideSplitContainer.SplitterDistance = 470;
            _sideSplitContainer.TabIndex = 1;
            _sideSplitContainer.TabStop = false;
            // 
            // _floorsPanel
            // 
            _floorsPanel.Location = new Point(1, 21);
            _floorsPanel.Margin = new Padding(0);
            _floorsPanel.Name = "_floorsPanel";
            _floorsPanel.Size = new Size(256, 29);
            _floorsPanel.TabIndex = 8;
            // 
            // _testRoutePanel
            // 
            _testRoutePanel.Controls.Add(_testRouteTextBox);
            _testRoutePanel.Location = new Point(1, 438);
            _testRoutePanel.Margin = new Padding(0);
            _testRoutePanel.Name = "_testRoutePanel";
            _testRoutePanel.Size = new Size(255, 32);
            _testRoutePanel.TabIndex = 7;
            // 
            // _testRouteTextBox
            // 
            _testRouteTextBox.Dock = DockStyle.Fill;
            _testRouteTextBox.Location = new Point(0, 0);
            _testRouteTextBox.Multiline = true;
            _testRouteTextBox.Name = "_testRouteTextBox";
            _testRouteTextBox.ReadOnly = true;
            _testRouteTextBox.ScrollBars = ScrollBars.Both;
            _testRouteTextBox.Size = new Size(255, 32);
            _testRouteTextBox.TabIndex = 0;
            // 
            // _settingsPanel
            // 
            _settingsPanel.Location = new Point(1, 406);
            _settingsPanel.Margin = new Padding(0);
            _settingsPanel.Name = "_settingsPanel";
            _settingsPanel.Size = new Size(256, 29);
            _settingsPanel.TabIndex = 6;
            // 
            // _coordinateSystemPanel
            // 
            _coordinateSystemPanel.Controls.Add(_coordinateSystemButtonPanel);
            _coordinateSystemPanel.Location = new Point(1, 337);
            _coordinateSystemPanel.Margin = new Padding(0);
            _coordinateSystemPanel.Name = "_coordinateSystemPanel";
            _coordinateSystemPanel.Size = new Size(256, 60);
            _coordinateSystemPanel.TabIndex = 5;
            // 
            // _coordinateSystemButtonPanel
            // 
            _coordinateSystemButtonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _coordinateSystemButtonPanel.BackColor = SystemColors.Control;
            _coordinateSystemButtonPanel.Controls.Add(_coordinateSystemPreserveComboBox);
            _coordinateSystemButtonPanel.Location = new Point(0, 0);
            _coordinateSystemButtonPanel.Margin = new Padding(0);
            _coordinateSystemButtonPanel.Name = "_coordinateSystemButtonPanel";
            _coordinateSystemButtonPanel.Size = new Size(256, 21);
            _coordinateSystemButtonPanel.TabIndex = 4;
            _coordinateSystemButtonPanel.Resize += CoordinateSystemButtonPanel_Resize;
            // 
            // _coordinateSystemPreserveComboBox
            // 
            _coordinateSystemPreserveComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _coordinateSystemPreserveComboBox.FormattingEnabled = true;
            _coordinateSystemPreserveComboBox.Location = new Point(0, 0);
            _coordinateSystemPreserveComboBox.Margin = new Padding(0);
            _coordinateSystemPreserveComboBox.Name = "_coordinateSystemPreserveComboBox";
            _coordinateSystemPreserveComboBox.Size = new Size(256, 21);
            _coordinateSystemPreserveComboBox.TabIndex = 0;
            // 
            // _areasPanel
            // 
            _areasPanel.Controls.Add(_areasButtonPanel);
            _areasPanel.Controls.Add(_areaGrid);
            _areasPanel.Location = new Point(1, 251);
            _areasPanel.Margin = new Padding(0);
            _areasPanel.Name = "_areasPanel";
            _areasPanel.Size = new Size(255, 77);
            _areasPanel.TabIndex = 4;
            // 
            // _areasButtonPanel
            // 
            _areasButtonPanel.BackColor = SystemColors.Control;
            _areasButtonPanel.Controls.Add(_areasCreateButton);
            _areasButtonPanel.Controls.Add(_areasDeleteButton);
            _areasButtonPanel.Dock = DockStyle.Top;
            _areasButtonPanel.Location = new Point(0, 0);
            _areasButtonPanel.Margin = new Padding(0);
            _areasButtonPanel.Name = "_areasButtonPanel";
            _areasButtonPanel.Size = new Size(255, 27);
            _areasButtonPanel.TabIndex = 5;
            _areasButtonPanel.Resize += AreasButtonPanel_Resize;
            // 
            // _areasCreateButton
            // 
            _areasCreateButton.Image = Properties.Resources.addIcon;
            _areasCreateButton.Location = new Point(0, 2);
            _areasCreateButton.Margin = new Padding(0, 2, 2, 2);
            _areasCreateButton.Name = "_areasCreateButton";
            _areasCreateButton.Size = new Size(23, 23);
            _areasCreateButton.TabIndex = 2;
            _areasCreateButton.UseVisualStyleBackColor = true;
            _areasCreateButton.Click += AreasCreateButton_Click;
            // 
            // _areasDeleteButton
            // 
            _areasDeleteButton.Image = Properties.Resources.removeIcon;
            _areasDeleteButton.Location = new Point(25, 2);
            _areasDeleteButton.Margin = new Padding(0, 2, 2, 2);
            _areasDeleteButton.Name = "_areasDeleteButton";
            _areasDeleteButton.Size = new Size(23, 23);
            _areasDeleteButton.TabIndex = 3;
            _areasDeleteButton.UseVisualStyleBackColor = true;
            _areasDeleteButton.Click += AreasDeleteButton_Click;
            // 
            // _areaGrid
            // 
            _areaGrid.AllowUserToAddRows = false;
            _areaGrid.AllowUserToDeleteRows = false;
            _areaGrid.AllowUserToResizeRows = false;
            _areaGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _areaGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _areaGrid.Columns.AddRange(new DataGridViewColumn[] { _areaGridIndexColumn });
            _areaGrid.Location = new Point(0, 27);
            _areaGrid.Margin = new Padding(0);
            _areaGrid.MultiSelect = false;
            _areaGrid.Name = "_areaGrid";
            _areaGrid.RowHeadersVisible = false;
            _areaGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _areaGrid.ShowEditingIcon = false;
            _areaGrid.Size = new Size(254, 50);
            _areaGrid.TabIndex = 4;
            _areaGrid.ColumnHeaderMouseClick += AreaGrid_ColumnHeaderMouseClick;
            // 
            // _areaGridIndexColumn
            // 
            _areaGridIndexColumn.HeaderText = "Index";
            _areaGridIndexColumn.Name = "_areaGridIndexColumn";
            _areaGridIndexColumn.ReadOnly = true;
            _areaGridIndexColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // _pathsPanel
            // 
            _pathsPanel.Controls.Add(_pathsButtonPanel);
            _pathsPanel.Controls.Add(_pathGrid);
            _pathsPanel.Location = new Point(2, 161);
            _pathsPanel.Margin = new Padding(0);
            _pathsPanel.Name = "_pathsPanel";
            _pathsPanel.Size = new Size(255, 80);
            _pathsPanel.TabIndex = 3;
            // 
            // _pathsButtonPanel
            // 
            _pathsButtonPanel.BackColor = SystemColors.Control;
            _pathsButtonPanel.Controls.Add(_pathsCreateButton);
            _pathsButtonPanel.Controls.Add(_pathsDeleteButton);
            _pathsButtonPanel.Dock = DockStyle.Top;
            _pathsButtonPanel.Location = new Point(0, 0);
            _pathsButtonPanel.Margin = new Padding(0);
            _pathsButtonPanel.Name = "_pathsButtonPanel";
            _pathsButtonPanel.Size = new Size(255, 27);
            _pathsButtonPanel.TabIndex = 4;
            _pathsButtonPanel.Resize += PathsButtonPanel_Resize;
            // 
            // _pathsCreateButton
            // 
            _pathsCreateButton.Image = Properties.Resources.addIcon;
            _pathsCreateButton.Location = new Point(0, 2);
            _pathsCreateButton.Margin = new Padding(0, 2, 2, 2);
            _pathsCreateButton.Name = "_pathsCreateButton";
            _pathsCreateButton.Size = new Size(23, 23);
            _pathsCreateButton.TabIndex = 0;
            _pathsCreateButton.UseVisualStyleBackColor = true;
            _pathsCreateButton.Click += PathsCreateButton_Click;
            // 
            // _pathsDeleteButton
            // 
            _pathsDeleteButton.Image = Properties.Resources.removeIcon;
            _pathsDeleteButton.Location = new Point(25, 2);
            _pathsDeleteButton.Margin = new Padding(0, 2, 2, 2);
            _pathsDeleteButton.Name = "_pathsDeleteButton";
            _pathsDeleteButton.Size = new Size(23, 23);
            _pathsDeleteButton.TabIndex = 1;
            _pathsDeleteButton.UseVisualStyleBackColor = true;
            _pathsDeleteButton.Click += PathsDeleteButton_Click;
            // 
            // _pathGrid
            // 
            _pathGrid.AllowUserToAddRows = false;
            _pathGrid.AllowUserToDeleteRows = false;
            _pathGrid.AllowUserToResizeRows = false;
            _pathGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _pathGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _pathGrid.Columns.AddRange(new DataGridViewColumn[] { pathGridNameColumn, pathGridZoneColumn });
            _pathGrid.Location = new Point(0, 27);
            _pathGrid.Margin = new Padding(0);
            _pathGrid.MultiSelect = false;
            _pathGrid.Name = "_pathGrid";
            _pathGrid.RowHeadersVisible = false;
            _pathGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _pathGrid.ShowEditingIcon = false;
            _pathGrid.Size = new Size(255, 53);
            _pathGrid.TabIndex = 3;
            // 
            // pathGridNameColumn
            // 
            pathGridNameColumn.HeaderText = "Name";
            pathGridNameColumn.Name = "pathGridNameColumn";
            pathGridNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // pathGridZoneColumn
            // 
            pathGridZoneColumn.HeaderText = "Zone";
            pathGridZoneColumn.Name = "pathGridZoneColumn";
            // 
            // _toolPanelCaptionLabel
            // 
            _toolPanelCaptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _toolPanelCaptionLabel.BackColor = SystemColors.ControlLight;
            _toolPanelCaptionLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _toolPanelCaptionLabel.ForeColor = SystemColors.ControlText;
            _toolPanelCaptionLabel.Location = new Point(0, 0);
            _toolPanelCaptionLabel.Margin = new Padding(0);
            _toolPanelCaptionLabel.Name = "_toolPanelCaptionLabel";
            _toolPanelCaptionLabel.Size = new Size(254, 21);
            _toolPanelCaptionLabel.TabIndex = 0;
            _toolPanelCaptionLabel.Text = "[Panel Caption]";
            _toolPanelCaptionLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _locationsPanel
            // 
            _locationsPanel.Controls.Add(_locationsButtonPanel);
            _locationsPanel.Controls.Add(_locationGrid);
            _locationsPanel.Location = new Point(1, 60);
            _locationsPanel.Margin = new Padding(0);
            _locationsPanel.Name = "_locationsPanel";
            _locationsPanel.Size = new Size(256, 92);
            _locationsPanel.TabIndex = 1;
            // 
            // _locationsButtonPanel
            // 
            _locationsButtonPanel.BackColor = SystemColors.Control;
            _locationsButtonPanel.Controls.Add(_locationsAddAttributeButton);
            _locationsButtonPanel.Dock = DockStyle.Top;
            _locationsButtonPanel.Location = new Point(0, 0);
            _locationsButtonPanel.Margin = new Padding(0);
            _locationsButtonPanel.Name = "_locationsButtonPanel";
            _locationsButtonPanel.Size = new Size(256, 27);
            _locationsButtonPanel.TabIndex = 3;
            _locationsButtonPanel.Resize += LocationsButtonPanel_Resize;
            // 
            // _locationsAddAttributeButton
            // 
            _locationsAddAttributeButton.Location = new Point(0, 2);
            _locationsAddAttributeButton.Margin = new Padding(0, 2, 2, 2);
            _locationsAddAttributeButton.Name = "_locationsAddAttributeButton";
            _locationsAddAttributeButton.Size = new Size(83, 23);
            _locationsAddAttributeButton.TabIndex = 1;
            _locationsAddAttributeButton.Text = "&Add Attribute";
            _locationsAddAttributeButton.UseVisualStyleBackColor = true;
            _locationsAddAttributeButton.Click += LocationsAddAttributeButton_Click;
            // 
            // _locationGrid
            // 
            _locationGrid.AllowUserToAddRows = false;
            _locationGrid.AllowUserToResizeRows = false;
            _locationGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _locationGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _locationGrid.Columns.AddRange(new DataGridViewColumn[] { locationGridXColumn, locationGridYColumn, locationGridZoneColumn, locationGridEgressIdColumn });
            _locationGrid.Location = new Point(0, 27);
            _locationGrid.Margin = new Padding(0);
            _locationGrid.MultiSelect = false;
            _locationGrid.Name = "_locationGrid";
            _locationGrid.RowHeadersVisible = false;
            _locationGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _locationGrid.ShowEditingIcon = false;
            _locationGrid.Size = new Size(256, 65);
            _locationGrid.TabIndex = 2;
            _locationGrid.CellMouseClick += LocationGrid_CellMouseClick;
            _locationGrid.ColumnHeaderMouseClick += LocationGrid_ColumnHeaderMouseClick;
            // 
            // locationGridXColumn
            // 
            locationGridXColumn.HeaderText = "X";
            locationGridXColumn.Name = "locationGridXColumn";
            locationGridXColumn.ReadOnly = true;
            locationGridXColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // locationGridYColumn
            // 
            locationGridYColumn.HeaderText = "Y";
            locationGridYColumn.Name = "locationGridYColumn";
            locationGridYColumn.ReadOnly = true;
            locationGridYColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // locationGridZoneColumn
            // 
            locationGridZoneColumn.HeaderText = "Zone";
            locationGridZoneColumn.Name = "locationGridZoneColumn";
            locationGridZoneColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // locationGridEgressIdColumn
            // 
            locationGridEgressIdColumn.HeaderText = "Egress";
            locationGridEgressIdColumn.Name = "locationGridEgressIdColumn";
            locationGridEgressIdColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // _instructionsBodyTextBox
            // 
            _instructionsBodyTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _instructionsBodyTextBox.Location = new Point(0, 21);
            _instructionsBodyTextBox.Margin = new Padding(0);
            _instructionsBodyTextBox.Multiline = true;
            _instructionsBodyTextBox.Name = "_instructionsBodyTextBox";
            _instructionsBodyTextBox.ReadOnly = true;
            _instructionsBodyTextBox.Size = new Size(255, 116);
            _instructionsBodyTextBox.TabIndex = 1;
            _instructionsBodyTextBox.Text = "[instructions body]";
            // 
            // _instructionsTitleLabel
            // 
            _instructionsTitleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _instructionsTitleLabel.BackColor = SystemColors.ControlLight;
            _instructionsTitleLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _instructionsTitleLabel.ForeColor = SystemColors.ControlText;
            _instructionsTitleLabel.Location = new Point(0, 0);
            _instructionsTitleLabel.Margin = new Padding(0);
            _instructionsTitleLabel.Name = "_instructionsTitleLabel";
            _instructionsTitleLabel.Size = new Size(254, 21);
            _instructionsTitleLabel.TabIndex = 0;
            _instructionsTitleLabel.Text = "[Instructions Title]";
            _instructionsTitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _locationGridHeaderMenu
            // 
            _locationGridHeaderMenu.Items.AddRange(new ToolStripItem[] { _locationGridHeaderAddAttributeMenuItem, _locationGridHeaderEditAttributeMenuItem, _locationGridHeaderDeleteAttributeMenuItem });
            _locationGridHeaderMenu.Name = "locationGridHeaderMenu";
            _locationGridHeaderMenu.Size = new Size(158, 70);
            _locationGridHeaderMenu.Opening += LocationGridHeaderMenu_Opening;
            // 
            // _locationGridHeaderAddAttributeMenuItem
            // 
            _locationGridHeaderAddAttributeMenuItem.Name = "_locationGridHeaderAddAttributeMenuItem";
            _locationGridHeaderAddAttributeMenuItem.Size = new Size(157, 22);
            _locationGridHeaderAddAttributeMenuItem.Text = "&Add Attribute";
            _locationGridHeaderAddAttributeMenuItem.Click += LocationGridHeaderAddAttributeMenuItem_Click;
            // 
            // _locationGridHeaderEditAttributeMenuItem
            // 
            _locationGridHeaderEditAttributeMenuItem.DropDownItems.AddRange(new ToolStripItem[] { _locationGridHeaderEditNameTextMenuItem });
            _locationGridHeaderEditAttributeMenuItem.Name = "_locationGridHeaderEditAttributeMenuItem";
            _locationGridHeaderEditAttributeMenuItem.Size = new Size(157, 22);
            _locationGridHeaderEditAttributeMenuItem.Text = "&Edit Attribute";
            // 
            // _locationGridHeaderEditNameTextMenuItem
            // 
            _locationGridHeaderEditNameTextMenuItem.Name = "_locationGridHeaderEditNameTextMenuItem";
            _locationGridHeaderEditNameTextMenuItem.Size = new Size(100, 23);
            _locationGridHeaderEditNameTextMenuItem.Text = "[set at runtime]";
            // 
            // _locationGridHeaderDeleteAttributeMenuItem
            // 
            _locationGridHeaderDeleteAttributeMenuItem.Name = "_locationGridHeaderDeleteAttributeMenuItem";
            _locationGridHeaderDeleteAttributeMenuItem.Size = new Size(157, 22);
            _locationGridHeaderDeleteAttributeMenuItem.Text = "&Delete Attribute";
            _locationGridHeaderDeleteAttributeMenuItem.Click += LocationGridHeaderDeleteAttributeMenuItem_Click;
            // 
            // _locationGridCellMenu
            // 
            _locationGridCellMenu.Items.AddRange(new ToolStripItem[] { _locationGridDeleteLocationMenuItem });
            _locationGridCellMenu.Name = "_locationGridCellMenu";
            _locationGridCellMenu.Size = new Size(157, 26);
            // 
            // _locationGridDeleteLocationMenuItem
            // 
            _locationGridDeleteLocationMenuItem.Name = "_locationGridDeleteLocationMenuItem";
            _locationGridDeleteLocationMenuItem.Size = new Size(156, 22);
            _locationGridDeleteLocationMenuItem.Text = "&Delete Location";
            _locationGridDeleteLocationMenuItem.Click += LocationGridDeleteLocationMenuItem_Click;
            // 
            // _mainMenu
            // 
            _mainMenu.Items.AddRange(new ToolStripItem[] { _editMenu, _viewMenu, _toolsMenu });
            _mainMenu.Location = new Point(0, 0);
            _mainMenu.Name = "_mainMenu";
            _mainMenu.Size = new Size(941, 24);
            _mainMenu.TabIndex = 105;
            _mainMenu.Text = "menuStrip1";
            // 
            // _editMenu
            // 
            _editMenu.DropDownItems.AddRange(new ToolStripItem[] { _editCopyCurrentCoordinatesMenuItem });
            _editMenu.Name = "_editMenu";
            _editMenu.Size = new Size(39, 20);
            _editMenu.Text = "&Edit";
            // 
            // _editCopyCurrentCoordinatesMenuItem
            // 
            _editCopyCurrentCoordinatesMenuItem.Name = "_editCopyCurrentCoordinatesMenuItem";
            _editCopyCurrentCoordinatesMenuItem.ShortcutKeys = Keys.Control | Keys.W;
            _editCopyCurrentCoordinatesMenuItem.Size = new Size(257, 22);
            _editCopyCurrentCoordinatesMenuItem.Text = "&Copy Current Coordinates";
            _editCopyCurrentCoordinatesMenuItem.Click += EditCopyCurrentCoordinatesMenuItem_Click;
            // 
            // _viewMenu
            // 
            _viewMenu.DropDownItems.AddRange(new ToolStripItem[] { _viewLocationsMenuItem, _viewPathsMenuItem, _viewAreasMenuItem, _viewExtendedAttributesMenuItem, _viewAnnotatedOnlyMenuItem, _viewYouAreHereMenuItem, _viewSeparatorMenuItem1, _viewHelpMenuItem });
            _viewMenu.Name = "_viewMenu";
            _viewMenu.Size = new Size(44, 20);
            _viewMenu.Text = "&View";
            // 
            // _viewLocationsMenuItem
            // 
            _viewLocationsMenuItem.CheckOnClick = true;
            _viewLocationsMenuItem.Name = "_viewLocationsMenuItem";
            _viewLocationsMenuItem.Size = new Size(184, 22);
            _viewLocationsMenuItem.Text = "&Locations";
            _viewLocationsMenuItem.CheckedChanged += ViewLocationsMenuItem_CheckedChanged;
            // 
            // _viewPathsMenuItem
            // 
            _viewPathsMenuItem.CheckOnClick = true;
            _viewPathsMenuItem.Name = "_viewPathsMenuItem";
            _viewPathsMenuItem.Size = new Size(184, 22);
            _viewPathsMenuItem.Text = "&Paths";
            _viewPathsMenuItem.CheckedChanged += ViewPathsMenuItem_CheckedChanged;
            // 
            // _viewAreasMenuItem
            // 
            _viewAreasMenuItem.CheckOnClick = true;
            _viewAreasMenuItem.Name = "_viewAreasMenuItem";
            _viewAreasMenuItem.Size = new Size(184, 22);
            _viewAreasMenuItem.Text = "&Areas";
            _viewAreasMenuItem.CheckedChanged += ViewAreasMenuItem_CheckedChanged;
            // 
            // _viewExtendedAttributesMenuItem
            // 
            _viewExtendedAttributesMenuItem.CheckOnClick = true;
            _viewExtendedAttributesMenuItem.Name = "_viewExtendedAttributesMenuItem";
            _viewExtendedAttributesMenuItem.Size = new Size(184, 22);
            _viewExtendedAttributesMenuItem.Text = "&Extended Attributes";
            _viewExtendedAttributesMenuItem.CheckedChanged += ViewExtendedAttributesMenuItem_CheckedChanged;
            // 
            // _viewAnnotatedOnlyMenuItem
            // 
            _viewAnnotatedOnlyMenuItem.CheckOnClick = true;
            _viewAnnotatedOnlyMenuItem.Name = "_viewAnnotatedOnlyMenuItem";
            _viewAnnotatedOnlyMenuItem.Size = new Size(184, 22);
            _viewAnnotatedOnlyMenuItem.Text = "A&nnotated Only";
            _viewAnnotatedOnlyMenuItem.CheckedChanged += ViewAnnotatedOnlyMenuItem_CheckedChanged;
            // 
            // _viewYouAreHereMenuItem
            // 
            _viewYouAreHereMenuItem.CheckOnClick = true;
            _viewYouAreHereMenuItem.Name = "_viewYouAreHereMenuItem";
            _viewYouAreHereMenuItem.Size = new Size(184, 22);
            _viewYouAreHereMenuItem.Text = "&You Are Here Marker";
            _viewYouAreHereMenuItem.CheckedChanged += ViewYouAreHereMenuItem_CheckedChanged;
            // 
            // _viewSeparatorMenuItem1
            // 
            _viewSeparatorMenuItem1.Name = "_viewSeparatorMenuItem1";
            _viewSeparatorMenuItem1.Size = new Size(181, 6);
            // 
            // _viewHelpMenuItem
            // 
            _viewHelpMenuItem.CheckOnClick = true;
            _viewHelpMenuItem.Name = "_viewHelpMenuItem";
            _viewHelpMenuItem.Size = new Size(184, 22);
            _viewHelpMenuItem.Text = "&Help";
            _viewHelpMenuItem.CheckedChanged += ViewHelpMenuItem_CheckedChanged;
            // 
            // _toolsMenu
            // 
            _toolsMenu.DropDownItems.AddRange(new ToolStripItem[] { _toolsEditorSettingsMenuItem, _toolsSeparator1, _toolsTransformCoordinatesMenuItem, _toolsImportMenuItem, _toolsExportMenuItem });
            _toolsMenu.Name = "_toolsMenu";
            _toolsMenu.Size = new Size(48, 20);
            _toolsMenu.Text = "&Tools";
            // 
            // _toolsEditorSettingsMenuItem
            // 
            _toolsEditorSettingsMenuItem.Name = "_toolsEditorSettingsMenuItem";
            _toolsEditorSettingsMenuItem.Size = new Size(205, 22);
            _toolsEditorSettingsMenuItem.Text = "&Editor Settings";
            _toolsEditorSettingsMenuItem.Click += ToolsEditorSettingsMenuItem_Click;
            // 
            // _toolsSeparator1
            // 
            _toolsSeparator1.Name = "_toolsSeparator1";
            _toolsSeparator1.Size = new Size(202, 6);
            // 
            // _toolsTransformCoordinatesMenuItem
            // 
            _toolsTransformCoordinatesMenuItem.Name = "_toolsTransformCoordinatesMenuItem";
            _toolsTransformCoordinatesMenuItem.Size = new Size(205, 22);
            _toolsTransformCoordinatesMenuItem.Text = "&Transform Coordinates...";
            _toolsTransformCoordinatesMenuItem.Click += ToolsTransformCoordinatesMenuItem_Click;
            // 
            // _toolsImportMenuItem
            // 
            _toolsImportMenuItem.Name = "_toolsImportMenuItem";
            _toolsImportMenuItem.Size = new Size(205, 22);
            _toolsImportMenuItem.Text = "&Import...";
            _toolsImportMenuItem.Click += ToolsImportMenuItem_Click;
            // 
            // _toolsExportMenuItem
            // 
            _toolsExportMenuItem.Name = "_toolsExportMenuItem";
            _toolsExportMenuItem.Size = new Size(205, 22);
            _toolsExportMenuItem.Text = "&Export...";
            _toolsExportMenuItem.Click += ToolsExportMenuItem_Click;
            // 
            // _mainToolStrip
            // 
            _mainToolStrip.AutoSize = false;
            _mainToolStrip.Dock = DockStyle.Left;
            _mainToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            _mainToolStrip.ImageScalingSize = new Size(32, 32);
            _mainToolStrip.Items.AddRange(new ToolStripItem[] { _floorsToolStripButton, _locationsToolStripButton, _pathsToolStripButton, _areasToolStripButton, _coordinateSystemToolStripButton, _testRouteToolStripButton, _settingsToolStripButton });
            _mainToolStrip.Location = new Point(0, 24);
            _mainToolStrip.Name = "_mainToolStrip";
            _mainToolStrip.Size = new Size(65, 649);
            _mainToolStrip.TabIndex = 106;
            // 
            // _floorsToolStripButton
            // 
            _floorsToolStripButton.AutoSize = false;
            _floorsToolStripButton.AutoToolTip = false;
            _floorsToolStripButton.Image = Properties.Resources.WayfindingFloors;
            _floorsToolStripButton.ImageTransparentColor = Color.Magenta;
            _floorsToolStripButton.Name = "_floorsToolStripButton";
            _floorsToolStripButton.Size = new Size(64, 64);
            _floorsToolStripButton.Text = "Floors";
            _floorsToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _floorsToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _floorsToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _locationsToolStripButton
            // 
            _locationsToolStripButton.AutoSize = false;
            _locationsToolStripButton.AutoToolTip = false;
            _locationsToolStripButton.Image = Properties.Resources.WayfindingLocations;
            _locationsToolStripButton.ImageTransparentColor = Color.Magenta;
            _locationsToolStripButton.Name = "_locationsToolStripButton";
            _locationsToolStripButton.Size = new Size(66, 64);
            _locationsToolStripButton.Text = "Locations";
            _locationsToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _locationsToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _locationsToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _pathsToolStripButton
            // 
            _pathsToolStripButton.AutoSize = false;
            _pathsToolStripButton.AutoToolTip = false;
            _pathsToolStripButton.Image = Properties.Resources.WayfindingPaths;
            _pathsToolStripButton.ImageTransparentColor = Color.Magenta;
            _pathsToolStripButton.Name = "_pathsToolStripButton";
            _pathsToolStripButton.Size = new Size(64, 64);
            _pathsToolStripButton.Text = "Paths";
            _pathsToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _pathsToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _pathsToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _areasToolStripButton
            // 
            _areasToolStripButton.AutoSize = false;
            _areasToolStripButton.AutoToolTip = false;
            _areasToolStripButton.Image = Properties.Resources.WayfindingAreas;
            _areasToolStripButton.ImageTransparentColor = Color.Magenta;
            _areasToolStripButton.Name = "_areasToolStripButton";
            _areasToolStripButton.Size = new Size(64, 64);
            _areasToolStripButton.Text = "Areas";
            _areasToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _areasToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _areasToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _coordinateSystemToolStripButton
            // 
            _coordinateSystemToolStripButton.AutoSize = false;
            _coordinateSystemToolStripButton.AutoToolTip = false;
            _coordinateSystemToolStripButton.Image = Properties.Resources.WayfindingCoordinateSystem;
            _coordinateSystemToolStripButton.ImageTransparentColor = Color.Magenta;
            _coordinateSystemToolStripButton.Name = "_coordinateSystemToolStripButton";
            _coordinateSystemToolStripButton.Size = new Size(64, 64);
            _coordinateSystemToolStripButton.Text = "Scale";
            _coordinateSystemToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _coordinateSystemToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _coordinateSystemToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _testRouteToolStripButton
            // 
            _testRouteToolStripButton.AutoSize = false;
            _testRouteToolStripButton.AutoToolTip = false;
            _testRouteToolStripButton.Image = Properties.Resources.WayfindingTestRoute;
            _testRouteToolStripButton.ImageTransparentColor = Color.Magenta;
            _testRouteToolStripButton.Name = "_testRouteToolStripButton";
            _testRouteToolStripButton.Size = new Size(64, 64);
            _testRouteToolStripButton.Text = "Test";
            _testRouteToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _testRouteToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _testRouteToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _settingsToolStripButton
            // 
            _settingsToolStripButton.AutoSize = false;
            _settingsToolStripButton.AutoToolTip = false;
            _settingsToolStripButton.Image = Properties.Resources.WayfindingSettings;
            _settingsToolStripButton.ImageTransparentColor = Color.Magenta;
            _settingsToolStripButton.Name = "_settingsToolStripButton";
            _settingsToolStripButton.Size = new Size(64, 64);
            _settingsToolStripButton.Text = "Settings";
            _settingsToolStripButton.TextAlign = ContentAlignment.BottomCenter;
            _settingsToolStripButton.TextDirection = ToolStripTextDirection.Horizontal;
            _settingsToolStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // _mouseCoordinatesLabel
            // 
            _mouseCoordinatesLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _mouseCoordinatesLabel.AutoSize = true;
            _mouseCoordinatesLabel.Location = new Point(68, 643);
            _mouseCoordinatesLabel.Name = "_mouseCoordinatesLabel";
            _mouseCoordinatesLabel.Size = new Size(45, 13);
            _mouseCoordinatesLabel.TabIndex = 107;
            _mouseCoordinatesLabel.Text = "[coords]";
            // 
            // _areaGridHeaderMenu
            // 
            _areaGridHeaderMenu.Items.AddRange(new ToolStripItem[] { _areaGridHeaderAddAttributeMenuItem, _areaGridHeaderEditAttributeMenuItem, _areaGridHeaderDeleteAttributeMenuItem });
            _areaGridHeaderMenu.Name = "locationGridHeaderMenu";
            _areaGridHeaderMenu.Size = new Size(158, 70);
            _areaGridHeaderMenu.Opening += AreaGridHeaderMenu_Opening;
            // 
            // _areaGridHeaderAddAttributeMenuItem
            // 
            _areaGridHeaderAddAttributeMenuItem.Name = "_areaGridHeaderAddAttributeMenuItem";
            _areaGridHeaderAddAttributeMenuItem.Size = new Size(157, 22);
            _areaGridHeaderAddAttributeMenuItem.Text = "&Add Attribute";
            _areaGridHeaderAddAttributeMenuItem.Click += AreaGridHeaderAddAttributeMenuItem_Click;
            // 
            // _areaGridHeaderEditAttributeMenuItem
            // 
            _areaGridHeaderEditAttributeMenuItem.DropDownItems.AddRange(new ToolStripItem[] { _areaGridHeaderEditNameTextMenuItem });
            _areaGridHeaderEditAttributeMenuItem.Name = "_areaGridHeaderEditAttributeMenuItem";
            _areaGridHeaderEditAttributeMenuItem.Size = new Size(157, 22);
            _areaGridHeaderEditAttributeMenuItem.Text = "&Edit Attribute";
            // 
            // _areaGridHeaderEditNameTextMenuItem
            // 
            _areaGridHeaderEditNameTextMenuItem.Name = "_areaGridHeaderEditNameTextMenuItem";
            _areaGridHeaderEditNameTextMenuItem.Size = new Size(100, 23);
            _areaGridHeaderEditNameTextMenuItem.Text = "[set at runtime]";
            // 
            // _areaGridHeaderDeleteAttributeMenuItem
            // 
            _areaGridHeaderDeleteAttributeMenuItem.Name = "_areaGridHeaderDeleteAttributeMenuItem";
            _areaGridHeaderDeleteAttributeMenuItem.Size = new Size(157, 22);
            _areaGridHeaderDeleteAttributeMenuItem.Text = "&Delete Attribute";
            _areaGridHeaderDeleteAttributeMenuItem.Click += AreaGridHeaderDeleteAttributeMenuItem_Click;
            // 
            // _toolStatusLabel
            // 
            _toolStatusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _toolStatusLabel.AutoSize = true;
            _toolStatusLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            _toolStatusLabel.Location = new Point(137, 643);
            _toolStatusLabel.Name = "_toolStatusLabel";
            _toolStatusLabel.Size = new Size(74, 13);
            _toolStatusLabel.TabIndex = 108;
            _toolStatusLabel.Text = "[tool status]";
            // 
            // WayfindingDialog
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new Size(941, 673);
            Controls.Add(_toolStatusLabel);
            Controls.Add(_mouseCoordinatesLabel);
            Controls.Add(_mainToolStrip);
            Controls.Add(_mainMenu);
            Controls.Add(_mainSplitContainer);
            Controls.Add(_cancelButton);
            Controls.Add(_okButton);
            Icon = Properties.Resources.ContentManagerClient;
            MainMenuStrip = _mainMenu;
            Name = "WayfindingDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Wayfinding";
            _mainSplitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)_mainSplitContainer).EndInit();
            _mainSplitContainer.ResumeLayout(false);
            _sideSplitContainer.Panel1.ResumeLayout(false);
            _sideSplitContainer.Panel2.ResumeLayout(false);
            _sideSplitContainer.Panel2.PerformLayout();
            ((ISupportInitialize)_sideSplitContainer).EndInit();
            _sideSplitContainer.ResumeLayout(false);
            _testRoutePanel.ResumeLayout(false);
            _testRoutePanel.PerformLayout();
            _coordinateSystemPanel.ResumeLayout(false);
            _coordinateSystemButtonPanel.ResumeLayout(false);
            _areasPanel.ResumeLayout(false);
            _areasButtonPanel.ResumeLayout(false);
            ((ISupportInitialize)_areaGrid).EndInit();
            _pathsPanel.ResumeLayout(false);
            _pathsButtonPanel.ResumeLayout(false);
            ((ISupportInitialize)_pathGrid).EndInit();
            _locationsPanel.ResumeLayout(false);
            _locationsButtonPanel.ResumeLayout(false);
            ((ISupportInitialize)_locationGrid).EndInit();
            _locationGridHeaderMenu.ResumeLayout(false);
            _locationGridCellMenu.ResumeLayout(false);
            _mainMenu.ResumeLayout(false);
            _mainMenu.PerformLayout();
            _mainToolStrip.ResumeLayout(false);
            _mainToolStrip.PerformLayout();
            _areaGridHeaderMenu.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Draws the checked tool button with the pressed-highlight fill and the selected border
        /// from the renderer's color table; every other button uses the default rendering.
        /// </summary>
        private class SelectedToolButtonRenderer : ToolStripProfessionalRenderer
        {
            private readonly IEnumerable<ToolStripButton> _buttons;

            public SelectedToolButtonRenderer(IEnumerable<ToolStripButton> buttons)
            {
                _buttons = buttons;
            }

            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                // Only buttons from the list given to the constructor, and only while checked, get
                // the custom background.
                if (e.Item is ToolStripButton button && _buttons.Contains(button) && button.Checked)
                {
                    Rectangle buttonRect = new Rectangle(Point.Empty, button.Size);
                    using (SolidBrush backgroundBrush = new SolidBrush(this.ColorTable.ButtonPressedHighlight))
                    {
                        e.Graphics.FillRectangle(backgroundBrush, buttonRect);
                    }
                    using (Pen borderPen = new Pen(this.ColorTable.ButtonSelectedBorder))
                    {
                        // Width and height are reduced by one so the one-pixel border's right and
                        // bottom edges fall inside the button; a 64 x 64 button gets a border from
                        // 0,0 to 63,63.
                        e.Graphics.DrawRectangle(borderPen, buttonRect.X, buttonRect.Y, buttonRect.Width - 1, buttonRect.Height - 1);
                    }
                }
                else
                {
                    base.OnRenderButtonBackground(e);
                }
            }
        }
    }
}
