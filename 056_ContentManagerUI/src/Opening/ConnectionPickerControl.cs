/*
 * Lists recent storage connections in a two-level grid: top-level rows are connections, and their
 * children are the configurations (companies) stored there, each with a Last Modified cell. On
 * load, each connection row starts a background query through Provider that checks the schema,
 * reads dates and the company list, and then, back on the UI thread, fills the child rows and
 * caches the DatabaseInfo for that connection. A per-row cancellation source lets a newer query
 * cancel an older one. Choosing a company row raises OpenConnection, and a repeat of the last
 * successfully opened pair is suppressed. Context-menu items and buttons add, edit, reformat,
 * repair, show history and delete, and the administrative actions are gated by the cached
 * DatabaseInfo and by administrator resolution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.Services.DataRepair;
using ContentManager.UI.Controls;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;
using static Logging;
using NineRays.Windows.Forms;
using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// A UserControl used to select a content management database connection and configuration.
    /// </summary>
    public class ConnectionPickerControl : UserControl
    {
        /// <summary>
        /// Guards Dispose so that its cleanup body runs only once.
        /// </summary>
        private bool _isDisposed;
        private ToolStripMenuItem _editPropertiesMenuItem;
        /// <summary>
        /// Together with _lastOpenedCompany, remembers the last pair whose OpenConnection handler
        /// reported success; OnOpenConnection compares new requests against this pair.
        /// </summary>
        private ConnectionInfo _lastOpenedConnection;
        private CompanyInfo _lastOpenedCompany;
        /// <summary>
        /// Backing field for ImageList; AddCompanyNodes also reads it for the company icon, and it
        /// is passed to the history dialog.
        /// </summary>
        private ImageList _imageList;
        private IContainer components;
        private TreeViewColumn _colName;
        private Column _colLastModified;
        /// <summary>
        /// In each node's Value, which is an object array, slot 0 holds a ConnectionInfo on depth-0
        /// rows or a CompanyInfo on depth-1 rows, and slot 1 holds the DateTextValue shown under
        /// Last Modified.
        /// </summary>
        private FlyGrid _treeConnections;
        private Button _deleteButton;
        private Button _newButton;
        /// <summary>
        /// Its items are added by InitializeNewConnectionMenuStrip during OnLoad, not by
        /// InitializeComponent.
        /// </summary>
        private ContextMenuStrip _newConnectionMenuStrip;
        private ToolStripMenuItem _newDatabaseConnectionMenuItem;
        private ToolStripMenuItem _newFilesystemConnectionMenuItem;
        private ToolStripMenuItem _newHostedConnectionMenuItem;
        private Label _labelDb;
        /// <summary>
        /// On a right-click its Tag is set to an object array holding the ConnectionInfo and the
        /// clicked Node; the History, Properties and Reformat handlers read the Tag back.
        /// </summary>
        private ContextMenuStrip _treeContextMenu;
        private ToolStripMenuItem _historyMenuItem;
        private ToolStripMenuItem _createRepoMenuItem;
        private ToolStripMenuItem _repairMenuItem;

        public ConnectionPickerControl()
        {
            InitializeComponent();
            // Installs the grid stylist after InitializeComponent has created the grid.
            _treeConnections.Stylist = new TreeGrid.FlyGridStylist();
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="ConnectionPickerControl"/> is reclaimed by garbage collection.
        /// </summary>
        ~ConnectionPickerControl()
        {
            // Finalizer path: passing false skips the managed branch, so menu images, components
            // and pending tokens are left alone.
            Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ConnectionPickerControl"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged
        /// resources; <see langword="false"/> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Second and later calls return at once.
            if (_isDisposed)
            {
                return;
            }

            // When called from a thread other than the grid's, the call is posted to the grid's
            // thread and this call returns; the cleanup then runs there later.
            if (_treeConnections.InvokeRequired)
            {
                _treeConnections.BeginInvoke(new Action<bool>(Dispose), disposing);
                return;
            }

            if (disposing)
            {
                // Detaches the shared image list from the menu before the container disposes its
                // components.
                _newConnectionMenuStrip.ImageList = null;
                components?.Dispose();

                // Cancel all outstanding tasks.
                foreach (var tokenSource in _cancelTokens.Values)
                {
                    // Each running FetchLastModifiedAsync sees its token cancelled; its own
                    // finally block then disposes the source.
                    tokenSource.Cancel();
                }
            }

            // Child controls are disposed on both the finalizer path and the Dispose(true) path.
            foreach (Control ctrl in Controls)
            {
                ctrl.Dispose();
            }

            // Set before the base call, so any re-entrant Dispose made during base.Dispose returns
            // early.
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the data provider used to check the specified database.
        /// </summary>
        /// <value>The data provider.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataProviderService Provider { get; set; }

        /// <summary>
        /// Current user details, passed to administrator resolution and to the hosted connection
        /// dialog.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CurrentUserInfo UserInfo { get; set; }

        /// <summary>
        /// Session passed to administrator resolution, to the DataProvider built for history, and
        /// to the hosted connection dialog.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OidcSession OpenIdConnectSession { get; set; }
        
        /// <summary>
        /// Factory passed to the DataProvider built for history and to the hosted connection
        /// dialog.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IHttpClientFactory ClientFactory { get; set; }

        /// <summary>
        /// When false, PopulateTreeFromProviderAsync leaves out connections flagged
        /// IsAppDataStorage; the value is read only while the tree is being filled.
        /// </summary>
        private bool _showAppDataStorage = true;
        /// <summary>
        /// Caches the latest successful schema check per connection and is written only by
        /// FetchLastModifiedAsync. A requery overwrites the entry, nothing here removes entries,
        /// and lookups rely on ConnectionInfo equality.
        /// </summary>
        private readonly IDictionary<ConnectionInfo, DatabaseInfo> _databaseInfoMap =
            new Dictionary<ConnectionInfo, DatabaseInfo>();
        /// <summary>
        /// Holds one cancellation source per connection row while its background query runs;
        /// FetchLastModifiedAsync adds and removes the entries, and Dispose cancels them all.
        /// </summary>
        private readonly IDictionary<NodeBase, CancellationTokenSource> _cancelTokens =
            new Dictionary<NodeBase, CancellationTokenSource>();

        public bool ShowAppDataStorage
        {
            get => _showAppDataStorage;
            set => _showAppDataStorage = value;
        }

        /// <summary>
        /// Occurs after the <see cref="SelectedConnectionInfo"/> changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raises the <see cref="SelectionChanged"/> event.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when the user attempts to open to a connection.
        /// </summary>
        public event EventHandler<ConnectionPickerEventArgs> OpenConnection;

        /// <summary>
        /// Raises the <see cref="OpenConnection"/> event.
        /// </summary>
        /// <param name="ci">The connection to open.</param>
        /// <param name="ac">The configuration to open.</param>
        protected virtual void OnOpenConnection(ConnectionInfo ci, CompanyInfo ac)
        {
            // Debounce the event to prevent multiple requests.
            if (!ci.Equals(_lastOpenedConnection)
                || ac == null && _lastOpenedCompany != null
                || ac != null && !ac.Equals(_lastOpenedCompany))
            {
                // The event is raised when the connection differs, or when the company differs,
                // including a switch between null and non-null. Example: opening the same
                // connection and company twice in a row raises the event once, provided the first
                // handler set Success. A failed open leaves the remembered pair unchanged, so a
                // retry goes through. ci must not be null, because Equals is called on it.
                var eventData = new ConnectionPickerEventArgs(ci, ac);
                OpenConnection?.Invoke(this, eventData);
                if (eventData.Success)
                {
                    // Only a successful open updates the remembered pair.
                    _lastOpenedConnection = ci;
                    _lastOpenedCompany = ac;
                }
            }
        }

        /// <summary>
        /// Gets or sets the image list to use in displaying the connections.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ImageList ImageList
        {
            get => _imageList;
            set
            {
                // Expects a non-null list, because its Images are searched for each storage type's
                // icon key; IndexOfKey gives -1 when a key is absent.
                _imageList = value;
                _treeConnections.Images = value;
                _newConnectionMenuStrip.ShowImageMargin = true;
                _newConnectionMenuStrip.ImageList = value;
                _newDatabaseConnectionMenuItem.ImageIndex = value.Images.IndexOfKey(LevelManager.ImageKeyForStorageType(StorageType.Database));
                _newFilesystemConnectionMenuItem.ImageIndex = value.Images.IndexOfKey(LevelManager.ImageKeyForStorageType(StorageType.Filesystem));
                _newHostedConnectionMenuItem.ImageIndex = value.Images.IndexOfKey(LevelManager.ImageKeyForStorageType(StorageType.Hosted));
            }
        }

        /// <summary>
        /// The grid handlers are attached before the tree is filled, so selecting the first row
        /// during population already runs CheckSelectedNode and raises SelectionChanged.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitializeNewConnectionMenuStrip();

            _treeConnections.MouseClick += TreeConnections_MouseClick;
            _treeConnections.NodeDblClick += TreeConnections_NodeDblClick;
            _treeConnections.KeyDown += TreeConnections_KeyDown;
            _treeConnections.NodeSelectedChange += TreeConnections_NodeSelectedChange;

            // Waits until every connection's background query finishes, so the check below sees
            // the cached DatabaseInfo.
            await PopulateTreeFromProviderAsync();

            // Skipped in the designer; CheckSelectedNode reads Provider.
            if (!DesignMode)
            {
                CheckSelectedNode(_treeConnections.Selected);
            }
        }

        private void InitializeNewConnectionMenuStrip()
        {
            // When ShowAllConnections is false, only hosted connections can be created from the
            // New menu.
            var menuItems = ConnectionManager.ShowAllConnections
                ? new ToolStripItem[] { _newDatabaseConnectionMenuItem, _newFilesystemConnectionMenuItem, _newHostedConnectionMenuItem }
                : new ToolStripItem[] { _newHostedConnectionMenuItem };

            _newConnectionMenuStrip.Items.AddRange(menuItems);
        }

        private void TreeConnections_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a right-click on a row whose connection resolves opens the menu; for a company
            // row, the Tag holds the parent's connection together with the clicked node.
            if (e.Button.Equals(MouseButtons.Right))
            {
                Node node = FlyGridNodeFromLocation(_treeConnections, e.Location);
                if (node != null)
                {
                    ConnectionInfo ci = ConnectionInfoFromNode(node);
                    if (ci != null)
                    {
                        _treeContextMenu.Tag = new object[] { ci, node };
                        _treeContextMenu.Show(_treeConnections.PointToScreen(e.Location));
                    }
                }
            }
        }

        private static Node FlyGridNodeFromLocation(FlyGrid grid, Point location)
        {
            Node node = null;
            var hitTest = grid.GetHitTestInfoAt(location);
            // Accepts hits on the hierarchy, cell or row areas; a click on headers or empty space
            // gives null.
            if (0 != (hitTest.HitTest & (HitTest.Hierarchy | HitTest.Cell | HitTest.Row)))
            {
                node = hitTest.port.Rows.GetNodeFromRow(hitTest.Row) as Node;
            }

            return node;
        }

        private async void NewDatabaseConnectionMenuItem_Click(object sender, EventArgs e)
        {
            // Null when the dialog is cancelled; AddNewConnectionAsync ignores null.
            ConnectionInfo newCi = NewConnectionProperties();
            await AddNewConnectionAsync(newCi);
        }

        private void NewDatabaseConnectionMenuItem_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-button press with exactly Control held dumps the schema of the selected
            // connection instead of creating a connection.
            if (MouseButtons.Right.Equals(e.Button) && ModifierKeys.Equals(Keys.Control))
            {
                var prevCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                var dataHelper = Provider;
                var ci = SelectedConnectionInfo;

                // Reads the schema of the currently selected row's connection, writes it to a
                // fixed file, and then shows it in a modal text box.
                var text = dataHelper.GetSchema(ci);
                File.WriteAllText(@"C:\zalvatro.ddl", text);
                // Normalizes line breaks. CRLF and LF first become a marker, a lone CR then
                // becomes CRLF, and finally the markers become CRLF. Example: "a\nb\rc\r\nd"
                // becomes "a\r\nb\r\nc\r\nd", which the multiline TextBox shows as four lines.
                text = text.Replace("\r\n", "%%%%").Replace("\n", "%%%%").Replace("\r", "\r\n").Replace("%%%%", "\r\n");
                using (var form = new Form())
                {
                    var tb = new TextBox { Multiline = true, Dock = DockStyle.Fill, Text = text };
                    form.StartPosition = FormStartPosition.CenterParent;
                    form.ShowIcon = false;
                    form.Controls.Add(tb);
                    form.ShowDialog();
                }

                Cursor.Current = prevCursor;
            }
        }

        private async void HistoryMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the connection stored by the right-click handler, not the current selection.
            ConnectionInfo ci = (ConnectionInfo)((object[])_treeContextMenu.Tag)[0];
            IDataProviderService dataHelper = Provider;

            // Stops here when no DatabaseInfo is cached, when a multi-company store has an
            // unsupported version, or when this is Provider's open connection.
            if (!CheckConnectionAdminOperation(ci, "History"))
            {
                return;
            }

            try
            {
                // ConfigureAwait(true) keeps the rest of the handler on the UI thread, where the
                // dialogs and message boxes are shown.
                var rur = await Authentication.ResolveAdministratorUserAsync(
                    ParentForm,
                    dataHelper, 
                    ci,
                    UserInfo,
                    OpenIdConnectSession,
                    Properties.Settings.Default.DisableADAutoLogon).ConfigureAwait(true);

                // Allowed when the storage is unsecured or an administrator was resolved; a
                // secured store with no resolved user is refused.
                if (!rur.IsSecured || rur.ResolvedUser != null)
                {
                    // Builds a separate provider for the chosen connection and disposes it when
                    // the modal history dialog closes.
                    using (var providerForShow = new DataProvider(ci, OpenIdConnectSession, ClientFactory))
                    {
                        Saving.HistoryDialog.ShowAllHistory(_imageList, providerForShow);
                    }
                }
                else
                {
                    MessageBox.Show("Insufficient permission to view the database history on connection " + ci, "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception while trying to show history.", ex);
                MessageBox.Show("It is currently not possible to show the history" + Environment.NewLine +
                    "for this connection.", "History Unavailable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private async void RepairMenuItem_Click(object sender, EventArgs e)
        {
            // Unlike History, Repair acts on the grid's selected node, which must be a company row
            // (depth above zero).
            Node node = (Node)_treeConnections.Selected;
            if (node == null || node.Depth <= 0)
            {
                return;
            }

            ConnectionInfo ci = ConnectionInfoFromNode(node);
            CompanyInfo compInfo = CompanyInfoFromNode(node);

            IDataProviderService dataHelper = Provider;
            if (!CheckConnectionAdminOperation(ci, "Repair Database"))
            {
                return;
            }

            var prevCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                var rur = await Authentication.ResolveAdministratorUserAsync(
                    ParentForm,
                    dataHelper, 
                    ci,
                    UserInfo,
                    OpenIdConnectSession,
                    Properties.Settings.Default.DisableADAutoLogon).ConfigureAwait(true);

                if (!rur.IsSecured || rur.ResolvedUser != null)
                {
                    // The repair runs on a worker thread with the resolved user, which is null for
                    // an unsecured store, and with the selected company.
                    var result = await Task.Run(
                        () => Provider.Repair(rur.ResolvedUser, ci, compInfo)).ConfigureAwait(true);
                    string repairMessage = "No repairs necessary.";
                    // The result is enumerated several times, by Any, by Count and by the loop.
                    if (result.Any())
                    {
                        var sb = new StringBuilder("The following repairs were made:");
                        sb.AppendLine();
                        sb.AppendLine();
                        int count = 0;
                        var total = result.Count();
                        foreach (RepairItem repair in result)
                        {
                            // Entries at index 0 through 10 are listed; at index 11 the text "N
                            // more" is appended with N = total - 10, and later entries add no
                            // text. Example: 15 repairs give 11 listed lines followed by "5 more".
                            if (count <= 10)
                            {
                                sb.AppendLine(repair.ToString());
                            }
                            else if (count == 11)
                            {
                                int number = total - 10;
                                if (number > 0)
                                {
                                    sb.AppendLine();
                                    sb.Append(number);
                                    sb.Append(" more");
                                }
                            }

                            // Every repair is logged, including those left out of the message.
                            Logger.InfoFormat("Database repair performed: {0}", repair);
                            count++;
                        }

                        repairMessage = sb.ToString();
                    }

                    var mb = new MessageBoxEx 
                    {
                        Text = repairMessage, 
                        Caption = "Repair Database", 
                        Icon = MessageBoxExIcon.Information 
                    };
                    mb.AddButton("OK", DialogResult.OK);
                    mb.Show(this);
                }
                else
                {
                    MessageBox.Show("Insufficient permission to repair the database on connection " + ci, "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("An exception occurred while trying to repair the database.", ex);
                MessageBox.Show("A problem occurred while trying to repair the database" + Environment.NewLine +
                    "at \"" + ci + "\"." + Environment.NewLine +
                    "Perhaps the connection is unavailable at the moment.", "Repair Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Restores the cursor after success, refusal or failure alike.
                Cursor.Current = prevCursor;
            }
        }

        /// <summary>
        /// Shows a warning and returns false at the first failing check, in this order: no cached
        /// DatabaseInfo (the query is still pending or failed), a multi-company store with an
        /// unsupported version, or a connection equal to Provider's open connection.
        /// </summary>
        private bool CheckConnectionAdminOperation(ConnectionInfo ci, string dialogCaption)
        {
            bool executeOperation = true;

            DatabaseInfo dbInfo = DatabaseInfoForConnection(ci);

            if (dbInfo == null)
            {
                MessageBox.Show("Unable to modify the database because connection information is still loading or the connection is not available.",
                    dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                executeOperation = false;
            }
            else if (dbInfo.MultipleCompaniesStored && !IsSupportedVersion(dbInfo))
            {
                MessageBox.Show("Unable to modify the database for connections with an unsupported version.",
                    dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                executeOperation = false;
            }
            else if (Provider != null && ci.Equals(Provider.ConnectionInfo))
            {
                MessageBox.Show("You are attempting to modify the connection which is currently open. Please close this connection first.",
                    dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                executeOperation = false;
            }

            return executeOperation;
        }

        /// <summary>
        /// Called when the editProperties menu item is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Properties_Click(object sender, EventArgs e)
        {
            // Get the selected connection.
            ConnectionInfo ci = (ConnectionInfo)((object[])_treeContextMenu.Tag)[0];

            var prevCursor = Cursor.Current;
            try
            {
                ConnectionInfo newCi;

                // Database connections use the data-connection dialog; filesystem and hosted
                // connections reuse the creation dialogs, seeded with the current connection.
                if (ci.StorageType == StorageType.Database)
                {
                    newCi = EditConnectionProperties(ci);
                }
                else if (ci.StorageType == StorageType.Filesystem)
                {
                    newCi = NewFilesystemConnection(ci);
                }
                else if (ci.StorageType == StorageType.Hosted)
                {
                    newCi = NewHostedConnection(ci);
                }
                else
                {
                    throw new InvalidOperationException("Unknown storage type: " + ci.StorageType);
                }

                // A null result (cancelled) or an equal connection leaves the list and the row
                // untouched.
                if (newCi != null && !ci.Equals(newCi))
                {
                    // Replaces the entry in the connection list, then resets the stored row to
                    // Querying and requeries it.
                    ConnectionManager.ReplaceConnection(ci, newCi);
                    TreeViewNode node = (TreeViewNode)((object[])_treeContextMenu.Tag)[1];
                    node.Value = new object[] { newCi, new DateTextValue("Querying...") };
                    // FetchLastModifiedAsync first clears the row's old company children.
                    await FetchLastModifiedAsync(node);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while editing connection.", ex);
                MessageBox.Show("An error occurred while opening properties dialog for \"" + ci + "\"." + Environment.NewLine +
                    "The connection might be invalid.", "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = prevCursor;
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled; otherwise returns a connection built from the
        /// chosen connection string.
        /// </summary>
        private ConnectionInfo NewConnectionProperties()
        {
            ConnectionInfo ci = null;
            var dataConnectionConfig = new DataConnectionConfiguration();
            if (dataConnectionConfig.NewConnectionProperties(this, DataConnectionLoadOptions.All, new DataSourceConfiguration(), out var props))
            {
                ci = new ConnectionInfo(props.ConnectionString);
            }

            return ci;
        }

        /// <summary>
        /// Seeds the dialog from the existing connection; the out parameter overwrites props with
        /// the edited values.
        /// </summary>
        private ConnectionInfo EditConnectionProperties(ConnectionInfo ci)
        {
            ConnectionInfo newCi = null;
            var props = new DataConnectionProperties
            {
                DataSourceName = ci.DatabaseDataSourceName,
                DataProviderName = ci.DatabaseDataProviderName,
                ConnectionString = ci.Path,
                ConnectionStringWithProvider = ci.FullPath
            };

            var dataConnectionConfig = new DataConnectionConfiguration();
            if (dataConnectionConfig.EditConnectionProperties(this, props, DataConnectionLoadOptions.All, out props))
            {
                newCi = new ConnectionInfo(props.ConnectionString);
            }

            return newCi;
        }

        private async Task<bool> CanChangeConnection(ConnectionInfo ci)
        {
            IDataProviderService dataHelper = Provider;

            // Authentication is skipped only when the target is Provider's current connection and
            // Provider is already an administrator; in that case isSecured stays false, so the
            // method returns true.
            bool performAuth = !ci.Equals(dataHelper.ConnectionInfo) || !dataHelper.IsAdministrator;
            var isSecured = false;
            var user = dataHelper.User;
            if (performAuth)
            {
                var result = await Authentication.ResolveAdministratorUserAsync(
                    ParentForm,
                    dataHelper, 
                    ci,
                    UserInfo,
                    OpenIdConnectSession,
                    Properties.Settings.Default.DisableADAutoLogon).ConfigureAwait(true);
                isSecured = result.IsSecured;
                user = result.ResolvedUser;
            }

            // Returns true when the store is unsecured or a user is available.
            return !isSecured || user != null;
        }

        private async void CreateRepoMenuItem_Click(object sender, EventArgs e)
        {
            // Get the selected connection.
            ConnectionInfo ci = (ConnectionInfo)((object[])_treeContextMenu.Tag)[0];

            // Make sure this is a valid operation for the connection info.
            if (!CheckConnectionAdminOperation(ci, "Reformat Storage"))
            {
                return;
            }

            // Warn user about losing data.
            if (DialogResult.Yes.Equals(MessageBox.Show(
                "Reformat and lose all data at this connection?\n" +
                "To create a back up of your data first, select 'No' and use 'Save As...' to save to a different connection.", 
                "Reformat Storage", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Warning)))
            {
                var prevCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                try
                {
                    // An empty repository is reformatted without a permission prompt. The lookup
                    // here is non-null because CheckConnectionAdminOperation has passed.
                    bool performOp = DatabaseInfoForConnection(ci).EmptyRepository;
                    if (!performOp)
                    {
                        performOp = await CanChangeConnection(ci).ConfigureAwait(true);
                    }

                    if (performOp)
                    {
                        // Runs synchronously on the UI thread; on success the connection's company
                        // rows are refreshed synchronously as well.
                        bool successfullyCreated = Provider.CreateRepository(ci);
                        if (successfullyCreated)
                        {
                            FetchCompanies(NodeFromConnectionInfo(ci));
                        }

                        // The outcome is reported whether creation succeeded or failed.
                        DialogHelper.ShowRepositoryCreationOutcome(successfullyCreated, ci);
                    }
                    else
                    {
                        MessageBox.Show("Insufficient permission to reformat storage at \"" + ci + "\".", "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("An exception occurred while trying to reformat the storage.", ex);
                    MessageBox.Show("A problem occurred while trying to reformat storage" + Environment.NewLine +
                        "at \"" + ci + "\"." + Environment.NewLine +
                        "Perhaps the connection is unavailable at the moment.", "Reformatting Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    Cursor.Current = prevCursor;
                }
            }
        }

        private async void NewFilesystemConnectionMenuItem_Click(object sender, EventArgs e)
        {
            ConnectionInfo newCi = NewFilesystemConnection(SelectedConnectionInfo);
            await AddNewConnectionAsync(newCi);
        }

        private ConnectionInfo NewFilesystemConnection(ConnectionInfo ci)
        {
            string existingPath = null;
            // Pre-fills the folder only when the selected connection is itself a filesystem
            // connection.
            if (ci != null && ci.StorageType == StorageType.Filesystem)
            {
                existingPath = ci.Path;
            }

            if (ContentManager.UI.Forms.DialogHelper.ShowFolderBrowserDialog("Select the folder containing the data.", true, existingPath, this, out string selectedPath))
            {
                return new ConnectionInfo(selectedPath);
            }

            return null;
        }

        private async void NewHostedConnectionMenuItem_Click(object sender, EventArgs e)
        {
            // The hosted dialog is seeded with the selected connection, whatever its storage type.
            ConnectionInfo newCi = NewHostedConnection(SelectedConnectionInfo);
            await AddNewConnectionAsync(newCi);
        }

        private async Task AddNewConnectionAsync(ConnectionInfo newCi)
        {
            if (newCi != null)
            {
                // The row is built before the duplicate prompt, so it exists whichever answer is
                // given.
                TreeViewNode node = CreateNewConnectionNode(ImageList, newCi);

                // Remove any existing version of this connection with this name for this user.
                bool replaceExisting = true;
                // Asks before replacing only when an equal connection is already in the recent
                // list.
                if (ConnectionManager.ConnectionInRecentConnections(newCi))
                {
                    var result = MessageBox.Show("A version of the new connection" + Environment.NewLine + 
                        "\"" + newCi + "\"" + Environment.NewLine + "already exists." + 
                        Environment.NewLine + "Do you want to replace it?", 
                        "Replace Existing Connection", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    replaceExisting = DialogResult.Yes.Equals(result);
                }

                if (replaceExisting)
                {
                    // Runs only on the replace path; any existing row with an equal connection is
                    // then removed from the tree.
                    ConnectionManager.SetDefaultConnection(newCi, Guid.Empty);
                    NodeBase existingNode = NodeFromConnectionInfo(newCi);
                    if (existingNode != null)
                    {
                        existingNode.Remove();
                    }
                }

                // Add the new connection to the tree.
                _treeConnections.Rows.Items.Insert(0, node);
                // The new row is inserted at the top whether or not an older row was removed;
                // selecting it raises SelectionChanged.
                SelectedConnectionInfo = newCi;
                await FetchLastModifiedAsync(node);
            }
        }

        private ConnectionInfo NewHostedConnection(ConnectionInfo ci)
        {
            ConnectionInfo newCi = null;

            // The dialog is seeded with the session, the user and the existing connection; its
            // ConnectionInfo is taken back only on OK.
            using (var hostedProps = new HostedConnectionPropertiesDialog(ClientFactory)
                {
                Icon = Properties.Resources.ContentManagerClient,
                OpenIdConnectSession = OpenIdConnectSession,
                UserInfo = UserInfo,
                ConnectionInfo = ci
            })
            {
                if (hostedProps.ShowDialog() == DialogResult.OK)
                {
                    newCi = hostedProps.ConnectionInfo;
                }
            }

            return newCi;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Passes focus straight on to the grid, so keyboard input such as Enter reaches
            // TreeConnections_KeyDown.
            _treeConnections.Focus();
        }

        private void TreeConnections_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter behaves like a double-click on the selected row.
            if (Keys.Enter.Equals(e.KeyCode))
            {
                HandleNodeChoice(_treeConnections.Selected);
            }
        }

        private void HandleNodeChoice(NodeBase node)
        {
            // Only company rows (depth above zero) open; connection rows are ignored. The
            // connection is taken from the parent row.
            if (node != null && node.Depth > 0)
            {
                CompanyInfo ac = CompanyInfoFromNode(node);
                ConnectionInfo ci = ConnectionInfoFromNode(node);
                OnOpenConnection(ci, ac);
            }
        }

        private void TreeConnections_NodeSelectedChange(object sender, NodeBase node)
        {
            // Button state is updated before SelectionChanged listeners run.
            CheckSelectedNode(node);
            OnSelectionChanged(EventArgs.Empty);
        }

        private void CheckSelectedNode(NodeBase node)
        {
            // Delete starts out enabled for any selection and is then narrowed below.
            _deleteButton.Enabled = (node != null);
            // Delete is disabled only when a company row is selected, Provider has a loaded
            // company, both connections are known and equal, and the store is not a multi-company
            // one with a different company selected. The left-to-right order matters, because the
            // multi-company check dereferences SelectedCompanyInfo and Provider.Company, which the
            // earlier terms have already shown to be non-null.
            if (_deleteButton.Enabled)
            {
                // Verify that user can only delete the connection if not currently active.
                _deleteButton.Enabled = SelectedCompanyInfo == null || 
                    Provider.Company == null || 
                    SelectedConnectionInfo == null ||
                    Provider.ConnectionInfo == null ||
                    IsMultiCompanyProviderAndNotCurrentlyLoadedCompany() ||
                    !SelectedConnectionInfo.Equals(Provider.ConnectionInfo);
            }
        }

        private void TreeConnections_NodeDblClick(object sender, NodeBase node, Column col)
        {
            HandleNodeChoice(node);
        }

        private async Task PopulateTreeFromProviderAsync()
        {
            FlyGrid grid = _treeConnections;
            // Clears all rows first, so a repeat call rebuilds the tree from scratch.
            grid.Rows.Items.Clear();
            // A null sequence leaves the tree empty.
            IEnumerable<ConnectionInfo> connections = ConnectionManager.FilteredRecentConnections;

            if (connections != null)
            {
                var tasks = new List<Task>();

                foreach (ConnectionInfo ci in connections)
                {
                    // Make sure this is a valid connection before adding.
                    if (ci != null && (ShowAppDataStorage || !ci.IsAppDataStorage))
                    {
                        // Reached only for non-null connections, and for app-data storage only
                        // when ShowAppDataStorage is true.
                        TreeViewNode node = CreateNewConnectionNode(ImageList, ci);
                        grid.Rows.Items.Add(node);

                        NodeCollection nodes = grid.Rows.Items;
                        // The first added row is selected and focused, which raises
                        // NodeSelectedChange while the rest are still being added.
                        if (nodes.Count == 1)
                        {
                            _treeConnections.Selected = nodes[0];
                            _treeConnections.Focus();
                        }

                        // Queries start without being awaited one by one, so all connections are
                        // checked at the same time; each resumes on the UI thread.
                        tasks.Add(FetchLastModifiedAsync(node));
                    }
                }

                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// With a null image list no icon is set; an unknown key gives index -1.
        /// </summary>
        private static TreeViewNode CreateNewConnectionNode(ImageList imageList, ConnectionInfo ci)
        {
            var node = new TreeViewNode();

            if (imageList != null)
            {
                string imgKey = LevelManager.ImageKeyForStorageType(ci.StorageType);
                int nodeImg = imageList.Images.IndexOfKey(imgKey);
                node.ImageIndex = nodeImg;
                node.SelectedImageIndex = nodeImg;
            }

            // The date slot shows Querying until FetchLastModifiedAsync replaces it.
            node.Value = new object[] { ci, new DateTextValue("Querying...") };

            return node;
        }

        /// <summary>
        /// Updates the controller's asynchronous data, typically performed on a different thread.
        /// </summary>
        /// <param name="connectionNode">The node representing a connection that should be queried.</param>
        private async Task FetchLastModifiedAsync(NodeBase connectionNode)
        {
            // A repeat query on the same row cancels the one still running before starting.
            if (_cancelTokens.TryGetValue(connectionNode, out var existingTokenSource))
            {
                // Cancel the existing task.
                existingTokenSource.Cancel();
            }

            // Old company rows are removed before the new query starts.
            if (connectionNode.HasChildren)
            {
                // Erase grid children on the current thread.
                connectionNode.Items.Clear();
            }

            // Queue the task.
            var cancelTokenSource = new CancellationTokenSource();
            try
            {
                // Registered under the row, and removed again in the finally block.
                _cancelTokens[connectionNode] = cancelTokenSource;

                ConnectionNodeAsyncData asyncData = default;
                try
                {
                    // Runs on a worker thread and resumes on the UI thread. A source cancelled
                    // before the delegate starts yields a cancelled task, which is caught below.
                    // Cancellation raised inside the delegate is caught by FetchLastModification
                    // itself and returned as Exception.
                    asyncData = await Task.Run(
                    () => FetchLastModification(connectionNode, cancelTokenSource.Token), 
                    cancelTokenSource.Token).ConfigureAwait(true);
                }
                catch (OperationCanceledException)
                {
                    // After cancellation, asyncData is still default, so its Connection and
                    // Companies are null. The grid steps below are skipped.
                    var ci = ConnectionInfoFromNode(connectionNode);
                    Logger.DebugFormat("FetchLastModification for {0} was canceled.", ci);
                    return;
                }
                

                // Back on this thread, access the grid nodes.
                AddCompanyNodes(asyncData);

                // AddCompanyNodes has already run, so for an empty company list it has written No
                // Configurations, which these branches then overwrite with a date, a version
                // message or Unavailable.
                if (asyncData.DatabaseInformation != null && asyncData.Exception == null)
                {
                    // Cached only for a successful check; a failed or null check keeps any earlier
                    // entry.
                    _databaseInfoMap[asyncData.Connection] = asyncData.DatabaseInformation;

                    // An unsupported service or schema shows its message in place of a date.
                    if (IsSupportedVersion(asyncData.DatabaseInformation, out var unsupportedVersionMessage))
                    {
                        // Date is null for an empty repository or when no last modification was
                        // found, and the cell then reads No Configurations.
                        DateTime? date = asyncData.Date;
                        ((object[])connectionNode.Value)[1] = date.HasValue ?
                            new DateTextValue(date.Value) :
                            new DateTextValue("No Configurations");
                        if (date.HasValue)
                        {
                             // Fills each company row's date cell from the audit entries gathered
                             // on the worker thread.
                             PopulateGridWithCompanyLastModified(asyncData);
                        }
                    }
                    else
                    {
                        ((object[])connectionNode.Value)[1] = new DateTextValue(unsupportedVersionMessage);
                    }
                }
                else
                {
                    ((object[])connectionNode.Value)[1] = new DateTextValue("Unavailable");
                }

                // Invalidate the row.
                _treeConnections.Invalidate();
                // Listeners are notified again when this row is selected, so they can read the new
                // DatabaseInfo.
                if (_treeConnections.Selected == connectionNode)
                {
                    OnSelectionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                // Runs after completion, after failure and after the cancellation return.
                cancelTokenSource.Dispose();
                _cancelTokens.Remove(connectionNode);
            }
        }

        /// <summary>
        /// Fetches the connection's data asynchronously, called by the <see cref="FetchLastModifiedAsync"/>
        /// operation on another thread.
        /// </summary>
        /// <param name="connectionNode">The node representing a connection that should be queried.</param>
        /// <returns>An instance of <see cref="ConnectionNodeAsyncData"/>.</returns>
        private ConnectionNodeAsyncData FetchLastModification(NodeBase connectionNode, CancellationToken cancelToken)
        {
            // Runs on a worker thread; any field not reached stays null.
            ConnectionNodeAsyncData asyncData = new ConnectionNodeAsyncData();
            ConnectionInfo ci = ConnectionInfoFromNode(connectionNode);
            asyncData.Connection = ci;

            try
            {
                // Each provider call is preceded by a cancellation check.
                cancelToken.ThrowIfCancellationRequested();

                // A null result leaves Date and Companies unset, and the caller then shows
                // Unavailable.
                DatabaseInfo dbInfo = Provider.CheckDatabaseSchema(ci);
                asyncData.DatabaseInformation = dbInfo;
                if (dbInfo != null)
                {
                    var supportedVersion = IsSupportedVersion(dbInfo);
                    // The date is read only for a supported, non-empty repository.
                    if (supportedVersion && !dbInfo.EmptyRepository)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        // Obtain last-modified date.
                        DateTime? date = Provider.FindLastModification(ci);
                        asyncData.Date = date;

                        if (date.HasValue)
                        {
                            cancelToken.ThrowIfCancellationRequested();
                            // Companies and their audit entries are fetched only when a date
                            // exists.
                            asyncData = FetchCompanies(asyncData);
                        }
                    }
                    else
                    {
                        if (!supportedVersion)
                        {
                            Logger.Warn($"Connection \"{ci}\" references a schema that is not supported.");
                        }
                        else if (dbInfo.EmptyRepository)
                        {
                            // Allow users to see the connection to recreate the repository
                            Logger.Warn($"Connection \"{ci}\" references a schema that is empty.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a cancellation raised by the checks above, is recorded
                // rather than thrown, so the caller shows Unavailable.
                Logger.Warn($"Connection \"{ci}\" unavailable.", ex);
                asyncData.Exception = ex;
            }

            return asyncData;
        }

        /// <summary>
        /// A synchronous refresh on the UI thread, used after a reformat; it skips the schema check
        /// and the DatabaseInfo cache.
        /// </summary>
        private void FetchCompanies(NodeBase connectionNode)
        {
            ConnectionNodeAsyncData asyncData = new ConnectionNodeAsyncData();
            ConnectionInfo ci = ConnectionInfoFromNode(connectionNode);
            asyncData.Connection = ci;

            // Obtain all configurations and dates.
            asyncData = FetchCompanies(asyncData);
            AddCompanyNodes(asyncData);
            PopulateGridWithCompanyLastModified(asyncData);
        }

        /// <summary>
        /// Fetch all company names at the specified <see cref="ConnectionInfo"/>.
        /// </summary>
        /// <param name="asyncData">Context data.</param>
        /// <returns>Context data with populated <see cref="ConnectionNodeAsyncData.Companies"/> and
        /// <see cref="ConnectionNodeAsyncData.AuditEntries"/> lists obtained from database.</returns>
        private ConnectionNodeAsyncData FetchCompanies(ConnectionNodeAsyncData asyncData)
        {
            ConnectionInfo ci = asyncData.Connection;
            var dataHelper = Provider;
            // A null list leaves AuditEntries as an empty dictionary.
            var allComps = dataHelper.ConnectionCompanies(ci);
            asyncData.Companies = allComps;

            var auditEntries = new Dictionary<Guid, AuditEntry>();
            if (allComps != null)
            {
                foreach (var compInfo in allComps)
                {
                    var companyGuid = compInfo.Id;
                    // One provider query per company; a duplicate Id keeps the last entry.
                    auditEntries[companyGuid] = dataHelper.FindLastModification(ci, companyGuid);
                }
            }
            asyncData.AuditEntries = auditEntries;

            return asyncData;
        }

        /// <summary>
        /// Populates the configurations for an existing connection node based on the specified
        /// async data. Typically this method is called from the main thread.
        /// </summary>
        /// <param name="data">The thread data.</param>
        private void PopulateGridWithCompanyLastModified(ConnectionNodeAsyncData data)
        {
            ConnectionInfo connInfo = data.Connection;
            IDictionary<Guid, AuditEntry> entries = data.AuditEntries;
            // A null dictionary, as left by a fetch that never reached FetchCompanies, changes
            // nothing.
            if (entries != null)
            {
                foreach (KeyValuePair<Guid, AuditEntry> entry in entries)
                {
                    PopulateConfigLastModified(connInfo, entry.Key, entry.Value);
                }
            }
        }

        private void PopulateConfigLastModified(ConnectionInfo connInfo, Guid companyId, AuditEntry lastMod)
        {
            // Returns early once disposal has started, because this also runs after awaits.
            if (IsDisposed || Disposing)
            {
                return;
            }

            // Finds the connection row first, then the company row; a missing row is ignored.
            NodeBase companyNode = NodeFromCompanyId(NodeFromConnectionInfo(connInfo), companyId);

            // A null audit entry shows an empty date cell.
            if (companyNode != null)
            {
                ((object[])companyNode.Value)[1] = lastMod == null ? new DateTextValue(string.Empty) : new DateTextValue(lastMod.Date);
                _treeConnections.Invalidate();
            }
        }

        private void AddCompanyNodes(ConnectionNodeAsyncData asyncData)
        {
            // Returns early once disposal has started, because this also runs after awaits.
            if (IsDisposed || Disposing)
            {
                return;
            }

            NodeBase connectionNode = NodeFromConnectionInfo(asyncData.Connection);
            // Also skipped when the connection row has been removed in the meantime or the grid is
            // disposed.
            if (connectionNode != null && !connectionNode.FlyGrid.IsDisposed)
            {
                // Children are sorted by name, and a null list is treated as empty.
                IList<CompanyInfo> companies = asyncData.Companies != null ? asyncData.Companies.OrderBy(s => s.Name).ToList() : 
                    new List<CompanyInfo>();

                var nodes = connectionNode.Items;
                // Clear existing.
                nodes.Clear();

                if (companies.Count > 0)
                {
                    // All company rows share one icon.
                    string imgKey = LevelManager.ImageKeyForLevelHistory(typeof(Company));
                    int nodeImg = _imageList.Images.IndexOfKey(imgKey);

                    foreach (var ci in companies)
                    {
                        // Stops adding rows part way through if disposal begins.
                        if (IsDisposed || Disposing || _treeConnections.IsDisposed)
                        {
                            break;
                        }

                        if (_treeConnections.Disposing)
                        {
                            break;
                        }

                        var node = new TreeViewNode();
                        node.ImageIndex = nodeImg;
                        node.SelectedImageIndex = nodeImg;
                        node.Value = new object[] { ci, new DateTextValue("Querying...") };
                        nodes.Add(node);
                    }
                }
                else
                {
                    ((object[])connectionNode.Value)[1] = new DateTextValue("No Configurations");
                }

                _treeConnections.Invalidate();
            }
        }

        private void TreeContextMenu_Opening(object sender, CancelEventArgs e)
        {
            Node node = (Node)_treeConnections.Selected;
            // Repair is shown only when the selected row is a company row; the other items are
            // always visible.
            _repairMenuItem.Visible = node != null && node.Depth > 0;
        }

        /// <summary>
        /// Called when delete button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DeleteButton_Click(object sender, EventArgs e)
        {
            bool deletePerformed = false;
            var prevCursor = Cursor.Current;

            // Get the selected connection.
            Node node = (Node)_treeConnections.Selected;
            if (node == null)
            {
                return;
            }

            ConnectionInfo ci = SelectedConnectionInfo;
            // For a company row, the project is deleted from storage after an administrator check
            // and a confirmation. For a connection row, the connection is only removed from the
            // recent list and its data is kept.
            if (node.Depth > 0)
            {
                IDataProviderService dataHelper = Provider;
                try
                {
                    var rur = await Authentication.ResolveAdministratorUserAsync(
                        ParentForm,
                        dataHelper, 
                        ci,
                        UserInfo,
                        OpenIdConnectSession,
                        Properties.Settings.Default.DisableADAutoLogon).ConfigureAwait(true);

                    // Read after the await, so it reflects the selection at that moment.
                    CompanyInfo companyInfo = SelectedCompanyInfo;
                    if (!rur.IsSecured || rur.ResolvedUser != null)
                    {
                        if (DialogResult.OK.Equals(MessageBox.Show($"This will permanently delete the project '{companyInfo}'.",
                            "Confirm Delete Project", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)))
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            // The project is deleted before the node is removed. An exception here
                            // leaves the row in place.
                            dataHelper.DeleteCompany(ci, companyInfo.Id);
                            deletePerformed = true;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Insufficient permission to delete configurations from " + ci, "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("An exception occurred while trying to delete the project.", ex);
                    MessageBox.Show("A problem occurred while trying to delete the project" + Environment.NewLine +
                        "at \"" + ci + "\"." + Environment.NewLine +
                        "Perhaps the connection is unavailable at the moment.", "Delete Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                if (DialogResult.OK.Equals(MessageBox.Show("This will remove the connection to '" + ci + "', but will not erase any data.", 
                    "Confirm Delete Connection", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ConnectionManager.DeleteConnection(ci);
                    deletePerformed = true;
                }
            }

            // Disable the delete button and remove node from the tree if delete operation was successful.
            if (deletePerformed)
            {
                // The row is removed only after a successful delete; the button is re-enabled by
                // the next selection change.
                _deleteButton.Enabled = false;
                node.Remove();
            }

            Cursor.Current = prevCursor;
        }

        /// <summary>
        /// Depth above zero marks a company row, whose slot 0 is cast to CompanyInfo; connection
        /// rows and null give null.
        /// </summary>
        private static CompanyInfo CompanyInfoFromNode(NodeBase node)
        {
            CompanyInfo compInfo = null;

            if (node != null && node.Depth > 0)
            {
                compInfo = (CompanyInfo)((object[])node.Value)[0];
            }

            return compInfo;
        }

        private static ConnectionInfo ConnectionInfoFromNode(NodeBase node)
        {
            if (node != null)
            {
                // A depth-0 row reads its own slot and a deeper row reads its parent's, which
                // assumes the tree has two levels.
                return (ConnectionInfo)((object[])(node.Depth < 1 ? node.Value : node.Parent.Value))[0];
            }

            return null;
        }

        /// <summary>
        /// Scans direct children only, with no early exit, so the last match wins; a null or
        /// childless row gives null.
        /// </summary>
        private static NodeBase NodeFromCompanyId(NodeBase connectionNode, Guid companyId)
        {
            NodeBase foundNode = null;

            if (connectionNode != null && connectionNode.Items.Count > 0)
            {
                foreach (NodeBase node in connectionNode.Items)
                {
                    CompanyInfo compInfo = CompanyInfoFromNode(node);
                    if (compInfo != null && companyId == compInfo.Id)
                    {
                        foundNode = node;
                    }
                }
            }

            return foundNode;
        }

        /// <summary>
        /// Searches top-level rows only and returns the first equal connection, or null.
        /// </summary>
        private NodeBase NodeFromConnectionInfo(ConnectionInfo ci)
        {
            NodeCollection nodeItems = _treeConnections.Rows.Items;
            foreach (NodeBase node in nodeItems)
            {
                if (ci.Equals(ConnectionInfoFromNode(node)))
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="CompanyInfo"/> corresponding to the selected node.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CompanyInfo SelectedCompanyInfo
        {
            get
            {
                return CompanyInfoFromNode(_treeConnections.Selected);
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="ConnectionInfo"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ConnectionInfo SelectedConnectionInfo
        {
            get
            {
                return ConnectionInfoFromNode(_treeConnections.Selected);
            }
            // Compares slot 0 of each top-level row using Equals. On a match it selects that row
            // and raises SelectionChanged; with no match, the selection and the event are left as
            // they were.
            set
            {
                foreach (NodeBase n in _treeConnections.Rows.Items)
                {
                    if (value.Equals(((object[])n.Value)[0]))
                    {
                        _treeConnections.Selected = n;
                        OnSelectionChanged(EventArgs.Empty);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Provides a mapping to the <see cref="DatabaseInfo"/> that was populated.
        /// </summary>
        /// <param name="connectionInfo">The connection that was queried to populate the <see cref="DatabaseInfo"/>.</param>
        /// <returns>An instance of <see cref="DatabaseInfo"/> or <see langword="null"/> if unknown for the
        /// specified connection.</returns>
        public DatabaseInfo DatabaseInfoForConnection(ConnectionInfo connectionInfo)
        {
            // A null connection, or one not yet queried successfully, gives null.
            DatabaseInfo result = null;
            if (connectionInfo != null)
            {
                _databaseInfoMap.TryGetValue(connectionInfo, out result);
            }

            return result;
        }

        /// <summary>
        /// Indicates if the specified connection can receive data without overwriting the existing data.
        /// </summary>
        /// <param name="connectionInfo">The connection that should be queried.</param>
        /// <returns><see langword="true"/> if the specified connection is a connection that is currently
        /// available for saving data in this session; otherwise <see langword="false"/>.</returns>
        public bool CanSaveToConnection(ConnectionInfo connectionInfo)
        {
            // True only with cached info, a connection other than Provider's open one, and a
            // supported version; Provider must be set.
            bool result = false;
            if (connectionInfo != null)
            {
                DatabaseInfo dbInfo = DatabaseInfoForConnection(connectionInfo);
                var isCurrentConnection = connectionInfo.Equals(Provider.ConnectionInfo);

                result = dbInfo != null && !isCurrentConnection && IsSupportedVersion(dbInfo);
            }

            return result;
        }

        private bool IsMultiCompanyProviderAndNotCurrentlyLoadedCompany()
        {
            bool isMCProvider = false;
            var ci = SelectedConnectionInfo;
            if (ci != null)
            {
                var dbInfo = DatabaseInfoForConnection(ci);
                isMCProvider = dbInfo != null && dbInfo.MultipleCompaniesStored;
            }

            // True only for a multi-company store where the selected company's Id differs from the
            // loaded company's UniqueId.
            return isMCProvider && !SelectedCompanyInfo.Id.Equals(Provider.Company.UniqueId);
        }

        private bool IsSupportedVersion(DatabaseInfo dbInfo)
        {
            return IsSupportedVersion(dbInfo, out _);
        }

        private static bool IsSupportedVersion(DatabaseInfo dbInfo, out string unsupportedVersionMessage)
        {
            bool isSupported = true;
            unsupportedVersionMessage = string.Empty;
            // The service check comes first, so when both flags are set the service message is
            // given.
            if (dbInfo.UnsupportedService)
            {
                unsupportedVersionMessage = "Unsupported service " + dbInfo.ServiceVersion;
                isSupported = false;
            }
            else if (dbInfo.UnsupportedSchema)
            {
                unsupportedVersionMessage = "Unsupported schema " + dbInfo.DatabaseVersion;
                isSupported = false;
            }

            return isSupported;
        }

        private void NewButton_Click(object sender, EventArgs e)
        {
            // A second click while the menu is open closes it.
            if (_newConnectionMenuStrip.Visible)
            {
                _newConnectionMenuStrip.Hide();
                return;
            }

            // Opens the menu at the button's lower-left corner.
            Point screenPoint = new Point(0, _newButton.Height);
            screenPoint = _newButton.PointToScreen(screenPoint);
            _newConnectionMenuStrip.Show(screenPoint);
        }

        /// <summary>
        /// Creates the child controls, lays them out and wires their events; the New menu's items
        /// are not added here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _deleteButton = new Button();
            _newButton = new Button();
            _treeConnections = new FlyGrid();
            _colName = new TreeViewColumn();
            _colLastModified = new Column();
            _labelDb = new Label();
            _newConnectionMenuStrip = new ContextMenuStrip(components);
            _newDatabaseConnectionMenuItem = new ToolStripMenuItem();
            _newFilesystemConnectionMenuItem = new ToolStripMenuItem();
            _newHostedConnectionMenuItem = new ToolStripMenuItem();
            _treeContextMenu = new ContextMenuStrip(components);
            _historyMenuItem = new ToolStripMenuItem();
            _createRepoMenuItem = new ToolStripMenuItem();
            _editPropertiesMenuItem = new ToolStripMenuItem();
            _repairMenuItem = new ToolStripMenuItem();
            ((ISupportInitialize)_treeConnections).BeginInit();
            _treeContextMenu.SuspendLayout();
            SuspendLayout();

            // _deleteButton
            _deleteButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _deleteButton.Location = new Point(875, 45);
            _deleteButton.Margin = new Padding(3, 3, 0, 3);
            _deleteButton.Name = "_deleteButton";
            _deleteButton.Size = new Size(75, 23);
            _deleteButton.TabIndex = 3;
            _deleteButton.Text = "&Delete";
            _deleteButton.UseVisualStyleBackColor = true;
            _deleteButton.Click += DeleteButton_Click;

            // _newButton
            _newButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _newButton.Image = Properties.Resources.DownArrow;
            _newButton.ImageAlign = ContentAlignment.MiddleRight;
            _newButton.Location = new Point(875, 16);
            _newButton.Margin = new Padding(3, 3, 0, 3);
            _newButton.Name = "_newButton";
            _newButton.Size = new Size(75, 23);
            _newButton.TabIndex = 2;
            _newButton.Text = "&New";
            _newButton.UseVisualStyleBackColor = true;
            _newButton.Click += NewButton_Click;

            // _treeConnections
            _treeConnections.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _treeConnections.Columns.HeadersHeight = 30;
            _treeConnections.Columns.Items.AddRange(new Column[] { _colName, _colLastModified });
            _treeConnections.Columns.Options = (ColumnsOptions)375;
            _treeConnections.LineColor = Color.FromArgb(234, 236, 237);
            _treeConnections.Location = new Point(0, 16);
            _treeConnections.Name = "_treeConnections";
            _treeConnections.Opacity = 1d;
            _treeConnections.Options = (GridOptions)23895;
            _treeConnections.Rows.DefaultRowHeight = 30;
            _treeConnections.SelectedBackColor = Color.Gainsboro;
            _treeConnections.SelectedForeColor = SystemColors.ControlText;
            _treeConnections.SelectedUnfocusedBackColor = Color.FromArgb(234, 236, 237);
            _treeConnections.SelectedUnfocusedForeColor = SystemColors.ControlText;
            _treeConnections.Size = new Size(869, 322);
            _treeConnections.Style = (GridStyle)1;
            _treeConnections.TabIndex = 1;
            _treeConnections.VerticalSplitter = false;

            // _colName
            _colName.BackColor = Color.FromArgb(224, 228, 229);
            _colName.Caption = "Name";
            _colName.CheckBoxesReadOnly = false;
            _colName.FieldName = "_colName";
            _colName.FitMode = (ColumnFitMode)4;
            _colName.HotTrack = true;
            _colName.ImageKey = null;
            _colName.ShowCheckBoxes = false;
            _colName.ShowImages = true;
            _colName.ShowLines = false;
            _colName.ShowOutline = true;
            _colName.ShowOutlineWithPrintPreview = true;
            _colName.ShowRootLines = true;
            _colName.Width = 735;

            // _colLastModified
            _colLastModified.Caption = "Last Modified";
            _colLastModified.FieldName = "_colLastModified";
            _colLastModified.ImageKey = null;
            _colLastModified.Width = 130;

            // _labelDb
            _labelDb.AutoSize = true;
            _labelDb.Location = new Point(0, 0);
            _labelDb.Margin = new Padding(0, 0, 3, 0);
            _labelDb.Name = "_labelDb";
            _labelDb.Size = new Size(307, 15);
            _labelDb.TabIndex = 0;
            _labelDb.Text = "Select from connections below or add a new connection.";
            _labelDb.TextAlign = ContentAlignment.MiddleLeft;

            // _newConnectionMenuStrip
            _newConnectionMenuStrip.Name = "_newConnectionMenuStrip";
            _newConnectionMenuStrip.ShowImageMargin = false;
            _newConnectionMenuStrip.Size = new Size(36, 4);

            // _newDatabaseConnectionMenuItem
            _newDatabaseConnectionMenuItem.Name = "_newDatabaseConnectionMenuItem";
            _newDatabaseConnectionMenuItem.Size = new Size(178, 22);
            _newDatabaseConnectionMenuItem.Text = "D&atabase Connection...";
            _newDatabaseConnectionMenuItem.Click += NewDatabaseConnectionMenuItem_Click;
            _newDatabaseConnectionMenuItem.MouseDown += NewDatabaseConnectionMenuItem_MouseDown;

            // _newFilesystemConnectionMenuItem
            _newFilesystemConnectionMenuItem.Name = "_newFilesystemConnectionMenuItem";
            _newFilesystemConnectionMenuItem.Size = new Size(178, 22);
            _newFilesystemConnectionMenuItem.Text = "&Filesystem Connection...";
            _newFilesystemConnectionMenuItem.Click += NewFilesystemConnectionMenuItem_Click;

            // _newHostedConnectionMenuItem
            _newHostedConnectionMenuItem.Name = "_newHostedConnectionMenuItem";
            _newHostedConnectionMenuItem.Size = new Size(178, 22);
            _newHostedConnectionMenuItem.Text = "&Hosted Connection...";
            _newHostedConnectionMenuItem.Click += NewHostedConnectionMenuItem_Click;

            // _treeContextMenu
            _treeContextMenu.Items.AddRange(new ToolStripItem[] { _historyMenuItem, _createRepoMenuItem, _editPropertiesMenuItem, _repairMenuItem });
            _treeContextMenu.Name = "_treeContextMenu";
            _treeContextMenu.Size = new Size(167, 92);
            _treeContextMenu.Opening += TreeContextMenu_Opening;

            // _historyMenuItem
            _historyMenuItem.Name = "_historyMenuItem";
            _historyMenuItem.Size = new Size(166, 22);
            _historyMenuItem.Text = "&History...";
            _historyMenuItem.Click += HistoryMenuItem_Click;

            // _createRepoMenuItem
            _createRepoMenuItem.Name = "_createRepoMenuItem";
            _createRepoMenuItem.Size = new Size(166, 22);
            _createRepoMenuItem.Text = "&Reformat Storage";
            _createRepoMenuItem.Click += CreateRepoMenuItem_Click;

            // _editPropertiesMenuItem
            _editPropertiesMenuItem.Name = "_editPropertiesMenuItem";
            _editPropertiesMenuItem.Size = new Size(166, 22);
            _editPropertiesMenuItem.Text = "&Properties";
            _editPropertiesMenuItem.Click += Properties_Click;

            // _repairMenuItem
            _repairMenuItem.Name = "_repairMenuItem";
            _repairMenuItem.Size = new Size(166, 22);
            _repairMenuItem.Text = "Re&pair";
            _repairMenuItem.Click += RepairMenuItem_Click;

            // ConnectionPickerControl
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(_treeConnections);
            Controls.Add(_labelDb);
            Controls.Add(_newButton);
            Controls.Add(_deleteButton);
            Name = "ConnectionPickerControl";
            Size = new Size(950, 339);
            ((ISupportInitialize)_treeConnections).EndInit();
            _treeContextMenu.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Carries the results from the worker thread back to the UI thread; a default instance has
        /// every field null.
        /// </summary>
        private struct ConnectionNodeAsyncData
        {
            /// <summary>
            /// Null for an empty or unsupported repository, or when the step was not reached or
            /// failed.
            /// </summary>
            public DateTime? Date;
            /// <summary>
            /// Keyed by company Id and filled by FetchCompanies.
            /// </summary>
            public IDictionary<Guid, AuditEntry> AuditEntries;
            public IList<CompanyInfo> Companies;
            public ConnectionInfo Connection;
            /// <summary>
            /// Set when any step threw, including a cancellation inside the worker.
            /// </summary>
            public Exception Exception;
            public DatabaseInfo DatabaseInformation;
        }
    }
}
