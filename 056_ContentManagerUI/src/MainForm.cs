/*
 * Builds the application's main Windows Forms window and wires the shared controller, preview,
 * playlist, network-monitor and drag-and-drop services into the designer-created grids, timeline
 * and docking panes. The four-argument constructor subscribes to controller and data-provider
 * events, creates one MainFormMediator that is handed both to the controller and to the content,
 * apps and template grid controls, and registers the preview controller services that fill the
 * preview drop-down. OnLoad then snapshots the designer docking layout, configures proxy and
 * search paths, and sizes the timeline and grid headers. HandleOpenConnectionResult later restores
 * saved column, grid and docking state and starts autosave. Dispose detaches the tree-grid and
 * controller handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ContentManager.UI.Apps;
using ContentManager.UI.Contents;
using ContentManager.UI.Controls;
using ContentManager.UI.Opening;
using ContentManager.UI.Plugins;
using ContentManager.UI.PlayerStatus;
using ContentManager.UI.Preview;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Search;
using ContentManager.UI.Settings;
using ContentManager.UI.Subjects;
using ContentManager.UI.Templates;
using ContentManager.UI.Timelines;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Utilities;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Opening;
using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.WpfPlayerPreview;
using ZALVATRO.WpfPlayerPreview.Hsp;
using Infragistics.Win.UltraWinDock;
using Microsoft.Win32;
using NineRays.Windows.Forms;
using NineRays.Windows.Forms.Grids;
using Signage.Playlists;
using static Logging;
using IPreviewControllerService = ContentManager.UI.ViewModels.Preview.IPreviewControllerService;
using PreviewControllerServiceHost = ContentManager.UI.ViewModels.Preview.PreviewControllerServiceHost;

namespace ContentManager.UI
{
    public partial class MainForm : Form, ContentManager.UI.Wpf.IDialogParent
    {
        #region Construction

        /// <summary>
        /// Builds only the designer-generated controls; none of the services, handlers or
        /// controller wiring set up by the four-argument constructor exist after this one runs.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When disposing, removes the tree-grid, grid-control, drag-drop and
        /// controller/data-provider handlers and calls Cleanup on the content, apps and template
        /// grids, so those objects no longer reference this form through these delegates; only then
        /// are the designer container and the base form disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _treeGrid.NodeExpandChange -= TreeGrid_NodeExpandChange;
                _treeGrid.TopRowChange -= TreeGrid_TopRowChange;
                _treeGrid.DragDrop -= TreeGrid_DragDrop;
                _treeGrid.DragEnter -= TreeGrid_DragEnter;
                _treeGrid.DragOver -= TreeGrid_DragOver;
                _treeGrid.DragLeave -= TreeGrid_DragLeave;
                _treeGrid.KeyUp -= TreeGrid_KeyUp;
                _treeGrid.MouseClick -= TreeGrid_MouseClick;
                _treeGrid.MouseDoubleClick -= TreeGrid_MouseDoubleClick;
                _treeGrid.MouseDown -= TreeGrid_MouseDown;
                _treeGrid.SelectionChanging -= TreeGrid_SelectionChanging;
                _treeGrid.SelectionChanged -= TreeGrid_SelectionChanged;

                _contentGridControl.Cleanup();
                _appsControl.Cleanup();
                _templateGridControl.Cleanup();

                _userGridControl.KeyUp -= GridControl_KeyUp;
                _groupGridControl.KeyUp -= GridControl_KeyUp;
                _nodeDragDropHandler.Cleared -= NodeDragDropHandler_Cleared;
                Controller.ShowStatusRequested -= Controller_ShowStatusRequested;
                Controller.CheckPreviewRestartRequested -= Controller_CheckPreviewRestartRequested;
                Controller.RefreshTimelineRequested -= Controller_RefreshTimelineRequested;
                Controller.DataProviderService.DataChanged -= DataProviderService_DataChanged;
            }

            // components is nullable, so the designer container is disposed only when it was
            // actually created.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Services, Dynamic UI Components and Potential IOC Dependencies

        /// <summary>
        /// Construction order matters: controller events are hooked first, InitializeComponent then
        /// creates every control, and only after that can the mediator, grid controls, preview
        /// drop-down and tool strip be set up, because all of them read designer-created controls.
        /// </summary>
        public MainForm(MainFormController controller, ISplashScreen splashScreen, IChromiumServices chromiumServices, IEdgeServices edgeServices)
        {
            // With opacity 0 the window is invisible when first shown, until its opacity is
            // changed.
            Opacity = 0;

            _playlistPlayerService = ContentManager.UI.Utilities.UiUtil.CreatePlaylistPlayerServiceForms(this);

            _netMonitorHost = new NetworkMonitorHost();
            _netMonitorHost.CloseRequested += NetMonitorHost_CloseRequested;
            _netMonitorHost.EditPropertiesRequested += NetMonitorHost_EditPropertiesRequested;
            _netMonitorHost.NavigateRequested += NetMonitorHost_NavigateRequested;

            Controller = controller;
            SplashScreen = splashScreen;
            ChromiumServices = chromiumServices;

            DialogDispatcher = new MainFormDialogDispatcher(this);

            // These four subscriptions are the ones Dispose removes again.
            Controller.ShowStatusRequested += Controller_ShowStatusRequested;
            Controller.CheckPreviewRestartRequested += Controller_CheckPreviewRestartRequested;
            Controller.RefreshTimelineRequested += Controller_RefreshTimelineRequested;
            Controller.DataProviderService.DataChanged += DataProviderService_DataChanged;

            // Everything below uses _treeGrid, the grid controls, the menus or the tool strips,
            // which exist only after this call.
            InitializeComponent();

            // Gives the controller the dialog dispatcher and a wrapper around the tree grid, so it
            // can open dialogs and work on the network tree.
            Controller.SetViewIntegration(DialogDispatcher, new FlyGridWrapper(_treeGrid));

            _treeGrid.Stylist = new FlyGridColumnHeaderStylist();
            // One stylist instance is shared by the content, apps and template grids initialized
            // below.
            var gridStylist = new FlyGridStylist();

            ImageListFromResources.LoadImageListFromResources(_structureTreeImageList);

            _dragDropHandler = new FormDragDropHandler(this);

            _nodeDragDropHandler = new ControlDragDropHandler(this);
            _nodeDragDropHandler.Cleared += NodeDragDropHandler_Cleared;

            // The mediator needs the Controller of the template, apps and content grids, so it can
            // only be created after InitializeComponent; the same instance is then given to the
            // main controller and passed into those three grids.
            _repositoryMediator = new MainFormMediator(
                this, Controller, _nodeDragDropHandler, _dragDropHandler, DialogDispatcher,
                _templateGridControl.Controller, _appsControl.Controller, _contentGridControl.Controller);

            Controller.SetMediator(_repositoryMediator);

            _contentGridControl.Initialize(_repositoryMediator, gridStylist, TreeImages, _playlistPlayerService);
            _appsControl.Initialize(_repositoryMediator, gridStylist, TreeImages);
            _templateGridControl.Initialize(_repositoryMediator, gridStylist, TreeImages);
            // The user and group grids receive SerializeDataAsync as a delegate for saving, and
            // the user grid also gets the group grid it works with.
            _userGridControl.Initialize(TreeImages, Controller, _groupGridControl, SerializeDataAsync);
            _groupGridControl.Initialize(TreeImages, Controller, SerializeDataAsync);

            // Bounds and window state come from the saved user settings of the previous session.
            ContentManager.UI.Utilities.UiUtil.RestoreFormBounds(this, Properties.Settings.Default.MainFormBounds);
            WindowState = Properties.Settings.Default.MainFormWindowState;
            // Registers three preview back ends, the first two with local directories: the wpf
            // cache path and an HSP folder under the preview path.
            PreviewControllerServiceHost.AddService(new CpwinPreviewControllerService(ContentManager.UI.Wpf.UiUtil.CachePath, HspPreviewPlayerDataDir));
            PreviewControllerServiceHost.AddService(
                new HspPreviewControllerService(new HspPreviewControllerServiceProvider()));
            PreviewControllerServiceHost.AddService(
                new ZALVATRO.WpfPlayerPreview.CpWebPreviewControllerService(new CpWebPreviewControllerServiceProvider(DataProvider, controller.ClientFactory)));
            // Provisional default only; OnLoad replaces it with the service named in the saved
            // settings. First() throws if no service is available.
            PreviewControllerServiceHost.Current = PreviewControllerServiceHost.AvailableServices.First();

            // The drop-down is rebuilt from every registered service, not only the available ones;
            // the Select overload with an index supplies each item's position for its name.
            _previewButton.DropDownItems.Clear();
            _previewButton.DropDownItems.AddRange(
                PreviewControllerServiceHost.Services
                    .Select(CreatePreviewButtonDropDownMenuItem)
                    .ToArray());

            _previewControl.ChromiumServices = chromiumServices;
            _previewControl.EdgeServices = edgeServices;

            CheckPreviewCommands();
            ShowTimeline();

            // Places the network tool strip at the right edge of its parent, inset by the
            // scroll-bar thumb width, and centres it vertically in the grid header plus 3 pixels;
            // for example a 54-pixel header and a 25-pixel strip give (54 - 25) / 2 + 3 = 14 + 3 =
            // 17 with integer division.
            _networkToolStrip.Location = new Point(
                _networkToolStrip.Parent.Width - _networkToolStrip.Width - SystemInformation.HorizontalScrollBarThumbWidth, 
                (_treeGrid.Columns.HeadersHeight - _networkToolStrip.Height) / 2 + 3);
            _networkToolStrip.BringToFront();
            Text = "Content Experience Builder";

            // The timeline and tree grid are registered inside InitializeDragDropHandler; the form
            // itself is registered here, so files dropped anywhere on it reach the same handler.
            InitializeDragDropHandler();
            _dragDropHandler.Register(this);

            _treeGridCutCopyPasteController = new TreeGridCutCopyPasteController(Controller);
            
            // SystemEvents.TimeChanged is a static event, so the system raises it on clock changes
            // for as long as this subscription exists.
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
        }
        
        /// <summary>
        /// Creates one drop-down item per preview service, for example "_previewButtonDropDown0"
        /// for index 0; the service is kept in Tag for the click handler, and the item is disabled
        /// when the service reports it cannot create a preview.
        /// </summary>
        private ToolStripItem CreatePreviewButtonDropDownMenuItem(IPreviewControllerService service, int index)
        {
            var menuItem = new ToolStripMenuItem();
            menuItem.Name = "_previewButtonDropDown" + index;
            menuItem.Tag = service;
            menuItem.Text = service.ServiceName;
            menuItem.Enabled = service.CanCreate;
            menuItem.Click += PreviewButtonDropDownMenuItem_Click;
            return menuItem;
        }

        /// <summary>
        /// HSP preview data lives in an "HSP" folder below the content manager preview path.
        /// </summary>
        private static string HspPreviewPlayerDataDir => Path.Combine(Paths.ContentManagerPreviewPath, "HSP");

        /// <summary>
        /// The data provider may raise this off the UI thread, so the call is re-posted with
        /// BeginInvoke, which does not wait, and returns. It then dispatches on the changed
        /// object's type: User and SignApp changes are ignored, a template change checks whether
        /// its viewer must restart, a content change refreshes views, a subscription change passes
        /// the deleted flag on, and any other type does nothing.
        /// </summary>
        private void DataProviderService_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, DataChangedEventArgs>(DataProviderService_DataChanged), sender, e);
                return;
            }

            if (e.Source is User)
            {
                return;
            }
            else if (e.Source is FormatTemplate)
            {
                CheckForTemplateViewerRestart(e.Source.UniqueId);
            }
            else if (e.Source is SignApp)
            {
                return;
            }
            else if (e.Source is Content c)
            {
                Controller.UpdateViews(c);
            }
            else if (e.Source is Subscription s)
            {
                Controller.UpdateSubscription(s, e.Deleted);
            }
        }

        /// <summary>
        /// Unknown machine names are ignored. The monitor's IgnoreSelectionChange flag is held true
        /// only while GoToItem moves the tree selection to the machine, and reset afterwards.
        /// </summary>
        private void NetMonitorHost_NavigateRequested(object sender, string machineName)
        {
            // Guard against null or empty machine name
            if (string.IsNullOrEmpty(machineName))
                return;

            var mach = DataProvider.FindMachineByName(machineName);
            if (mach != null)
            {
                _netMonitorHost.IgnoreSelectionChange = true;
                GoToItem(mach);
                _netMonitorHost.IgnoreSelectionChange = false;
            }
        }

        /// <summary>
        /// Opens the controller's property editor for the named machine; a name that matches no
        /// machine does nothing.
        /// </summary>
        private void NetMonitorHost_EditPropertiesRequested(object sender, string machineName)
        {
            // Guard against null or empty machine name
            if (string.IsNullOrEmpty(machineName))
                return;

            var mach = DataProvider.FindMachineByName(machineName);
            if (mach != null)
            {
                Controller.EditProperties(mach);
            }
        }

        /// <summary>
        /// Set once by the four-argument constructor and never replaced.
        /// </summary>
        private MainFormController Controller { get; }
        private ISplashScreen SplashScreen { get; }
        private IChromiumServices ChromiumServices { get; }
        private MainFormDialogDispatcher DialogDispatcher { get; }

        #endregion

        /// <summary>
        /// Registers the timeline and tree grid as drop targets and listens for drags entering any
        /// registered control.
        /// </summary>
        private void InitializeDragDropHandler()
        {
            _dragDropHandler.Register(_timeline);
            _dragDropHandler.Register(_treeGrid);

            _dragDropHandler.DragEnter += DragDropHandler_DragEnter;
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Converts the form's pixel bounds into a WPF Rect for WPF dialogs, for example Left 100,
        /// Top 50, Width 800, Height 600 gives Rect(100, 50, 800, 600).
        /// </summary>
        public System.Windows.Rect DialogParentBounds => new(Left, Top, Width, Height);

        #endregion Public Properties

        #region Services

        readonly Signage.Playlists.PlaylistPlayerService _playlistPlayerService;
        readonly NetworkMonitorHost _netMonitorHost;

        /// <summary>
        /// Hash sets hold each pane name at most once; the application-closed set is cleared
        /// whenever a saved docking layout loads successfully.
        /// </summary>
        private HashSet<string> UserClosedControlPanes { get; } = new HashSet<string>();
        private HashSet<string> ApplicationClosedControlPanes { get; } = new HashSet<string>();
        #endregion Services

        #region Drag and Drop Handling

        readonly ControlDragDropHandler _nodeDragDropHandler;
        readonly FormDragDropHandler _dragDropHandler;
        readonly MainFormMediator _repositoryMediator;

        #endregion Drag and Drop Handling

        #region Bookkeeping

        private System.Windows.Forms.ToolTip? _conflictToolTip;
        private System.Windows.Forms.ToolTip? _infoToolTip;
        /// <summary>
        /// Starts at DateTime.MinValue, which is earlier than any real time.
        /// </summary>
        private DateTime _infoToolTipLastShownTime = DateTime.MinValue;
        bool _cleanedUp;
        private ContentManager.UI.ViewModels.Apps.AppConfigurationsListViewModelBase? _appConfigurationViewModel;
        private bool _hasCheckedPluginSettingsMenuVisibility;
        /// <summary>
        /// Created at the end of the constructor from the controller.
        /// </summary>
        private readonly TreeGridCutCopyPasteController _treeGridCutCopyPasteController;

        #endregion Bookkeeping

        #region Search

        private FindDialog? _findDialog;

        #endregion Search

        #region New, Open, Save Data Environments

        /// <summary>
        /// Kicks off the new install wizard.
        /// </summary>
        /// <returns>
        /// An awaitable task.
        /// </returns>
        private Task<DialogResult> StartNewInstallWizard()
        {
            // The preview is suspended before the modal wizard runs.
            SuspendPreview();

            var wizard = new NewInstallWizard
            {
                TreeImages = TreeImages,
                UserInfo = _loggedInUser,
                OpenIdConnectSession = _oidcSession,
                ClientFactory = Controller.ClientFactory,
            };
            // The wizard works on a fresh data provider; only if it returns OK does that provider
            // replace the controller's current one, otherwise it is dropped and the old data stays
            // in place.
            var primer = new ContentManager.Services.DataProvider(null, Controller, Controller.ClientFactory);
            var result = wizard.Execute(primer);
            if (result == DialogResult.OK)
            {
                Controller.DataProviderService = primer;
                RefreshViews(false);
                // After the new data is shown, every tree row is expanded.
                _treeGrid.Rows.ExpandAll();
            }
            // The wizard runs synchronously, so its result is wrapped in an already-completed
            // task.
            return Task.FromResult(result);
        }

        private CurrentUserInfo _loggedInUser;
        private OidcSession _oidcSession;

        #endregion New, Open, Save Data Environments

        #region UI Update

        /// <summary>
        /// Runs base loading first, then initializes the preview, snapshots the docking layout,
        /// sets up proxy, permissions, search paths and the cache directory, sizes the timeline and
        /// headers, loads plugins and picks the saved preview service.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _previewControl.Initialize(Controller);

            try
            {
                // The layout is saved before any stored layout is loaded in
                // HandleOpenConnectionResult, so this temp file holds the designer's default
                // arrangement; a failure is only logged.
                _dockingStateDefaultFilePath = System.IO.Path.GetTempFileName();
                ultraDockManager1.SaveAsBinary(_dockingStateDefaultFilePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Error saving default docking state.", ex);
            }


            ConfigureProxySettings();
            CheckUserPermissions();
            DynamicUrlSearch.AddSearchPath(Paths.UserAppDataPath);
            DynamicUrlSearch.AddSearchPath(ContentManager.UI.Utilities.UiUtil.DefaultContentPath);
            Util.IO.EnsureDirectoryExists(ContentManager.UI.Wpf.UiUtil.CachePath);
            var columns = _treeGrid.Columns;
            var timelineScale = _timeline.TimelineScaleControl;
            int defaultHeight;
            // One chained assignment gives the preview and designer control panels, the timeline
            // scale and the grid headers the same height of 18 pixels per visible scale row; with
            // 3 visible scales all become 54.
            _previewControl.ControlPanelHeight = _templateDesignerControl.ControlPanelHeight = timelineScale.Height = columns.HeadersHeight = defaultHeight = 18 * _timeline.TimelineScaleControl.VisibleScaleCount;
            // The timeline uses the tree grid's default row height, so its rows are the same
            // height as the grid rows.
            _timeline.RowHeight = _treeGrid.Rows.DefaultRowHeight;      
            // The timeline scale starts centred on the current local time.
            _timeline.TimelineScaleControl.CenterOn(DateTime.Now);

            var settings = new CmSettingsFactory();
            Controller.InitializeZalvatroCloudWhitelist(settings);
            InitializePluginManager();

            // Replaces the provisional service chosen in the constructor with the one saved in
            // settings.
            SetCurrentPreviewControllerService();
        }
        
        /// <summary>
        /// Uses the saved preview controller name; if no available service has that name, a warning
        /// is logged and the first available service is used, and First() throws when none is
        /// available.
        /// </summary>
        private static void SetCurrentPreviewControllerService()
        {
            var name = Properties.Settings.Default.PreviewController;

            if (!PreviewControllerServiceHost.TryGetAvailableService(name, out var service))
            {
                Logger.Warn($"Unable to find preview controller service \"{name}\". Using first available instead.");
                service = PreviewControllerServiceHost.AvailableServices.First();
            }

            PreviewControllerServiceHost.Current = service;
        }

        /// <summary>
        /// Checks that the settings for connecting to the ZalvaTro Cloud (CMS) are valid 
        /// and that they have the necessary permisssions.
        /// </summary>
        /// <returns>
        /// True if the checks pass; otherwise false.
        /// </returns>
        private async Task<bool> CheckLicense()
        {
            // Any exception from the license check counts as a failure after logging and a message
            // box; on failure the form cleans up and closes itself before returning false.
            bool success;
            try
            {
                success = await CloudLicenseChecker.CheckLicense(_loggedInUser, this,string.Empty, _oidcSession);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while checking license.", ex);
                MessageBox.Show("Error while checking license. Please check your settings and try again.", "Error");
                success = false;
            }
            if (!success)
            {
                CleanUpForExit();
                Close();
            }
            return success;
        }

        /// <summary>
        /// Settings that fail SftpConnectionProperties.IsValid are replaced by null before
        /// configuring the download proxy; errors from Configure are logged and not rethrown, so
        /// loading continues.
        /// </summary>
        private static void ConfigureProxySettings()
        {
            var settings = ContentManagerSettings.CurrentSettings;

            SftpConnectionProperties proxyConfig;
            if (SftpConnectionProperties.IsValid(settings.ProxySettings))
            {
                proxyConfig = settings.ProxySettings;
            }
            else
            {
                proxyConfig = null;
            }

            try
            {
                ZalvaTro.Download.ProxySettings.Configure(proxyConfig, settings.ProxyBypassList);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error configuring the proxy.", ex);
            }
        }

        #endregion UI Update

        #region Open Default Connection

        /// <summary>
        /// If the open-connection controller asks to close, the form cleans up and closes.
        /// Otherwise column order and visibility are restored and the timeline hooked whatever the
        /// outcome, but saved docking and grid state are applied only on success; a failure with an
        /// exception is logged and reported, a failure without one is silent.
        /// </summary>
        private async Task HandleOpenConnectionResult(OpenDefaultConnectionController openConnectionController,
            ProgressOperationCompletedEventArgs<ContentManager.Services.Result> e)
        {
            if (!openConnectionController.CloseApplication)
            {
                Controller.RestoreColumnOrder();
                Controller.RestoreColumnVisibility();
                _userGridControl.RestoreColumnOrder();
                _groupGridControl.RestoreColumnOrder();

                _timeline.TimelineScaleControl.DoubleClick += TimelineScaleControl_DoubleClick;
                _timeline.InvalidateRows();

                if (e.OperationResult == ContentManager.Services.Result.Succeeded)
                {
                    LoadDockingState();
                    AddSearchPathForConnection(DataProvider.ConnectionInfo);
                    RefreshViews(true);
                    var settings = Properties.Settings.Default;
                    settings.NetworkGridState?.Restore(_treeGrid);
                    _contentGridControl.RestoreGridState(settings.ContentGridState);
                    _appsControl.RestoreGridState(settings.AppGridState);
                    _templateGridControl.RestoreGridState(settings.TemplateGridState);
                }
                else if (e.OperationException != null)
                {
                    Logger.Warn("Unexpected exception while trying to open connection \"" +
                        DataProvider.ConnectionInfo?.ToString() + "\".", e.OperationException);

                    MessageBox.Show(this, "Unable to open connection. Make sure the connection is accessible"
                        + Environment.NewLine + "and that the database is compatible with this version."
                        + Environment.NewLine + "See the log file for details on the error.",
                        "Error Opening Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }  

                var settings1 = Properties.Settings.Default;
                // Autosave starts in both the success and failure paths, using the saved interval
                // and the current data provider.
                Autosave.AutosaveBegin += Autosave_AutosaveBegin;
                Autosave.AutosaveEnd += Autosave_AutosaveEnd;
                Autosave.Start(DataProvider, settings1.AutosaveInterval);

                // When the opened data has no company, the open dialog is shown and awaited.
                if (DataProvider.Company == null)
                {
                    await ShowOpenDialog(DataProvider, false, true);
                }
            }
            else
            {
                CleanUpForExit();
                Close();
            }
        }

        /// <summary>
        /// Applies the stored docking layout only when its version equals DockingStateVersion and
        /// the text is not blank; otherwise the designer layout stays.
        /// </summary>
        private void LoadDockingState()
        {
            var dockingState = Properties.Settings.Default.DockingState;
            if(Properties.Settings.Default.DockingStateVersion == DockingStateVersion && !string.IsNullOrWhiteSpace(dockingState))
            {
                //processing existing docking state
                try
                {
                    // The stored layout is Base64 text holding the binary dock-manager data.
                    using (var ms = new MemoryStream(Convert.FromBase64String(dockingState)))
                    {
                        ultraDockManager1.LoadFromBinary(ms);
                    }

                    ApplicationClosedControlPanes.Clear();
                    GetUserClosedPanes();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error loading docking state.", e);
                    // A layout that fails to load is cleared from settings.
                    Properties.Settings.Default.DockingState = "";
                }
            }

            //existing docking state contains the states of panes and persisted preferred grid width
            //but if the state is never saved (for example on the first application launch) 
            //then we will have a width of 0 and we need to use our hardcoded default

            _networkGridWidthDefault = splitContainer1.SplitterDistance;
            //set column width from settings
            if (Properties.Settings.Default.NetworkGridWidth > 0)
            {
                // Only positive saved widths are applied, so 0 keeps the designer splitter
                // distance.
                splitContainer1.SplitterDistance = Properties.Settings.Default.NetworkGridWidth;
            }
        }
        #endregion Open Default Connection

        #region ShowAllUI
        
        /// <summary>
        /// Three filter entries: sign files (.ds or .zip), zip files only, and all files.
        /// </summary>
        private const string SignFileFilter = "Signs (*.ds;*.zip)|*.ds;*.zip|Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";

        private NetworkTreePluginManager? _pluginManager;
        /// <summary>
        /// Compared with the stored docking layout version.
        /// </summary>
        private const int DockingStateVersion = 6;

        /// <summary>
        /// Path of the temp file holding the designer docking layout captured in OnLoad; stays null
        /// if GetTempFileName throws.
        /// </summary>
        private string? _dockingStateDefaultFilePath;
        /// <summary>
        /// Designer splitter distance recorded in LoadDockingState before any saved width replaces
        /// it.
        /// </summary>
        private int _networkGridWidthDefault;
        private bool _didQueryPendingChangesOnShutdown;
        private bool _didShutDownPlugins;



        #endregion

        #region WPF interaction

        /// <summary>
        /// Key strings naming the docking panes.
        /// </summary>
        private const string ContentPaneKey = "content";
        private const string TemplatesPaneKey = "templates";
        private const string AppsPaneKey = "apps";
        private const string UsersPaneKey = "users";
        private const string GroupsPaneKey = "groups";
        private const string TimelinePaneKey = "timeline";

        #endregion

        #region tree grid drag drop

        /// <summary>
        /// State for a drag within the tree grid: source and target levels, the node currently
        /// under the pointer, and a thread with its cancellation source.
        /// </summary>
        private ILevel? _treeDragDropSource;
        private ILevel? _treeDragDropTarget;
        private ITreeGridNode? _currentTreeGridNodeDraggedOver;
        private Thread? _treeGridDragOverThread;
        private CancellationTokenSource? _treeGridDragCancelSource;

        #endregion

        #region Controls

        /// <summary>
        /// Designer container disposed in Dispose when not null.
        /// </summary>
        private IContainer? components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem _helpProductDetailsMenuItem;
        private ToolStripSeparator _helpMenuSeparator1;
        private ToolStripMenuItem _helpAboutMenuItem;
        private Timeline _timeline;
        /// <summary>
        /// Main network tree grid; Dispose detaches its handlers and the controller works on it
        /// through the FlyGridWrapper.
        /// </summary>
        private FlyGrid _treeGrid;
        private NineRays.Windows.Forms.Grids.TreeViewColumn projectsColumn;
        private ContextMenuStrip treeGridContextMenu;
        private ContextMenuStrip treeGridDragDropContextMenu;
        private ToolStripMenuItem treeGridDragDropContextMenuPasteChild;
        private ToolStripMenuItem treeGridDragDropContextMenuPasteSibling;
        private ToolStripSeparator treeGridDragDropContextMenuSeparator1;
        private ToolStripMenuItem treeGridDragDropContextMenuCancel;
        private ImageList _structureTreeImageList;
        private Infragistics.Win.UltraWinDock.UltraDockManager ultraDockManager1;
        private AutoHideControl _MainFormAutoHideControl;
        private UnpinnedTabArea _MainFormUnpinnedTabAreaTop;
        private UnpinnedTabArea _MainFormUnpinnedTabAreaBottom;
        private UnpinnedTabArea _MainFormUnpinnedTabAreaLeft;
        private UnpinnedTabArea _MainFormUnpinnedTabAreaRight;
        private ToolStripMenuItem viewMenuItem;
        private ToolStripMenuItem viewShowAllMenuItem;
        private DockableWindow dockableWindow1;
        private DockableWindow dockableWindow6;
        private SplitContainer splitContainer1;
        private ToolStripMenuItem viewContentMenuItem;
        private ToolStripMenuItem viewTemplatesMenuItem;
        private WindowDockingArea windowDockingArea6;
        private DockableWindow dockableWindow5;
        private DockableWindow dockableWindow7;
        private DockableWindow dockableWindow8;
        private DockableWindow dockableWindow9;
        private ContextMenuStrip previewAdvanceContextMenu;
        private ToolStripMenuItem _helpReleaseNotesMenuItem;
        private ToolStripMenuItem _helpUsersGuideMenuItem;
        private ToolStripMenuItem toolsMenuItem;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripMenuItem fileNewMenuItem;
        private ToolStripMenuItem fileOpenMenuItem;
        private ToolStripMenuItem fileCloseMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem fileSaveAsMenuItem;
        private ToolStripMenuItem fileExportDatabaseMenuItem;
        private ToolStripMenuItem fileLogoffZalvatroCloudMenuItem;
        private ToolStripSeparator fileMenuSeparator1;
        private ToolStripMenuItem fileExitMenuItem;
        private ToolStripMenuItem toolsReportsMenuItem;
        private ToolStripMenuItem toolsEffectiveLocalTimeMenuItem;
        private ToolStripMenuItem toolsFindMenuItem;
        private ToolStripMenuItem toolsFindExpiredItemsMenuItem;
        private ToolStripMenuItem toolsFindFromConditionsMenuItem;
        private ToolStripMenuItem toolsFindFromResourcesMenuItem;
        private ToolStripMenuItem toolsWorkflowTasks;
        private ToolStripMenuItem toolsTestPermissionsMenuItem;
        private ToolStripMenuItem toolsSendReaderIdMenuItem;
        private ToolStripSeparator viewMenuSeparator1;
        private ToolStripMenuItem viewHistoryMenuItem;
        private ToolStripSeparator viewMenuSeparator3;
        private ToolStripMenuItem viewResetWorkspaceMenuItem;
        private ToolStripMenuItem viewUsersMenuItem;
        private ToolStripMenuItem viewGroupsMenuItem;
        private ToolStripSeparator toolsMenuSeparator1;
        private ToolStripMenuItem toolsSettingsMenuItem;
        private PlayerPreviewControl _previewControl;
        private TemplateDesignerControl _templateDesignerControl;
        private ToolStripMenuItem previewTopMenuItem;
        private ToolStripMenuItem previewMenuItem;
        private ToolStripMenuItem previewCacheMenuItem;
        private ToolStripMenuItem templateLayoutMenuItem;
        private ToolStripMenuItem networkMonitorMenuItem;
        private Panel _monitorContainer;
        /// <summary>
        /// Its position is computed in the constructor from its parent's width and the grid header
        /// height.
        /// </summary>
        private SystemToolStrip _networkToolStrip;
        /// <summary>
        /// Its drop-down items are rebuilt in the constructor from the registered preview services.
        /// </summary>
        private ToolStripSplitButton _previewButton;
        private ToolStripButton _designButton;
        private ToolStripButton _networkMonitorButton;
        private StatusStrip _statusStrip;
        private ToolStripStatusLabel _mainStatusLabel;
        private ToolStripMenuItem fileRefreshMenuItem;
        private ToolStripMenuItem databaseSettingsToolStripMenuItem;
        private ToolStripMenuItem pluginSettingsToolStripMenuItem;
        private ToolStripMenuItem viewAppsMenuItem;
        private UserGridControl _userGridControl;
        private GroupGridControl _groupGridControl;
        private AppGridControl _appsControl;
        private TemplateGridControl _templateGridControl;
        private ContentGridControl _contentGridControl;

        #endregion
    }
}
