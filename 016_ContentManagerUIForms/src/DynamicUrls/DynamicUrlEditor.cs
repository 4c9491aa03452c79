/*
 * Edits a DynamicUrl in a Windows Forms user control: path, request method, query pairs or raw
 * upload data, credentials, HTTP headers and deployment behavior. Assigning the DynamicUrl
 * property pushes a model into the controls and keeps it in _location; reading it builds a fresh
 * DynamicUrl from the controls and stores that back into _location. The method combo is bound to a
 * filtered list, and picking SQL opens a properties dialog whose cancel rolls the selection back.
 * Deployment choices are filled at load from a position-based description-to-behavior mapping,
 * narrowed by BehaviorFilter, and reselected from _location whenever StateChanged fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Forms.DataFormats;
using ContentManager.UI.Forms.Properties;
using ContentManager.UI.DynamicUrls;
using ContentManager.UI.Shared;
using ContentManager.Util;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Forms.DynamicUrls
{
    /// <summary>
    /// StateChanged is raised on path edits, query control changes, method dialog completion and
    /// after a non-null DynamicUrl is assigned, so listeners can re-read IsValid or DynamicUrl.
    /// </summary>
    public class DynamicUrlEditor : UserControl, IDynamicUrlEditor
    {
        /// <summary>
        /// Master list of methods in display order, shared by all instances. Get and Post always
        /// appear; the others appear only when AllowAllMethods is true, and WebDAV only when it is
        /// the method of a URL being loaded. Index 0 (Get) is the fallback selection everywhere.
        /// </summary>
        private static readonly List<UrlMethodItem> _allMethodItems = new List<UrlMethodItem>
                                                                {
                                                                    new UrlMethodItem(DynamicUrl.RequestMethod.Get, "Get"),
                                                                    new UrlMethodItem(DynamicUrl.RequestMethod.Post, "Post"),
                                                                    new UrlMethodItem(DynamicUrl.RequestMethod.WebDAV, "Exchange (unsupported)"),
                                                                    new UrlMethodItem(DynamicUrl.RequestMethod.Sql, "SQL..."),
                                                                    new UrlMethodItem(DynamicUrl.RequestMethod.Udp, "UDP")
                                                                };

        /// <summary>
        /// Position matters: InitializeDeploymentBehaviorComboBox maps index 0..4 to a behavior, so
        /// reordering these labels changes which behavior each one selects. A sixth entry would
        /// fall into the default case, log an error and map to default(DynamicUrlBehavior).
        /// </summary>
        private static readonly string[] DeploymentBehaviorDescriptions = 
            new[]
                {
                    "Copy from deployment server",
                    "Download from network location at runtime",
                    "Download from network location at deployment",
                    "Use network location",
                    "Use network location, no cache",
                };

        /// <summary>
        /// Static and shared across instances; each control rewrites the same entries on load.
        /// Lookups only happen once a combo has items, and items are added only after this mapping
        /// is filled, so no lookup misses.
        /// </summary>
        private static readonly IDictionary<string, DynamicUrlBehavior> DeploymentBehaviorDescriptionMapping = new Dictionary<string, DynamicUrlBehavior>();

        /// <summary>
        /// Shown by the help label in a message box; paragraphs are separated by blank lines.
        /// </summary>
        public static readonly string DeploymentHelpText =
            $"Copy from deployment server – Content Experience Builder downloads content from source and copies it to the deployment server or directly to the player if deployment server is not being used. The player then downloads the content from the deployment server and stores it locally for playback. Any changes in content will require user to deploy again.{Environment.NewLine}{Environment.NewLine}" +
            $"Download from network location at deployment – Content Experience Builder will include content location information in the deployment file. The player will download content directly from the source location while it receives the new deployment information. The player will store content in a cache folder for playback and check for new updates at the defined update interval.{Environment.NewLine}{Environment.NewLine}" +
            $"Download from the network location at runtime – Content Experience Builder will include content location information in the deployment file. The player will download content directly from the source location only when it is first scheduled for playback. The player will store content in a cache folder for playback and check for new updates at the defined update interval.{Environment.NewLine}{Environment.NewLine}" +
            $"Use network location – Content Experience Builder will include content location information in the deployment file. The player will download content directly from the source location and will hold in memory for playback. The player checks sources for updated content at defined update interval. If player is restarted this content is not retained on the device.{Environment.NewLine}{Environment.NewLine}" +
            "Use network location, no cache - Content Experience Builder will include content location information in the deployment file. The player will download content directly from the source location and will not store this content on the device or in memory. A call to the source location is made for each playback using this method.";
        
        /// <summary>
        /// Bound as methodComboBox.DataSource, so clearing or adding items here changes the
        /// dropdown directly.
        /// </summary>
        private readonly BindingList<UrlMethodItem> _methodItems = new BindingList<UrlMethodItem>();
        /// <summary>
        /// The method the editor last accepted; MethodComboBox_SelectedIndexChanged restores it
        /// when the SQL dialog is cancelled.
        /// </summary>
        private DynamicUrl.RequestMethod _method;
        /// <summary>
        /// SQL connection string and command text are edited only through
        /// SqlDataFormatPropertiesDialog and carried into the DynamicUrl getter.
        /// </summary>
        private string _connectionString;
        private string _commandText;
        /// <summary>
        /// Set while code changes the method selection, so MethodComboBox_SelectedIndexChanged
        /// neither opens the SQL dialog nor rewrites the path.
        /// </summary>
        private bool _isProgrammaticallySettingMethodComboBox;
        /// <summary>
        /// Last model assigned or read; supplies the deployment behavior for reselection and is the
        /// fallback when the deployment combo is still empty.
        /// </summary>
        private DynamicUrl _location;
        private HashSet<DynamicUrlBehavior> _behaviorFilter;

        private bool _isReadOnly;
        private bool _canUpload = true;
        private bool _allowAllMethods = true;
        private bool _useValidation = true;
        /// <summary>
        /// Set only by UploadButton_Click after a successful upload dialog.
        /// </summary>
        private string _uploadedFilePath;
        private string _fileDialogFilter = string.Empty;
        private IEnumerable<string> _validExtensions;
        private bool _canChangeDeploymentBehavior = true;

        private IContainer components;
        private Label pathLabel;
        private TextBox pathTextBox;
        private Label methodLabel;
        private ComboBox methodComboBox;
        private Label usernameLabel;
        private TextBox usernameTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Label deploymentBehaviorLabel;
        private ComboBox deploymentBehaviorComboBox;
        private Button browseButton;
        private DynamicUrlQueryControl queryControl;
        private Panel bottomPanel;
        private Panel topPanel;
        private Label domainLabel;
        private TextBox domainTextBox;
        private Button methodPropertiesButton;
        private Panel queryOrDataPanel;
        private RadioButton queryRadioButton;
        private RadioButton dataRadioButton;
        private TextBox dataTextBox;
        private Button _folderButton;
        private Button _uploadButton;
        private Label deploymentBehaviorVariableLabel;
        private TextBox deploymentBehaviorVariableTextBox;
        private Label headersLabel;
        private ComboBox headersComboBox;
        private Button removeHeaderButton;
        private Button addHeaderButton;
        private Button editHeaderButton;
        private Label _helpLabel;

        #region ctr

        /// <summary>
        /// Leaves Context null; with no context the impersonation check in UpdateControls does not
        /// disable the upload button.
        /// </summary>
        public DynamicUrlEditor() : this(null)
        {
        }

        /// <summary>
        /// InitializeComponent must run first because the next calls touch controls.
        /// InitializeMethodComboBox binds the list and selects Get before
        /// CheckMethodPropertiesButton reads SelectedRequestMethod, which casts the selected item.
        /// The deployment combo stays empty until OnLoad. The control subscribes to its own
        /// StateChanged so the deployment selection keeps following _location.
        /// </summary>
        public DynamicUrlEditor(IPlayerContext context)
        {
            InitializeComponent();
            InitializeMethodComboBox();
            Context = context;
            queryControl.StateChanged += QueryControl_StateChanged;
            StateChanged += DynamicUrlEditor_StateChanged;
            methodPropertiesButton.Click += MethodPropertiesButton_Click;
            CheckMethodPropertiesButton();
            CheckSelectedRadioButton();            
        }

        #endregion ctr

        #region Properties

        public virtual bool IsReadOnly
        {
            get { return _isReadOnly; }
            // Every setter that changes editability calls UpdateControls; nothing else reapplies
            // enablement.
            set
            {
                _isReadOnly = value;
                UpdateControls();
            }
        }

        [DefaultValue(true)]
        public bool CanUpload
        {
            get
            {
                return _canUpload;
            }
            // Order matters: the upload button's visibility is set before CheckButtonLocations,
            // which reads it to place the browse and folder buttons.
            set
            {
                _uploadButton.Visible = value;
                _canUpload = value;
                CheckButtonLocations();
                UpdateControls();
            }
        }

        public IPlayerContext Context { get; set; }

        public UploadSettings UploadSettings { get; set; }

        /// <summary>
        /// Upload stays enabled when editable or when CanUpload is true, unless the context reports
        /// impersonation; e.g. IsReadOnly true, CanUpload true, not impersonating gives an enabled
        /// button. The deployment combo stays enabled when editable or when
        /// CanChangeDeploymentBehavior is true.
        /// </summary>
        private void UpdateControls()
        {
            pathTextBox.ReadOnly = IsReadOnly;
            browseButton.Enabled = !IsReadOnly;
            _folderButton.Enabled = !IsReadOnly;
            _uploadButton.Enabled = (!IsReadOnly || CanUpload) && Context?.DataHelper?.IsImpersonating != true;
            methodComboBox.Enabled = !IsReadOnly;
            queryRadioButton.Enabled = !IsReadOnly;
            dataRadioButton.Enabled = !IsReadOnly;
            queryControl.Enabled = !IsReadOnly;
            dataTextBox.ReadOnly = IsReadOnly;
            usernameTextBox.ReadOnly = IsReadOnly;
            passwordTextBox.ReadOnly = IsReadOnly;
            domainTextBox.ReadOnly = IsReadOnly;
            deploymentBehaviorComboBox.Enabled = !IsReadOnly || CanChangeDeploymentBehavior;
            deploymentBehaviorVariableTextBox.ReadOnly = IsReadOnly && !CanChangeDeploymentBehavior;
            addHeaderButton.Enabled = !IsReadOnly;
            
            // Header remove/edit are only ever disabled here, never enabled; enabling is left to
            // the header handlers and the DynamicUrl setter, which know whether a header exists.
            if (removeHeaderButton.Enabled && IsReadOnly)
            {
                removeHeaderButton.Enabled = false;
                editHeaderButton.Enabled = false;
            }
        }

        [DefaultValue(true)]
        public virtual bool CanChangeDeploymentBehavior
        {
            get
            {
                return _canChangeDeploymentBehavior;
            }
            set
            {
                _canChangeDeploymentBehavior = value;
                UpdateControls();
            }
        }

        [DefaultValue(true)]
        public virtual bool AllowAllMethods
        {
            get { return _allowAllMethods; }
            // Rebuilding the list also resets the selection to Get, discarding the current method.
            set
            {
                _allowAllMethods = value;
                InitializeMethodComboBox();
            }
        }

        /// <summary>
        /// Requires a selected item; InitializeMethodComboBox and EnsureMethodItemInList always
        /// leave one. Both accessors take a lock on the combo instance.
        /// </summary>
        private DynamicUrl.RequestMethod SelectedRequestMethod
        {
            get
            {
                lock (methodComboBox)
                {
                    return ((UrlMethodItem)methodComboBox.SelectedItem).Method;
                }
            }
            // If the value is not in the visible list (WebDAV, or SQL/UDP while AllowAllMethods is
            // false) the list is rebuilt. A method the rules still exclude falls back to Get, and
            // _method takes the item actually selected: with AllowAllMethods false, value Sql
            // leaves Get, Post in the list and _method = Get.
            set
            {
                lock (methodComboBox)
                {
                    var urlMethodItem = _methodItems.FirstOrDefault(x => x.Method == value);
                    if (urlMethodItem == null)
                    {
                        urlMethodItem = EnsureMethodItemInList(value);
                    }
                    methodComboBox.SelectedItem = urlMethodItem;
                    _method = urlMethodItem.Method;
                }
                CheckMethodPropertiesButton();
            }
        }

        /// <summary>
        /// Rebuilds the bound list with the same rules as InitializeMethodComboBox, except the
        /// obsolete WebDAV item is admitted when it is the requested method. Returns the matching
        /// item, or Get when the method was not admitted.
        /// </summary>
        private UrlMethodItem EnsureMethodItemInList(DynamicUrl.RequestMethod selectedMethod)
        {
            var methodItemToSelect = _allMethodItems[0];
            _methodItems.Clear();
            foreach (var methodItem in _allMethodItems)
            {
                if (methodItem.IsAlwaysAvailable || (AllowAllMethods && (!methodItem.IsObsolete || selectedMethod == methodItem.Method)))
                {
                    _methodItems.Add(methodItem);
                    if (methodItem.Method == selectedMethod)
                    {
                        methodItemToSelect = methodItem;
                    }
                }
            }

            return methodItemToSelect;
        }

        /// <summary>
        /// The flag covers both rebinding and selecting index 0, so neither runs the SQL dialog.
        /// AllowAllMethods true gives Get, Post, SQL..., UDP; false gives Get, Post.
        /// </summary>
        private void InitializeMethodComboBox()
        {
            _isProgrammaticallySettingMethodComboBox = true;
            _methodItems.Clear();
            foreach (var methodItem in _allMethodItems.Where(x => x.IsAlwaysAvailable || (AllowAllMethods && !x.IsObsolete)))
            {
                _methodItems.Add(methodItem);
            }

            methodComboBox.DataSource = _methodItems;
            methodComboBox.DisplayMember = "Description";

            SelectFirstMethod();
            _isProgrammaticallySettingMethodComboBox = false;
        }

        private void SelectFirstDeploymentBehavior()
        {
            // Before OnLoad the combo has no items, so resetting to null at that point selects
            // nothing.
            if (deploymentBehaviorComboBox.Items.Count > 0)
            {
                deploymentBehaviorComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Index 0 is Get in every list shape built here, and reading SelectedRequestMethod keeps
        /// _method in step with it.
        /// </summary>
        private void SelectFirstMethod()
        {
            lock (methodComboBox)
            {
                methodComboBox.SelectedIndex = 0;
                _method = SelectedRequestMethod;
            }
        }

        /// <summary>
        /// Rebuilds the shared mapping by position, then fills the combo with labels passing
        /// BehaviorFilter. Example: a filter of {UseCurrentLocation} leaves only "Use network
        /// location", which SelectFirstDeploymentBehavior selects. BeginUpdate/EndUpdate keep the
        /// combo from redrawing for each added item.
        /// </summary>
        private void InitializeDeploymentBehaviorComboBox()
        {
            for (var i = 0; i < DeploymentBehaviorDescriptions.Length; i++)
            {
                var behavior = default(DynamicUrlBehavior);
                switch (i)
                {
                    case 0:
                        behavior = DynamicUrlBehavior.CopySource;
                        break;
                    case 1:
                        behavior = DynamicUrlBehavior.DownloadSource;
                        break;
                    case 2:
                        behavior = DynamicUrlBehavior.DownloadSourceImmediate;
                        break;
                    case 3:
                        behavior = DynamicUrlBehavior.UseCurrentLocation;
                        break;
                    case 4:
                        behavior = DynamicUrlBehavior.UseCurrentLocationNoCache;
                        break;
                    default:
                        Logging.Logger.Error($"Internal error. Control {nameof(DynamicUrlEditor)} needs to be able to handle all behaviors. No matching behavior for \"{DeploymentBehaviorDescriptions[i]}\".");
                        break;
                }

                DeploymentBehaviorDescriptionMapping[DeploymentBehaviorDescriptions[i]] = behavior;
            }

            deploymentBehaviorComboBox.BeginUpdate();
            deploymentBehaviorComboBox.Items.Clear();
            foreach (var deploymentBehaviorDescription in DeploymentBehaviorDescriptions)
            {
                if (BehaviorFilter == null || BehaviorFilter.Contains(DeploymentBehaviorDescriptionMapping[deploymentBehaviorDescription]))
                {
                    deploymentBehaviorComboBox.Items.Add(deploymentBehaviorDescription);
                }
            }
            SelectFirstDeploymentBehavior();
            deploymentBehaviorComboBox.EndUpdate();
        }

        /// <summary>
        /// Only hides the controls; OnLoad still fills the combo, so GetSelectedBehavior still
        /// returns the first or reselected entry.
        /// </summary>
        public void HideDeploymentBehavior()
        {
            deploymentBehaviorVariableLabel.Visible = deploymentBehaviorVariableTextBox.Visible = deploymentBehaviorComboBox.Visible = deploymentBehaviorLabel.Visible = _helpLabel.Visible = false;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl DynamicUrl
        {
            // Builds a new DynamicUrl on each read and, as a side effect, replaces _location with
            // it, so the next StateChanged reselects the behavior just read.
            get
            {
                var result = new DynamicUrl(pathTextBox.Text)
                                 {
                                     Method = SelectedRequestMethod,
                                     Domain = domainTextBox.Text,
                                     ConnectionString = _connectionString,
                                     CommandText = _commandText,
                                     Username = usernameTextBox.Text,
                                     Password = passwordTextBox.Text
                                 };

                if (dataRadioButton.Checked)
                {
                    // Unchanged box text returns the original UploadData rather than the form
                    // produced by UiUtil.TextForMultilineTextBox, so only a real edit alters the
                    // stored data.
                    var textChanged = dataTextBox.Text != OriginalUIDataText;
                    result.UseUploadData = true;
                    result.UploadData = textChanged ? dataTextBox.Text : OriginalDataText;
                }
                else
                {
                    result.UseUploadData = false;
                    // When a key is already in result.Query the first value stays and the later
                    // one is only logged.
                    foreach (var i in queryControl.QueryPairs.Keys)
                    {
                        var value = queryControl.QueryPairs[i];
                        if (result.Query.ContainsKey(i))
                        {
                            Logging.Logger.Warn($"Query is invalid. Parameter \"{i}\" is already defined in query set. Ignoring subsequent definitions, including \"{i}={value}\".");
                        }
                        else
                        {
                            result.Query.Add(i, value);
                        }
                    }
                }
                result.Behavior = GetSelectedBehavior();
                result.DeploymentBehaviorVariableName = deploymentBehaviorVariableTextBox.Text;
                var headersToAdd = new Dictionary<string, string>();
                // Headers live in the combo as KeyValuePair items; a repeated key keeps its last
                // value because the indexer overwrites.
                foreach (KeyValuePair<string, string> headerPair in headersComboBox.Items)
                {
                    headersToAdd[headerPair.Key] = headerPair.Value;
                }
                result.Headers = headersToAdd;
                _location = result;
                return result;
            }
            set
            {
                // Stored before any control changes, because the StateChanged raised at the end
                // reads it to select the deployment behavior.
                _location = value;
                if (value != null)
                {
                    pathTextBox.Text = value.Path;
                    _connectionString = value.ConnectionString;
                    _commandText = value.CommandText;
                    usernameTextBox.Text = value.Username;
                    passwordTextBox.Text = value.GetPasswordAsClearText();
                    deploymentBehaviorVariableTextBox.Text = value.DeploymentBehaviorVariableName;
                    domainTextBox.Text = value.Domain;
                    // The radio is set before CheckSelectedRadioButton so the matching query or
                    // data panel is shown.
                    if (value.UseUploadData)
                    {
                        dataRadioButton.Checked = true;
                    }
                    else
                    {
                        queryRadioButton.Checked = true;
                    }
                    CheckSelectedRadioButton();
                    queryControl.QueryPairs = value.Query;
                    // When UploadData is null the data box and both original texts keep their
                    // previous values.
                    if (value.UploadData != null)
                    {
                        dataTextBox.Text = UiUtil.TextForMultilineTextBox(value.UploadData);
                        OriginalDataText = value.UploadData;
                        OriginalUIDataText = dataTextBox.Text;
                    }
                    // Guarded so loading a SQL URL does not pop the SQL dialog or rewrite the
                    // path.
                    _isProgrammaticallySettingMethodComboBox = true;
                    SelectedRequestMethod = value.Method;
                    _isProgrammaticallySettingMethodComboBox = false;
                    // Headers replace the items already in the combo box.
                    headersComboBox.Items.Clear();
                    removeHeaderButton.Enabled = false;
                    editHeaderButton.Enabled = false;
                    foreach (var header in value.Headers)
                    {
                        headersComboBox.Items.Add(header);
                    }
                    // Remove and edit are enabled only when a header exists, and the first header
                    // is preselected so they act on a real item.
                    if (headersComboBox.Items.Count > 0)
                    {
                        headersComboBox.SelectedIndex = 0;
                        removeHeaderButton.Enabled = true;
                        editHeaderButton.Enabled = true;
                    }
                    // Raises StateChanged, which runs DynamicUrlEditor_StateChanged and applies
                    // value.Behavior to the deployment combo once it has been filled.
                    OnStateChanged(EventArgs.Empty);
                }
                else
                {
                    // Resets only path, method, credentials, deployment behavior, query and
                    // headers; the other fields keep their prior contents.
                    pathTextBox.Text = string.Empty;
                    _isProgrammaticallySettingMethodComboBox = true;
                    SelectFirstMethod();
                    _isProgrammaticallySettingMethodComboBox = false;
                    usernameTextBox.Text = string.Empty;
                    passwordTextBox.Text = string.Empty;
                    SelectFirstDeploymentBehavior();
                    queryControl.QueryPairs = null;
                    headersComboBox.Items.Clear();
                    removeHeaderButton.Enabled = false;
                    editHeaderButton.Enabled = false;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UploadedFilePath
        {
            get { return _uploadedFilePath; }
        }

        #endregion Properties

        #region Events

        public event EventHandler StateChanged;

        protected virtual void OnStateChanged(EventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Forwards edits in the query control so listeners see them as a change of this editor.
        /// </summary>
        private void QueryControl_StateChanged(object sender, EventArgs e)
        {
            OnStateChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The deployment combo is filled here, so a DynamicUrl assigned before load gets its
        /// behavior selected now. Folder visibility and button layout are reapplied after the
        /// control is loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitializeDeploymentBehaviorComboBox();
            if (_location != null)
            {
                SetSelectedDeploymentBehavior(_location.Behavior);
            }
            _folderButton.Visible = ShowFolderButton;
            CheckButtonLocations();
        }

        #endregion Events

        public bool UseValidation
        {
            get { return _useValidation; }
            set { _useValidation = value; }
        }

        /// <summary>
        /// Example: SQL with an empty path is valid when the query control is valid; Get with an
        /// empty path is invalid. UseValidation false always reports valid.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            get
            {
                return !UseValidation || ((SelectedRequestMethod == DynamicUrl.RequestMethod.Sql || !string.IsNullOrEmpty(pathTextBox.Text)) && queryControl.IsValid);
            }
        }

        /// <summary>
        /// Path edits are the main trigger for StateChanged, which also reselects the deployment
        /// behavior from _location.
        /// </summary>
        private void PathTextBox_TextChanged(object sender, EventArgs e)
        {
            OnStateChanged(EventArgs.Empty);
        }

        public string FileDialogFilter
        {
            get { return _fileDialogFilter; }
            set { _fileDialogFilter = value; }
        }

        /// <summary>
        /// Defaults to null.
        /// </summary>
        public IEnumerable<string> ValidExtensions
        {
            get { return _validExtensions; }
            set { _validExtensions = value; }
        }

        #region Browse Button

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            BrowsePath();
        }

        /// <summary>
        /// The filter is applied only when non-empty, and the current path seeds the dialog only
        /// when IO.IsPathValid accepts it. Cancelling leaves the path unchanged.
        /// </summary>
        private void BrowsePath()
        {
            using (var dlg =
                new OpenFileDialog
                    {
                        CheckFileExists = true,
                        CheckPathExists = true,
                        Multiselect = false,
                        Title = "Select File"
                    })
            {
                if (!string.IsNullOrEmpty(FileDialogFilter))
                {
                    dlg.Filter = FileDialogFilter;
                }
                if (IO.IsPathValid(pathTextBox.Text))
                {
                    dlg.FileName = pathTextBox.Text;
                }
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    pathTextBox.Text = dlg.FileName;
                }
            }
        }

        #endregion Browse Button

        private void MethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isProgrammaticallySettingMethodComboBox)
            {
                return;
            }
            // Captured before the dialog so a cancel can restore it.
            var oldMethod = _method;
            var newMethod = SelectedRequestMethod;
            
            var dialogOk = true;            
            // Only SQL has a properties dialog; every other method is accepted as is.
            if (newMethod == DynamicUrl.RequestMethod.Sql)
            {
                var dr = ShowMethodPropertiesDialog(newMethod);
                dialogOk = (dr == DialogResult.OK);

            }
            // A handled selection becomes the method a later cancel rolls back to.
            _method = newMethod;

            if (!dialogOk)
            {
                SelectedRequestMethod = oldMethod;
            }
            // Replaces the path with the string form of a DynamicUrl freshly built from the
            // controls; reading the property also refreshes _location.
            pathTextBox.Text = DynamicUrl.ToString();
            CheckMethodPropertiesButton();
        }

        #region Structs, Enumerations, etc.

        /// <summary>
        /// Connection values are copied back only on OK. StateChanged is raised whatever the
        /// result, and non-SQL methods report OK without showing anything.
        /// </summary>
        private DialogResult ShowMethodPropertiesDialog(DynamicUrl.RequestMethod method)
        {
            DialogResult result;
            if (method == DynamicUrl.RequestMethod.Sql)
            {
                using (var dlg = new SqlDataFormatPropertiesDialog
                                    {
                                        ConnectionString = _connectionString,
                                        CommandText = _commandText
                                    }
                    )
                {
                    result = dlg.ShowDialog();

                    if (dlg.DialogResult == DialogResult.OK)
                    {
                        _connectionString = dlg.ConnectionString;
                        _commandText = dlg.CommandText;
                    }
                }
            }
            else
            {
                result = DialogResult.OK;
            }

            OnStateChanged(EventArgs.Empty);
            return result;
        }

        /// <summary>
        /// The properties button is meaningful only for SQL, so it is enabled for that method
        /// alone.
        /// </summary>
        private void CheckMethodPropertiesButton()
        {
            methodPropertiesButton.Enabled = SelectedRequestMethod == DynamicUrl.RequestMethod.Sql;
        }

        private void MethodPropertiesButton_Click(object sender, EventArgs e)
        {
            ShowMethodPropertiesDialog(SelectedRequestMethod);
        }

        private void QueryRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckSelectedRadioButton();
        }

        private void DataRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            CheckSelectedRadioButton();
        }

        /// <summary>
        /// With neither radio checked both editors are hidden; the query control and data box
        /// overlap in the same panel.
        /// </summary>
        private void CheckSelectedRadioButton()
        {
            if (queryRadioButton.Checked)
            {
                dataTextBox.Visible = false;
                queryControl.Visible = true;
            }
            else if (dataRadioButton.Checked)
            {
                queryControl.Visible = false;
                dataTextBox.Visible = true;
            }
            else
            {
                dataTextBox.Visible = false;
                queryControl.Visible = false;
            }
        }

        /// <summary>
        /// The getter reports the button's current Visible state; the setter also re-lays out the
        /// buttons and path box.
        /// </summary>
        public bool ShowFolderButton
        {
            get { return _folderButton.Visible; }
            set
            {
                _folderButton.Visible = value;
                CheckButtonLocations();
            }
        }

        /// <summary>
        /// The right-anchored upload button's Left is the reference, with 1-pixel gaps. With upload
        /// at 444 and 31-wide buttons: both visible gives folder 412 and browse 380; one visible
        /// gives browse 412 with folder moved to 444; neither gives browse 444. The path box then
        /// ends 1 pixel before browse, e.g. width 380 - 1 - 71 = 308.
        /// </summary>
        private void CheckButtonLocations()
        {
            if (!_folderButton.Visible && !_uploadButton.Visible)
            {
                browseButton.Left = _uploadButton.Left;
            }
            else if (_folderButton.Visible ^ _uploadButton.Visible)
            {
                browseButton.Left = _uploadButton.Left - 1 - browseButton.Width;
                if (_folderButton.Visible)
                {
                    _folderButton.Left = _uploadButton.Left;
                }
            }
            else
            {
                _folderButton.Left = _uploadButton.Left - 1 - _folderButton.Width;
                browseButton.Left = _folderButton.Left - 1 - browseButton.Width;
            }
            pathTextBox.Width = browseButton.Left - 1 - pathTextBox.Left;
        }

        private void FolderButton_Click(object sender, EventArgs e)
        {
            var folderDescription = "Select folder to retrieve resources from.";
            // A null starting path is passed when the current text is not a valid path.
            var startingPath = (IO.IsPathValid(pathTextBox.Text)) ? pathTextBox.Text : null;
            if (DialogHelper.ShowFolderBrowserDialog(folderDescription, true, startingPath, this, out var selectedFolder))
            {
                pathTextBox.Text = selectedFolder;
            }
        }

        /// <summary>
        /// The dialog gets a snapshot built by the DynamicUrl getter, so later edits in the dialog
        /// do not affect this editor.
        /// </summary>
        public void TestUrl()
        {
            using (var dlg = new TestDynamicUrlDialog(Context))
            {
                dlg.DynamicUrl = DynamicUrl;
                dlg.FileDialogFilter = FileDialogFilter;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// The dialog gets the current URL as its original location. On OK the uploaded path is
        /// taken from the dialog, or from the current URL's path when it is a file. The whole
        /// editor is then reloaded from ResourceLocation, and a null ResourceLocation resets it.
        /// </summary>
        private void UploadButton_Click(object sender, EventArgs e)
        {
            using (var resourceUploadDialog = new UploadDialog(UploadSettings)
                                                  {
                                                      Context = Context,
                                                      FileDialogFilter = FileDialogFilter,
                                                      ValidExtensions = ValidExtensions,
                                                      DeploymentBehavior = DynamicUrl.DeploymentBehavior,
                                                      OriginalResourceLocation = DynamicUrl,
                                                      IsReadOnly = IsReadOnly
                                                  })
            {
                if (DialogResult.OK == resourceUploadDialog.ShowDialog(this))
                {
                    if (!string.IsNullOrWhiteSpace(resourceUploadDialog.UploadedFilePath))
                    {
                        _uploadedFilePath = resourceUploadDialog.UploadedFilePath;
                    }
                    else if (!DynamicUrl.IsNullOrEmpty(DynamicUrl) && DynamicUrl.IsFile())
                    {
                        _uploadedFilePath = DynamicUrl.Path;
                    }
                    DynamicUrl = resourceUploadDialog.ResourceLocation;
                }
            }
        }

        #endregion Structs, Enumerations, etc.

        /// <summary>
        /// Delegates keyboard select-all handling for the multiline data box to UiUtil.
        /// </summary>
        private void DataTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            UiUtil.TextBoxSelectAllText(sender as TextBox, e);
        }

        /// <summary>
        /// The new pair is appended and selected; duplicate keys are allowed in the list, and the
        /// getter keeps the last value.
        /// </summary>
        private void AddHeaderButton_Click(object sender, EventArgs e)
        {
            using (var dlg = new DynamicUrlHeaderDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    headersComboBox.Items.Add(dlg.PairValue);
                    headersComboBox.SelectedItem = dlg.PairValue;
                    removeHeaderButton.Enabled = true;
                    editHeaderButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Relies on a selected header, since the button is enabled only when one is selected. The
        /// previous item is selected after removal, or the new first item: removing index 2 of 3
        /// selects 1; removing index 0 selects the new 0.
        /// </summary>
        private void RemoveHeaderButton_Click(object sender, EventArgs e)
        {
            var oldIndex = headersComboBox.SelectedIndex;
            headersComboBox.Items.RemoveAt(headersComboBox.SelectedIndex);
            if (headersComboBox.Items.Count > 0)
            {
                headersComboBox.SelectedIndex = oldIndex > 0 ? oldIndex - 1 : 0;
            }
            removeHeaderButton.Enabled = headersComboBox.Items.Count > 0;
            editHeaderButton.Enabled = removeHeaderButton.Enabled;
        }

        /// <summary>
        /// The pair is replaced at the same index so the header order and selection stay put.
        /// </summary>
        private void EditHeaderButton_Click(object sender, EventArgs e)
        {
            if (headersComboBox.SelectedItem != null)
            {
                using (var dlg = new DynamicUrlHeaderDialog { Text = "Edit Header" })
                {
                    var selectedIndex = headersComboBox.SelectedIndex;
                    dlg.PairValue = (KeyValuePair<string, string>)headersComboBox.SelectedItem;
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        headersComboBox.Items.RemoveAt(selectedIndex);
                        headersComboBox.Items.Insert(selectedIndex, dlg.PairValue);
                        headersComboBox.SelectedItem = dlg.PairValue;
                    }
                }
            }
        }

        /// <summary>
        /// Public, but it is also the control's own StateChanged handler. It reapplies
        /// _location.Behavior on every state change, so the combo follows the model last assigned
        /// or read.
        /// </summary>
        public void DynamicUrlEditor_StateChanged(object sender, EventArgs eventArgs)
        {
            if (_location != null)
            {
                SetSelectedDeploymentBehavior(_location.Behavior);
            }
        }

        /// <summary>
        /// Before OnLoad the combo is empty and _location's behavior is returned; with neither,
        /// default(DynamicUrlBehavior). The cast needs a selection, which
        /// SelectFirstDeploymentBehavior provides.
        /// </summary>
        private DynamicUrlBehavior GetSelectedBehavior()
        {
            var selectedBehavior = default(DynamicUrlBehavior);

            if (deploymentBehaviorComboBox.Items.Count > 0)
            {
                var selectedDescription = (string)deploymentBehaviorComboBox.SelectedItem;
                selectedBehavior = DeploymentBehaviorDescriptionMapping[selectedDescription];
            }
            else if (_location != null)
            {
                selectedBehavior = _location.Behavior;
            }

            return selectedBehavior;
        }

        /// <summary>
        /// A behavior excluded by BehaviorFilter leaves index at 0, so the first visible entry is
        /// selected; an empty combo leaves the selection untouched.
        /// </summary>
        private void SetSelectedDeploymentBehavior(DynamicUrlBehavior behavior)
        {
            var index = 0;
            for (var i = 0; i < deploymentBehaviorComboBox.Items.Count; i++)
            {
                if (DeploymentBehaviorDescriptionMapping[(string)deploymentBehaviorComboBox.Items[i]] == behavior)
                {
                    index = i;
                    break;
                }
            }
            if (deploymentBehaviorComboBox.Items.Count > index)
            {
                deploymentBehaviorComboBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// The help label opens the deployment option descriptions in a message box owned by this
        /// control.
        /// </summary>
        private void HelpLabel_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, DeploymentHelpText, "Deployment Options");
        }

        /// <summary>
        /// The raw UploadData as last loaded, returned by the getter when the box text has not
        /// changed.
        /// </summary>
        private string OriginalDataText { get; set; }

        /// <summary>
        /// The box text right after loading, i.e. UploadData as converted for display; the getter
        /// compares against this to detect edits.
        /// </summary>
        private string OriginalUIDataText { get; set; }

        /// <summary>
        /// Used to filter deployment behavior options for DynamicUrlEditor control.
        /// When null, which is the default, no deployment behavior options are removed.
        /// When filter contains options, only the options in the filter are shown.
        /// </summary>
        public HashSet<DynamicUrlBehavior> BehaviorFilter
        {
            private get { return _behaviorFilter; }
            // Copies the given set, so later changes to the caller's set have no effect, and
            // treats an empty set like null. It takes effect only when OnLoad fills the combo.
            set
            {
                _behaviorFilter = null;
                if ((value != null) && (value.Count > 0))
                {
                    _behaviorFilter = new HashSet<DynamicUrlBehavior>(value);
                }
            }
        }

        /// <summary>
        /// Disposes the components container when disposing is true, then lets the base class
        /// dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the child controls. Query mode starts checked, the folder button
        /// starts hidden, and header remove/edit start disabled. The query control fills the panel
        /// that also holds the data box. Event handlers are wired here except the method properties
        /// button, which the constructor wires.
        /// </summary>
        private void InitializeComponent()
        {
            pathLabel = new Label();
            pathTextBox = new TextBox();
            methodLabel = new Label();
            methodComboBox = new ComboBox();
            usernameLabel = new Label();
            usernameTextBox = new TextBox();
            passwordLabel = new Label();
            passwordTextBox = new TextBox();
            deploymentBehaviorLabel = new Label();
            deploymentBehaviorComboBox = new ComboBox();
            browseButton = new Button();
            bottomPanel = new Panel();
            domainLabel = new Label();
            domainTextBox = new TextBox();
            topPanel = new Panel();
            _uploadButton = new Button();
            _folderButton = new Button();
            methodPropertiesButton = new Button();
            queryOrDataPanel = new Panel();
            dataTextBox = new TextBox();
            queryControl = new DynamicUrlQueryControl();
            queryRadioButton = new RadioButton();
            dataRadioButton = new RadioButton();
            deploymentBehaviorVariableLabel = new Label();
            deploymentBehaviorVariableTextBox = new TextBox();
            headersLabel = new Label();
            headersComboBox = new ComboBox();
            removeHeaderButton = new Button();
            addHeaderButton = new Button();
            editHeaderButton = new Button();
            _helpLabel = new Label();
            bottomPanel.SuspendLayout();
            topPanel.SuspendLayout();
            queryOrDataPanel.SuspendLayout();
            SuspendLayout();
            // 
            // pathLabel
            // 
            pathLabel.AutoSize = true;
            pathLabel.Location = new Point(1, 6);
            pathLabel.Margin = new Padding(1, 0, 1, 0);
            pathLabel.Name = "pathLabel";
            pathLabel.Size = new Size(34, 15);
            pathLabel.TabIndex = 0;
            pathLabel.Text = "&Path:";
            // 
            // pathTextBox
            // 
            pathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pathTextBox.Location = new Point(71, 2);
            pathTextBox.Margin = new Padding(1, 2, 1, 2);
            pathTextBox.Name = "pathTextBox";
            pathTextBox.Size = new Size(302, 23);
            pathTextBox.TabIndex = 1;
            pathTextBox.TextChanged += PathTextBox_TextChanged;
            // 
            // methodLabel
            // 
            methodLabel.AutoSize = true;
            methodLabel.Location = new Point(1, 32);
            methodLabel.Margin = new Padding(1, 0, 1, 0);
            methodLabel.Name = "methodLabel";
            methodLabel.Size = new Size(52, 15);
            methodLabel.TabIndex = 5;
            methodLabel.Text = "&Method:";
            // 
            // methodComboBox
            // 
            methodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            methodComboBox.FormattingEnabled = true;
            methodComboBox.Location = new Point(71, 29);
            methodComboBox.Margin = new Padding(1, 2, 1, 2);
            methodComboBox.Name = "methodComboBox";
            methodComboBox.Size = new Size(162, 23);
            methodComboBox.TabIndex = 6;
            methodComboBox.SelectedIndexChanged += MethodComboBox_SelectedIndexChanged;
            // 
            // usernameLabel
            // 
            usernameLabel.AutoSize = true;
            usernameLabel.Location = new Point(1, 6);
            usernameLabel.Margin = new Padding(1, 0, 1, 0);
            usernameLabel.Name = "usernameLabel";
            usernameLabel.Size = new Size(66, 15);
            usernameLabel.TabIndex = 0;
            usernameLabel.Text = "&User name:";
            // 
            // usernameTextBox
            // 
            usernameTextBox.Location = new Point(147, 2);
            usernameTextBox.Margin = new Padding(1, 2, 1, 2);
            usernameTextBox.Name = "usernameTextBox";
            usernameTextBox.Size = new Size(320, 23);
            usernameTextBox.TabIndex = 1;
            // 
            // passwordLabel
            // 
            passwordLabel.AutoSize = true;
            passwordLabel.Location = new Point(1, 36);
            passwordLabel.Margin = new Padding(1, 0, 1, 0);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Size = new Size(60, 15);
            passwordLabel.TabIndex = 2;
            passwordLabel.Text = "Pa&ssword:";
            // 
            // passwordTextBox
            // 
            passwordTextBox.Location = new Point(147, 32);
            passwordTextBox.Margin = new Padding(1, 2, 1, 2);
            passwordTextBox.Name = "passwordTextBox";
            passwordTextBox.PasswordChar = '*';
            passwordTextBox.Size = new Size(320, 23);
            passwordTextBox.TabIndex = 3;
            // 
            // deploymentBehaviorLabel
            // 
            deploymentBehaviorLabel.AutoSize = true;
            deploymentBehaviorLabel.Location = new Point(8, 339);
            deploymentBehaviorLabel.Margin = new Padding(1, 0, 1, 0);
            deploymentBehaviorLabel.Name = "deploymentBehaviorLabel";
            deploymentBehaviorLabel.Size = new Size(124, 15);
            deploymentBehaviorLabel.TabIndex = 10;
            deploymentBehaviorLabel.Text = "&Deployment behavior:";
            // 
            // deploymentBehaviorComboBox
            // 
            deploymentBehaviorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            deploymentBehaviorComboBox.FormattingEnabled = true;
            deploymentBehaviorComboBox.Location = new Point(153, 336);
            deploymentBehaviorComboBox.Margin = new Padding(1, 2, 1, 2);
            deploymentBehaviorComboBox.Name = "deploymentBehaviorComboBox";
            deploymentBehaviorComboBox.Size = new Size(320, 23);
            deploymentBehaviorComboBox.TabIndex = 11;
            // 
            // browseButton
            // 
            browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            browseButton.Location = new Point(379, 2);
            browseButton.Margin = new Padding(1, 2, 1, 2);
            browseButton.Name = "browseButton";
            browseButton.Size = new Size(31, 23);
            browseButton.TabIndex = 2;
            browseButton.Text = "...";
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += BrowseButton_Click;
            // 
            // bottomPanel
            // 
            bottomPanel.Controls.Add(domainLabel);
            bottomPanel.Controls.Add(domainTextBox);
            bottomPanel.Controls.Add(usernameLabel);
            bottomPanel.Controls.Add(usernameTextBox);
            bottomPanel.Controls.Add(passwordTextBox);
            bottomPanel.Controls.Add(passwordLabel);
            bottomPanel.Location = new Point(6, 241);
            bottomPanel.Margin = new Padding(1, 2, 1, 2);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Size = new Size(470, 85);
            bottomPanel.TabIndex = 9;
            // 
            // domainLabel
            // 
            domainLabel.AutoSize = true;
            domainLabel.Location = new Point(1, 66);
            domainLabel.Margin = new Padding(1, 0, 1, 0);
            domainLabel.Name = "domainLabel";
            domainLabel.Size = new Size(52, 15);
            domainLabel.TabIndex = 4;
            domainLabel.Text = "Domai&n:";
            // 
            // domainTextBox
            // 
            domainTextBox.Location = new Point(147, 62);
            domainTextBox.Margin = new Padding(1, 2, 1, 2);
            domainTextBox.Name = "domainTextBox";
            domainTextBox.Size = new Size(320, 23);
            domainTextBox.TabIndex = 5;
            // 
            // topPanel
            // 
            topPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            topPanel.Controls.Add(_uploadButton);
            topPanel.Controls.Add(_folderButton);
            topPanel.Controls.Add(methodPropertiesButton);
            topPanel.Controls.Add(pathTextBox);
            topPanel.Controls.Add(pathLabel);
            topPanel.Controls.Add(methodLabel);
            topPanel.Controls.Add(browseButton);
            topPanel.Controls.Add(methodComboBox);
            topPanel.Location = new Point(0, 0);
            topPanel.Margin = new Padding(1, 2, 1, 2);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(476, 58);
            topPanel.TabIndex = 0;
            // 
            // _uploadButton
            // 
            _uploadButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _uploadButton.Image = Resources.Upload;
            _uploadButton.Location = new Point(444, 2);
            _uploadButton.Margin = new Padding(1, 2, 1, 2);
            _uploadButton.Name = "_uploadButton";
            _uploadButton.Size = new Size(31, 23);
            _uploadButton.TabIndex = 4;
            _uploadButton.UseVisualStyleBackColor = true;
            _uploadButton.Click += UploadButton_Click;
            // 
            // _folderButton
            // 
            _folderButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _folderButton.Image = Resources.Folder;
            _folderButton.Location = new Point(412, 2);
            _folderButton.Margin = new Padding(1, 2, 1, 2);
            _folderButton.Name = "_folderButton";
            _folderButton.Size = new Size(31, 23);
            _folderButton.TabIndex = 3;
            _folderButton.UseVisualStyleBackColor = true;
            _folderButton.Visible = false;
            _folderButton.Click += FolderButton_Click;
            // 
            // methodPropertiesButton
            // 
            methodPropertiesButton.Location = new Point(239, 29);
            methodPropertiesButton.Margin = new Padding(1, 2, 1, 2);
            methodPropertiesButton.Name = "methodPropertiesButton";
            methodPropertiesButton.Size = new Size(29, 24);
            methodPropertiesButton.TabIndex = 7;
            methodPropertiesButton.Text = "...";
            methodPropertiesButton.UseVisualStyleBackColor = true;
            // 
            // queryOrDataPanel
            // 
            queryOrDataPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            queryOrDataPanel.Controls.Add(dataTextBox);
            queryOrDataPanel.Controls.Add(queryControl);
            queryOrDataPanel.Location = new Point(0, 90);
            queryOrDataPanel.Margin = new Padding(4, 3, 4, 3);
            queryOrDataPanel.Name = "queryOrDataPanel";
            queryOrDataPanel.Size = new Size(476, 113);
            queryOrDataPanel.TabIndex = 3;
            // 
            // dataTextBox
            // 
            dataTextBox.AcceptsReturn = true;
            dataTextBox.AcceptsTab = true;
            dataTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            dataTextBox.Font = new Font("Courier New", 8.25f);
            dataTextBox.Location = new Point(0, 0);
            dataTextBox.Margin = new Padding(4, 3, 4, 3);
            dataTextBox.Multiline = true;
            dataTextBox.Name = "dataTextBox";
            dataTextBox.ScrollBars = ScrollBars.Both;
            dataTextBox.Size = new Size(477, 115);
            dataTextBox.TabIndex = 0;
            dataTextBox.WordWrap = false;
            dataTextBox.KeyDown += DataTextBox_KeyDown;
            // 
            // queryControl
            // 
            queryControl.BorderStyle = BorderStyle.FixedSingle;
            queryControl.Dock = DockStyle.Fill;
            queryControl.Location = new Point(0, 0);
            queryControl.Margin = new Padding(1, 2, 1, 2);
            queryControl.Name = "queryControl";
            queryControl.Size = new Size(476, 113);
            queryControl.TabIndex = 6;
            // 
            // queryRadioButton
            // 
            queryRadioButton.AutoSize = true;
            queryRadioButton.Checked = true;
            queryRadioButton.Location = new Point(6, 63);
            queryRadioButton.Margin = new Padding(4, 3, 4, 3);
            queryRadioButton.Name = "queryRadioButton";
            queryRadioButton.Size = new Size(57, 19);
            queryRadioButton.TabIndex = 1;
            queryRadioButton.TabStop = true;
            queryRadioButton.Text = "&Query";
            queryRadioButton.UseVisualStyleBackColor = true;
            queryRadioButton.CheckedChanged += QueryRadioButton_CheckedChanged;
            // 
            // dataRadioButton
            // 
            dataRadioButton.AutoSize = true;
            dataRadioButton.Location = new Point(76, 63);
            dataRadioButton.Margin = new Padding(4, 3, 4, 3);
            dataRadioButton.Name = "dataRadioButton";
            dataRadioButton.Size = new Size(49, 19);
            dataRadioButton.TabIndex = 2;
            dataRadioButton.Text = "&Data";
            dataRadioButton.UseVisualStyleBackColor = true;
            dataRadioButton.CheckedChanged += DataRadioButton_CheckedChanged;
            // 
            // deploymentBehaviorVariableLabel
            // 
            deploymentBehaviorVariableLabel.AutoSize = true;
            deploymentBehaviorVariableLabel.Location = new Point(8, 369);
            deploymentBehaviorVariableLabel.Margin = new Padding(1, 0, 1, 0);
            deploymentBehaviorVariableLabel.Name = "deploymentBehaviorVariableLabel";
            deploymentBehaviorVariableLabel.Size = new Size(130, 15);
            deploymentBehaviorVariableLabel.TabIndex = 12;
            deploymentBehaviorVariableLabel.Text = "Depl. behavior &variable:";
            // 
            // deploymentBehaviorVariableTextBox
            // 
            deploymentBehaviorVariableTextBox.Location = new Point(153, 366);
            deploymentBehaviorVariableTextBox.Margin = new Padding(1, 2, 1, 2);
            deploymentBehaviorVariableTextBox.Name = "deploymentBehaviorVariableTextBox";
            deploymentBehaviorVariableTextBox.Size = new Size(320, 23);
            deploymentBehaviorVariableTextBox.TabIndex = 13;
            // 
            // headersLabel
            // 
            headersLabel.AutoSize = true;
            headersLabel.Location = new Point(8, 216);
            headersLabel.Margin = new Padding(1, 0, 1, 0);
            headersLabel.Name = "headersLabel";
            headersLabel.Size = new Size(53, 15);
            headersLabel.TabIndex = 4;
            headersLabel.Text = "&Headers:";
            // 
            // headersComboBox
            // 
            headersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            headersComboBox.FormattingEnabled = true;
            headersComboBox.Location = new Point(153, 212);
            headersComboBox.Margin = new Padding(1, 2, 1, 2);
            headersComboBox.Name = "headersComboBox";
            headersComboBox.Size = new Size(234, 23);
            headersComboBox.TabIndex = 5;
            // 
            // removeHeaderButton
            // 
            removeHeaderButton.Enabled = false;
            removeHeaderButton.Image = Resources.removeIcon;
            removeHeaderButton.Location = new Point(419, 210);
            removeHeaderButton.Margin = new Padding(4, 3, 4, 3);
            removeHeaderButton.Name = "removeHeaderButton";
            removeHeaderButton.Size = new Size(28, 28);
            removeHeaderButton.TabIndex = 7;
            removeHeaderButton.UseVisualStyleBackColor = true;
            removeHeaderButton.Click += RemoveHeaderButton_Click;
            // 
            // addHeaderButton
            // 
            addHeaderButton.Image = Resources.addIcon;
            addHeaderButton.Location = new Point(391, 210);
            addHeaderButton.Margin = new Padding(4, 3, 4, 3);
            addHeaderButton.Name = "addHeaderButton";
            addHeaderButton.Size = new Size(28, 28);
            addHeaderButton.TabIndex = 6;
            addHeaderButton.UseVisualStyleBackColor = true;
            addHeaderButton.Click += AddHeaderButton_Click;
            // 
            // editHeaderButton
            // 
            editHeaderButton.Enabled = false;
            editHeaderButton.Image = Resources.cm_ico_16x16_edit;
            editHeaderButton.Location = new Point(448, 210);
            editHeaderButton.Margin = new Padding(4, 3, 4, 3);
            editHeaderButton.Name = "editHeaderButton";
            editHeaderButton.Size = new Size(28, 28);
            editHeaderButton.TabIndex = 8;
            editHeaderButton.UseVisualStyleBackColor = true;
            editHeaderButton.Click += EditHeaderButton_Click;
            // 
            // _helpLabel
            // 
            _helpLabel.AutoSize = true;
            _helpLabel.Image = Resources.cmd_help_info_icon;
            _helpLabel.Location = new Point(484, 338);
            _helpLabel.Margin = new Padding(0);
            _helpLabel.Name = "_helpLabel";
            _helpLabel.Padding = new Padding(8, 3, 8, 3);
            _helpLabel.Size = new Size(16, 21);
            _helpLabel.TabIndex = 14;
            _helpLabel.Click += HelpLabel_Click;
            // 
            // DynamicUrlEditor
            // 
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_helpLabel);
            Controls.Add(editHeaderButton);
            Controls.Add(removeHeaderButton);
            Controls.Add(addHeaderButton);
            Controls.Add(headersLabel);
            Controls.Add(headersComboBox);
            Controls.Add(deploymentBehaviorVariableTextBox);
            Controls.Add(deploymentBehaviorVariableLabel);
            Controls.Add(dataRadioButton);
            Controls.Add(queryRadioButton);
            Controls.Add(queryOrDataPanel);
            Controls.Add(topPanel);
            Controls.Add(bottomPanel);
            Controls.Add(deploymentBehaviorLabel);
            Controls.Add(deploymentBehaviorComboBox);
            Margin = new Padding(1, 2, 1, 2);
            Name = "DynamicUrlEditor";
            Size = new Size(518, 397);
            bottomPanel.ResumeLayout(false);
            bottomPanel.PerformLayout();
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            queryOrDataPanel.ResumeLayout(false);
            queryOrDataPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Pairs a request method with the label shown through DisplayMember "Description".
        /// </summary>
        private class UrlMethodItem
        {
            public UrlMethodItem(DynamicUrl.RequestMethod requestMethod, string description)
            {
                Method = requestMethod;
                Description = description;
            }

            public DynamicUrl.RequestMethod Method { get; }

            public string Description { get; }

            /// <summary>
            /// Only WebDAV counts as obsolete; it is listed only when a loaded URL already uses it.
            /// </summary>
            public bool IsObsolete
            {
                get
                {
                    return Method == DynamicUrl.RequestMethod.WebDAV;
                }
            }

            /// <summary>
            /// Get and Post stay listed even when AllowAllMethods is false.
            /// </summary>
            public bool IsAlwaysAvailable
            {
                get
                {
                    return Method == DynamicUrl.RequestMethod.Get || Method == DynamicUrl.RequestMethod.Post;
                }
            }
        }
    }
}
