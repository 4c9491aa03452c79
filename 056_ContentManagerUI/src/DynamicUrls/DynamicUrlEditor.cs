/*
 * A Windows Forms user control that edits a DynamicUrl: its path, request method, credentials,
 * query pairs or raw upload data, headers and deployment behavior. The DynamicUrl property
 * connects the control to the model in both directions. Its setter fills the controls from a
 * model, and its getter builds a new DynamicUrl from the controls' current state on every read.
 * The method combo box is bound to a list filtered from a static catalogue. A flag keeps the
 * selection handler from running while code sets the selection, and _method holds the last
 * accepted method so that a cancelled SQL dialog can be rolled back. StateChanged is raised on
 * path edits, query-control changes, method-property dialogs and non-null DynamicUrl assignments,
 * so hosts can re-read IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.DataFormats;
using ContentManager.UI.Forms.DynamicUrls;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared;
using ZalvaTro.Download.Context;
using ContentManager.Util;
using System.ComponentModel;
using ContentManager.UI.Properties;

namespace ContentManager.UI.DynamicUrls
{
    public class DynamicUrlEditor : UserControl, IDynamicUrlEditor
    {
        /// <summary>
        /// Catalogue of every method in display order. Get and Post are always offered. The others
        /// appear only when AllowAllMethods is true, and Exchange appears only when a loaded URL
        /// already uses it.
        /// </summary>
        private static readonly List<UrlMethodItem> _allMethodItems = new List<UrlMethodItem>
        {
            new UrlMethodItem(DynamicUrl.RequestMethod.Get,   "Get"),
            new UrlMethodItem(DynamicUrl.RequestMethod.Post,  "Post"),
            new UrlMethodItem(DynamicUrl.RequestMethod.Exchange,  "Exchange (unsupported)"),
            new UrlMethodItem(DynamicUrl.RequestMethod.Sql,   "SQL..."),
            new UrlMethodItem(DynamicUrl.RequestMethod.Udp,   "UDP")
        };

        /// <summary>
        /// Data source of methodComboBox. It is rebuilt in place (cleared and refilled) rather than
        /// replaced, so the binding stays attached.
        /// </summary>
        private readonly BindingList<UrlMethodItem> _methodItems = new BindingList<UrlMethodItem>();
        /// <summary>
        /// Last method accepted by the user or set by code. MethodComboBox_SelectedIndexChanged
        /// reads it before overwriting it, so that it can restore the previous choice.
        /// </summary>
        private DynamicUrl.RequestMethod _method;
        /// <summary>
        /// SQL settings have no text boxes. They live in these two fields, are filled by the
        /// DynamicUrl setter or by an OK from the SQL properties dialog, and are copied back out by
        /// the getter.
        /// </summary>
        private string _connectionString;
        private string _commandText;
        /// <summary>
        /// While true, MethodComboBox_SelectedIndexChanged returns at once. This stops code-driven
        /// selections from opening the SQL dialog or rewriting the path.
        /// </summary>
        private bool _isProgrammaticallySettingMethodComboBox;
        private bool _canUpload = true;
        private bool _showZalvatroDriveUploadOption = false;
        private bool _allowAllMethods = true;
        private bool _useValidation = true;
        private bool _isReadOnly;
        private string _fileDialogFilter = string.Empty;
        private bool _canChangeDeploymentBehavior = true;
        /// <summary>
        /// Set only when the upload dialog closes with OK; otherwise it keeps its earlier value,
        /// initially null.
        /// </summary>
        private string _uploadedFilePath;
        /// <summary>
        /// Shown in a message box when the help icon next to the deployment behavior controls is
        /// clicked.
        /// </summary>
        private readonly string _helpText = "Copy from deployment server – Content Manager downloads content from source and copies it to the deployment server or directly to the player if deployment server is not being used. The player then downloads the content from the deployment server and stores it locally for playback. Any changes in content will require user to deploy again." + Environment.NewLine + Environment.NewLine + "Download from network location at deployment – Content Manager will include content location information in the deployment file. The player will download content directly from the source location while it receives the new deployment information. The player will store content in a cache folder for playback and check for new updates at the defined update interval." + Environment.NewLine + Environment.NewLine + "Download from the network location at runtime – Content Manager will include content location information in the deployment file. The player will download content directly from the source location only when it is first scheduled for playback. The player will store content in a cache folder for playback and check for new updates at the defined update interval." + Environment.NewLine + Environment.NewLine + "Use network location – Content Manager will include content location information in the deployment file. The player will download content directly from the source location and will hold in memory for playback. The player checks sources for updated content at defined update interval. If player is restarted this content is not retained on the device." + Environment.NewLine + Environment.NewLine + "Use network location, no cache - Content Manager will include content location information in the deployment file. The player will download content directly from the source location and will not store this content on the device or in memory. A call to the source location is made for each playback using this method.";
        private IEnumerable<string> _validExtensions;

        /// <summary>
        /// The order of these entries is the index contract used by GetSelectedBehavior and
        /// SetSelectedDeploymentBehavior. Reordering them without changing both switches would map
        /// the descriptions to the wrong behaviors.
        /// </summary>
        private static readonly string[] DeploymentBehaviorDescriptions =
        {
            "Copy from deployment server",
            "Download from network location at runtime",
            "Download from network location at deployment",
            "Use network location",
            "Use network location, no cache"
        };

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label pathLabel;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Label methodLabel;
        private System.Windows.Forms.ComboBox methodComboBox;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label deploymentBehaviorLabel;
        private System.Windows.Forms.ComboBox deploymentBehaviorComboBox;
        private System.Windows.Forms.Button browseButton;
        private DynamicUrlQueryControl queryControl;
        private System.Windows.Forms.Panel bottomPanel;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Label domainLabel;
        private System.Windows.Forms.TextBox domainTextBox;
        private System.Windows.Forms.Button methodPropertiesButton;
        private System.Windows.Forms.Panel queryOrDataPanel;
        private System.Windows.Forms.RadioButton queryRadioButton;
        private System.Windows.Forms.RadioButton dataRadioButton;
        private System.Windows.Forms.TextBox dataTextBox;
        private System.Windows.Forms.Button _folderButton;
        private System.Windows.Forms.Button _uploadButton;
        private System.Windows.Forms.Label deploymentBehaviorVariableLabel;
        private System.Windows.Forms.TextBox deploymentBehaviorVariableTextBox;
        private System.Windows.Forms.Label headersLabel;
        private System.Windows.Forms.ComboBox headersComboBox;
        private System.Windows.Forms.Button removeHeaderButton;
        private System.Windows.Forms.Button addHeaderButton;
        private System.Windows.Forms.Button editHeaderButton;
        private System.Windows.Forms.Label _helpLabel;

        /// <summary>
        /// Each assignment re-applies the enabled and read-only states of all editing controls
        /// through UpdateControls.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                UpdateControls();
            }
        }

        /// <summary>
        /// Hides or shows the upload button, then reflows the path-row buttons and re-applies the
        /// enabled states.
        /// </summary>
        [DefaultValue(true)]
        public bool CanUpload
        {
            get { return _canUpload; }
            set
            {
                _uploadButton.Visible = value;
                _canUpload = value;
                CheckButtonLocations();
                UpdateControls();
            }
        }

        /// <summary>
        /// Only forwarded to the upload dialog when it is opened; it has no effect on this
        /// control's own layout.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowZalvatroDriveUploadOption
        {
            get { return _showZalvatroDriveUploadOption; }
            set { _showZalvatroDriveUploadOption = value; }
        }

        /// <summary>
        /// Derives every control's enabled or read-only state from IsReadOnly, CanUpload,
        /// CanChangeDeploymentBehavior and the context. It is re-run by the setters of those three
        /// properties.
        /// </summary>
        private void UpdateControls()
        {
            pathTextBox.ReadOnly = IsReadOnly;
            browseButton.Enabled = !IsReadOnly;
            _folderButton.Enabled = !IsReadOnly;
            // Example: with IsReadOnly and CanUpload both true, the button is still enabled unless
            // the context's data helper reports impersonation. A null context or data helper
            // counts as not impersonating.
            _uploadButton.Enabled = (!IsReadOnly || CanUpload) && (Context == null || Context.DataHelper == null || !Context.DataHelper.IsImpersonating);

            methodComboBox.Enabled = !IsReadOnly;
            queryRadioButton.Enabled = !IsReadOnly;
            dataRadioButton.Enabled = !IsReadOnly;
            queryControl.Enabled = !IsReadOnly;
            dataTextBox.ReadOnly = IsReadOnly;
            usernameTextBox.ReadOnly = IsReadOnly;
            passwordTextBox.ReadOnly = IsReadOnly;
            domainTextBox.ReadOnly = IsReadOnly;

            // Deployment behavior stays editable in read-only mode when
            // CanChangeDeploymentBehavior is true, so a read-only URL can still have its behavior
            // changed.
            deploymentBehaviorComboBox.Enabled = !IsReadOnly || CanChangeDeploymentBehavior;
            deploymentBehaviorVariableTextBox.ReadOnly = IsReadOnly && !CanChangeDeploymentBehavior;
            addHeaderButton.Enabled = !IsReadOnly;
            // The header buttons are only switched off here. Switching them back on is left to the
            // header click handlers and the DynamicUrl setter, which base it on whether any
            // headers exist.
            if (removeHeaderButton.Enabled && IsReadOnly)
            {
                removeHeaderButton.Enabled = false;
                editHeaderButton.Enabled = false;
            }
        }

        [DefaultValue(true)]
        public virtual bool CanChangeDeploymentBehavior
        {
            get { return _canChangeDeploymentBehavior; }
            set
            {
                _canChangeDeploymentBehavior = value;
                UpdateControls();
            }
        }

        /// <summary>
        /// Rebuilding the list also resets the selection to the first method. Set this before
        /// assigning DynamicUrl, or the loaded method is replaced by Get.
        /// </summary>
        [DefaultValue(true)]
        public virtual bool AllowAllMethods
        {
            get { return _allowAllMethods; }
            set
            {
                _allowAllMethods = value;
                InitializeMethodComboBox();
            }
        }

        /// <summary>
        /// Changing visibility re-runs CheckButtonLocations, so the browse button and the path box
        /// shift to fill or free the slot.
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
        /// Parameterless form for the designer. The context stays null, which UpdateControls treats
        /// as not impersonating.
        /// </summary>
        public DynamicUrlEditor()
            : this(null)
        {
        }

        /// <summary>
        /// Order matters here. InitializeComponent must create the controls before the combo boxes
        /// are filled. The method combo box is filled under the programmatic flag, so no SQL dialog
        /// opens during construction. The final call shows the query editor, because the designer
        /// checks the Query radio button.
        /// </summary>
        public DynamicUrlEditor(IPlayerContext context)
        {
            InitializeComponent();

            InitializeMethodComboBox();
            InitializeDeploymentBehaviorComboBox();

            Context = context;

            queryControl.StateChanged += QueryControl_StateChanged;

            methodPropertiesButton.Click += MethodPropertiesButton_Click;
            CheckMethodPropertiesButton();

            CheckSelectedRadioButton();
        }

        public IPlayerContext Context { get; set; }

        /// <summary>
        /// Maps between the combo box selection and a RequestMethod. The getter reads the bound
        /// UrlMethodItem. The setter selects the matching item and also records it in _method.
        /// </summary>
        private DynamicUrl.RequestMethod SelectedRequestMethod
        {
            get
            {
                // Monitor locks are re-entrant, so SelectFirstMethod can read this property while
                // already holding the same lock on methodComboBox.
                lock (methodComboBox)
                {
                  return ((UrlMethodItem)methodComboBox.SelectedItem).Method;
                }
            }
            set
            {
                lock (methodComboBox)
                {
                    // If the method is not in the current list, for example Exchange, which is
                    // normally filtered out, the list is rebuilt so that it includes that method's
                    // item.
                    UrlMethodItem methodItem = _methodItems.FirstOrDefault(x => x.Method == value) ?? EnsureMethodItemInList(value);
                    methodComboBox.SelectedItem = methodItem;

                    _method = value;
                }

                // Runs outside the lock; it only toggles the SQL properties button for the method
                // just selected.
                CheckMethodPropertiesButton();
            }
        }

        /// <summary>
        /// Rebuilds _methodItems with the same filter as InitializeMethodComboBox, except that
        /// Exchange is kept when it is the requested method. Example: with AllowAllMethods true and
        /// Exchange requested, the list becomes Get, Post, Exchange, SQL..., UDP and the Exchange
        /// item is returned. If no catalogue entry matches, the Get item is returned.
        /// </summary>
        private UrlMethodItem EnsureMethodItemInList(DynamicUrl.RequestMethod selectedMethod)
        {
            UrlMethodItem selectedItem = _allMethodItems[0];

            _methodItems.Clear();
            
            foreach (var methodItem in _allMethodItems)
            {
                if (methodItem.IsAlwaysAvailable || (AllowAllMethods && !(methodItem.IsObsolete && selectedMethod != methodItem.Method)))
                {
                    _methodItems.Add(methodItem);
                }

                if (methodItem.Method == selectedMethod)
                {
                    selectedItem = methodItem;
                }
            }

            return selectedItem;
        }

        /// <summary>
        /// Fills the bound list with the always-available methods, plus every non-obsolete method
        /// when AllowAllMethods is true, then selects the first one. The flag keeps the change
        /// handler from reacting to this rebinding.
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

        /// <summary>
        /// The guard avoids setting an index on an empty list, which would throw.
        /// </summary>
        private void SelectFirstDeploymentBehavior()
        {
            if (deploymentBehaviorComboBox.Items.Count > 0)
            {
                deploymentBehaviorComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Index 0 is always Get, because Get is first in the catalogue and always available.
        /// _method is synced afterwards so that a later rollback has the right starting value.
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
        /// BeginUpdate and EndUpdate suppress repainting while the fixed descriptions are re-added;
        /// the first behavior is then preselected.
        /// </summary>
        private void InitializeDeploymentBehaviorComboBox()
        {
            deploymentBehaviorComboBox.BeginUpdate();
            deploymentBehaviorComboBox.Items.Clear();

            foreach (string description in DeploymentBehaviorDescriptions)
            {
                deploymentBehaviorComboBox.Items.Add(description);
            }

            SelectFirstDeploymentBehavior();
            deploymentBehaviorComboBox.EndUpdate();
        }

        /// <summary>
        /// Only hides the controls. The getter still reads the combo box, so a hidden editor keeps
        /// reporting whichever behavior is selected, by default the first.
        /// </summary>
        public void HideDeploymentBehavior()
        {
            deploymentBehaviorLabel.Visible = deploymentBehaviorComboBox.Visible = deploymentBehaviorVariableLabel.Visible = deploymentBehaviorVariableTextBox.Visible = _helpLabel.Visible = false;
        }

        /// <summary>
        /// The getter allocates a new DynamicUrl from the current control values on each read, and
        /// callers such as TestUrl take that snapshot. The setter loads a model into the controls;
        /// for null it resets only part of them.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl DynamicUrl
        {
            get
            {
                var dynamicUrl = new DynamicUrl(pathTextBox.Text)
                {
                    Method = SelectedRequestMethod,
                    Domain = domainTextBox.Text,
                    ConnectionString = _connectionString,
                    CommandText = _commandText,
                    Username = usernameTextBox.Text,
                    Password = passwordTextBox.Text
                };

                // In Data mode the query pairs are ignored, and in Query mode the data text is
                // ignored.
                if (dataRadioButton.Checked)
                {
                    string data = dataTextBox.Text;
                    // The stored data is shown after passing through
                    // UiUtil.TextForMultilineTextBox, whose output may differ from the stored
                    // string. If the box still holds exactly that display text, the original
                    // stored string is returned unchanged. With nothing loaded, OriginalUIDataText
                    // is null, so any text, including an empty one, counts as changed.
                    bool changed = data != this.OriginalUIDataText;

                    dynamicUrl.UseUploadData = true;
                    dynamicUrl.UploadData = changed ? dataTextBox.Text : OriginalDataText;
                }
                else
                {
                    dynamicUrl.UseUploadData = false;
                    // Keys are copied in enumeration order. On a repeated key the first definition
                    // is kept and the later one is logged as a warning.
                    foreach (string key in queryControl.QueryPairs.Keys)
                    {
                        DynamicUrlValue value = queryControl.QueryPairs[key];
                        if (dynamicUrl.Query.ContainsKey(key))
                        {
                            global::Logging.Logger.Warn("Query is invalid. Parameter \"" + key + "\" is already defined in query set. Ignoring subsequent definitions, including \"" + key + "=" + value + "\".");
                        }
                        else
                        {
                            dynamicUrl.Query.Add(key, value);   
                        }
                    }
                }

                dynamicUrl.Behavior = GetSelectedBehavior();
                dynamicUrl.DeploymentBehaviorVariableName = deploymentBehaviorVariableTextBox.Text;
                // Header items are KeyValuePair<string, string> values. Assigning through the
                // indexer means a key added twice keeps the value of the later item.
                var headers = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> header in headersComboBox.Items)
                {
                    headers[header.Key] = header.Value;
                }
                dynamicUrl.Headers = headers;

                return dynamicUrl;
            }
            set
            {
                // Fields are loaded before the method is selected, so the path box already holds
                // value.Path when the method selection changes.
                if (value != null)
                {
                    pathTextBox.Text = value.Path;
                    _connectionString = value.ConnectionString;
                    _commandText = value.CommandText;
                    usernameTextBox.Text = value.Username;
                    // The password box shows the clear text. The getter later passes that text
                    // back as Password.
                    passwordTextBox.Text = value.GetPasswordAsClearText();
                    SetSelectedDeploymentBehavior(value.Behavior);
                    deploymentBehaviorVariableTextBox.Text = value.DeploymentBehaviorVariableName;
                    domainTextBox.Text = value.Domain;

                    if (value.UseUploadData)
                    {
                        dataRadioButton.Checked = true;
                    }
                    else
                    {
                        queryRadioButton.Checked = true;
                    }
                    // Called explicitly because CheckedChanged does not fire when the radio state
                    // is already the requested one, which would leave stale visibility.
                    CheckSelectedRadioButton();
                    queryControl.QueryPairs = value.Query;

                    // The original texts are updated only when upload data exists. Otherwise
                    // values from an earlier load stay in place for the getter's comparison.
                    if (value.UploadData != null)
                    {
                        string text = value.UploadData;
                        dataTextBox.Text = UiUtil.TextForMultilineTextBox(text);
                        OriginalDataText = value.UploadData;
                        OriginalUIDataText = dataTextBox.Text;
                    }

                    // Loading a SQL URL must not open the SQL dialog or overwrite the path just
                    // loaded, so the change handler is muted around the selection.
                    _isProgrammaticallySettingMethodComboBox = true;
                    SelectedRequestMethod = value.Method;
                    _isProgrammaticallySettingMethodComboBox = false;

                    // The list is cleared first, so setting DynamicUrl again shows only the new
                    // headers.
                    headersComboBox.Items.Clear();
                    removeHeaderButton.Enabled = false;
                    editHeaderButton.Enabled = false;
                    foreach (var header in value.Headers)
                    {
                        headersComboBox.Items.Add(header);
                    }

                    if (headersComboBox.Items.Count > 0)
                    {
                        headersComboBox.SelectedIndex = 0;
                        removeHeaderButton.Enabled = true;
                        editHeaderButton.Enabled = true;
                    }

                    // Tells the host that a whole new model is loaded, so that it can re-check
                    // IsValid.
                    OnStateChanged(EventArgs.Empty);
                }
                else
                {
                    // Resets path, method, credentials, behavior and query pairs. Domain, headers,
                    // upload data and the SQL fields keep their previous values.
                    pathTextBox.Text = string.Empty;
                    _isProgrammaticallySettingMethodComboBox = true;
                    SelectFirstMethod();
                    _isProgrammaticallySettingMethodComboBox = false;
                    usernameTextBox.Text = string.Empty;
                    passwordTextBox.Text = string.Empty;
                    SelectFirstDeploymentBehavior();
                    queryControl.QueryPairs = null;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UploadedFilePath
        {
            get { return _uploadedFilePath; }
        }

        /// <summary>
        /// Forwards the query editor's changes so that hosts see them through this control's
        /// StateChanged.
        /// </summary>
        private void QueryControl_StateChanged(object sender, EventArgs e)
        {
            OnStateChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Button positions are recomputed once the control is loaded, since the property setters
        /// may run before layout.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _folderButton.Visible = ShowFolderButton;
            CheckButtonLocations();
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// Copies the delegate to a local, so an unsubscribe between the null check and the call
        /// cannot turn it null.
        /// </summary>
        protected virtual void OnStateChanged(EventArgs e)
        {
            var handler = StateChanged;
            if(handler!= null)
                handler(this, e);
        }

        public bool UseValidation
        {
            get { return _useValidation; }
            set
            {
                _useValidation = value;
            }
        }

        /// <summary>
        /// By precedence this reads: validation off, or ((SQL or non-empty path) and query control
        /// valid). Example: SQL with an empty path and a valid query is valid; Get with an empty
        /// path is not. The query control is consulted even in Data mode.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            get
            {
                return !UseValidation
                       ||
                       (
                           SelectedRequestMethod == DynamicUrl.RequestMethod.Sql ||
                           !string.IsNullOrEmpty(pathTextBox.Text)
                       )
                       && queryControl.IsValid;
            }
        }

        private void PathTextBox_TextChanged(object sender, EventArgs e)
        {
            OnStateChanged(EventArgs.Empty);
        }

        public string FileDialogFilter
        {
            get { return _fileDialogFilter; }
            set { _fileDialogFilter = value; }
        }

        public IEnumerable<string> ValidExtensions
        {
            get { return _validExtensions; }
            set { _validExtensions = value; }
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            BrowsePath();
        }

        /// <summary>
        /// Opens a single-file picker that uses FileDialogFilter when one is set. It starts from
        /// the current path if IO.IsPathValid accepts it, and writes the chosen file back only on
        /// OK.
        /// </summary>
        private void BrowsePath()
        {
            using (var dialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Title = "Select File"
            })
            {
                if (!string.IsNullOrEmpty(FileDialogFilter))
                {
                    dialog.Filter = FileDialogFilter;
                }

                if (IO.IsPathValid(pathTextBox.Text))
                {
                    dialog.FileName = pathTextBox.Text;                    
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    pathTextBox.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Only a switch to SQL needs confirmation, through its properties dialog. Any other method
        /// is accepted at once.
        /// </summary>
        private void MethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isProgrammaticallySettingMethodComboBox)
            {
                return;
            }

            // _method still holds the previous choice here because it is only updated once a
            // selection has been handled. This is what allows a cancelled change to be rolled
            // back.
            DynamicUrl.RequestMethod oldMethod = _method;
            DynamicUrl.RequestMethod newMethod = SelectedRequestMethod;
            bool changeAccepted;

            if (newMethod == DynamicUrl.RequestMethod.Sql)
            {
                changeAccepted = ShowMethodPropertiesDialog(newMethod) == DialogResult.OK;
            }
            else
            {
                changeAccepted = true;
            }

            // Set before the rollback so that both paths leave _method consistent. On rollback the
            // setter then rewrites it to oldMethod.
            _method = newMethod;

            // Rollback if changed is cancelled
            if (!changeAccepted)
            {
                // Reselecting the old item raises this handler again. The nested run sees a
                // non-SQL method, so it accepts without a second dialog.
                SelectedRequestMethod = oldMethod;
            }

            // Replaces the path text with the string form of a URL built from the current
            // controls. This also raises StateChanged through PathTextBox_TextChanged.
            pathTextBox.Text = DynamicUrl.ToString();
            CheckMethodPropertiesButton();
        }

        /// <summary>
        /// Only SQL has a properties dialog; other methods report OK straight away. The SQL fields
        /// change only when the dialog returns OK, but StateChanged is raised in either case.
        /// </summary>
        private DialogResult ShowMethodPropertiesDialog(DynamicUrl.RequestMethod method)
        {
            DialogResult result;

            if (method == DynamicUrl.RequestMethod.Sql)
            {
                using (var dialog = new SqlDataFormatPropertiesDialog()
                {
                    ConnectionString = _connectionString,
                    CommandText = _commandText
                })
                {
                    result = dialog.ShowDialog();
                    if (dialog.DialogResult == DialogResult.OK)
                    {
                        _connectionString = dialog.ConnectionString;
                        _commandText = dialog.CommandText;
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
        /// The properties button is usable only while SQL is selected, since no other method has a
        /// dialog.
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
        /// Shows either the query editor or the data box; if neither radio button is checked, both
        /// are hidden.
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
        /// Lays the path-row buttons out right to left from the upload button's Left, with 1-pixel
        /// gaps, then stretches the path box up to the browse button. Example with designer values
        /// (upload at 381, width 27): both visible gives folder 353, browse 325 and path width
        /// 325-62-1=262; neither visible moves browse to 381, giving path width 318.
        /// </summary>
        private void CheckButtonLocations()
        {
            if (!_folderButton.Visible && !_uploadButton.Visible)
                browseButton.Left = _uploadButton.Left;
            else if (_folderButton.Visible && _uploadButton.Visible)
            {
                _folderButton.Left = _uploadButton.Left - _folderButton.Width - 1;
                browseButton.Left = _folderButton.Left - browseButton.Width - 1;
            }
            else
            {
                if (_folderButton.Visible)
                {
                    browseButton.Left = _uploadButton.Left - browseButton.Width - 1;
                    _folderButton.Left = _uploadButton.Left;
                }
                else
                    browseButton.Left = _uploadButton.Left - browseButton.Width - 1;
            }

            pathTextBox.Width = browseButton.Left - pathTextBox.Left - 1;
        }

        /// <summary>
        /// The current path is used as the starting folder only when IO.IsPathValid accepts it; the
        /// path is replaced only when the helper reports a selection.
        /// </summary>
        private void FolderButton_Click(object sender, EventArgs e)
        {
            string title = "Select folder to retrieve resources from.";
            string initalPath = IO.IsPathValid(pathTextBox.Text) ? pathTextBox.Text : null;
            string selectedPath;
            if (DialogHelper.ShowFolderBrowserDialog(title, true, initalPath, this, out selectedPath))
                pathTextBox.Text = selectedPath;
        }

        /// <summary>
        /// Passes the test dialog a snapshot of the current URL; edits made in the dialog do not
        /// flow back here.
        /// </summary>
        public void TestUrl()
        {
            using (var form = new TestDynamicUrlDialog(Context) { DynamicUrl = DynamicUrl })
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The dialog receives a snapshot of the current URL. On OK the uploaded path comes from
        /// the dialog or, failing that, from the current URL when it is a file. The result then
        /// replaces the whole editor state through the DynamicUrl setter, including headers.
        /// </summary>
        private void UploadButton_Click(object sender, EventArgs e)
        {
            using (var form = new UploadDialog
            {
                Context = Context,
                FileDialogFilter = FileDialogFilter,
                ValidExtensions = ValidExtensions,
                DeploymentBehavior = DynamicUrl.DeploymentBehavior,
                OriginalResourceLocation = DynamicUrl,
                IsReadOnly = IsReadOnly,
                ShowZalvatroDriveOption = ShowZalvatroDriveUploadOption
            })
            {
                if (DialogResult.OK == form.ShowDialog(this))
                {
                    if (!string.IsNullOrWhiteSpace(form.UploadedFilePath))
                    {
                        _uploadedFilePath = form.UploadedFilePath;
                    }
                    else if (!DynamicUrl.IsNullOrEmpty(DynamicUrl) && DynamicUrl.IsFile())
                    {
                        _uploadedFilePath = DynamicUrl.Path;
                    }
                    DynamicUrl = form.ResourceLocation;
                }
            }
        }

        private void DataTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            UiUtil.TextBoxSelectAllText(sender as TextBox, e);
        }

        /// <summary>
        /// Duplicate keys can be added to the list. The getter resolves them by keeping the later
        /// item's value.
        /// </summary>
        private void AddHeaderButton_Click(object sender, EventArgs e)
        {
            using (var newHeaderDialog = new DynamicUrlHeaderDialog())
            {
                if (newHeaderDialog.ShowDialog(this) == DialogResult.OK)
                {
                    headersComboBox.Items.Add(newHeaderDialog.PairValue);
                    headersComboBox.SelectedItem = newHeaderDialog.PairValue;
                    removeHeaderButton.Enabled = true;
                    editHeaderButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Selects the item before the removed one, or the new first item. Example: removing index
        /// 2 of 3 selects index 1; removing index 0 selects the item that moved into slot 0. Relies
        /// on the button being disabled when nothing is selectable.
        /// </summary>
        private void RemoveHeaderButton_Click(object sender, EventArgs e)
        {
            int selectedIndex = headersComboBox.SelectedIndex;
            headersComboBox.Items.RemoveAt(headersComboBox.SelectedIndex);
            if (headersComboBox.Items.Count > 0)
            {
                headersComboBox.SelectedIndex = selectedIndex > 0 ? selectedIndex - 1 : 0;
            }

            removeHeaderButton.Enabled = headersComboBox.Items.Count > 0;
            editHeaderButton.Enabled = removeHeaderButton.Enabled;
        }

        /// <summary>
        /// Replaces the pair at the same index by removing and inserting it, so the header order
        /// seen by the getter is kept.
        /// </summary>
        private void EditHeaderButton_Click(object sender, EventArgs e)
        {
            if (headersComboBox.SelectedItem != null)
            {
                using (var editHeaderDialog = new DynamicUrlHeaderDialog
                {
                    Text = "Edit Header"
                })
                {
                    int selectedIndex = headersComboBox.SelectedIndex;
                    editHeaderDialog.PairValue = (KeyValuePair<string, string>) headersComboBox.SelectedItem;
                    if (editHeaderDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        headersComboBox.Items.RemoveAt(selectedIndex);
                        headersComboBox.Items.Insert(selectedIndex, editHeaderDialog.PairValue);
                        headersComboBox.SelectedItem = editHeaderDialog.PairValue;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the combo index to a behavior in DeploymentBehaviorDescriptions order. An empty
        /// list, or an index of -1 with no selection, falls back to CopyFromSource.
        /// </summary>
        private DynamicUrlBehavior GetSelectedBehavior()
        {
            DynamicUrlBehavior selectedBehavior = DynamicUrlBehavior.CopyFromSource;

            if (deploymentBehaviorComboBox.Items.Count > 0)
            {
                switch (deploymentBehaviorComboBox.SelectedIndex)
                {
                    case 0:
                        selectedBehavior = DynamicUrlBehavior.CopyFromSource;
                        break;
                    case 1:
                        selectedBehavior = DynamicUrlBehavior.UseUrlAtRuntime;
                        break;
                    case 2:
                        selectedBehavior = DynamicUrlBehavior.UseUrlAtDeployCache;
                        break;
                    case 3:
                        selectedBehavior = DynamicUrlBehavior.UseUrlInMemory;
                        break;
                    case 4:
                        selectedBehavior = DynamicUrlBehavior.UseUrlInMemoryNoCache;
                        break;
                }
            }

            return selectedBehavior;
        }

        /// <summary>
        /// The inverse of GetSelectedBehavior. A behavior not listed in the switch selects index 0,
        /// the first description.
        /// </summary>
        private void SetSelectedDeploymentBehavior(DynamicUrlBehavior deploymentBehavior)
        {
            int ind = 0;
            switch (deploymentBehavior)
            {
                case DynamicUrlBehavior.CopyFromSource:
                    ind = 0;
                    break;
                case DynamicUrlBehavior.UseUrlAtRuntime:
                    ind = 1;
                    break;
                case DynamicUrlBehavior.UseUrlAtDeployCache:
                    ind = 2;
                    break;
                case DynamicUrlBehavior.UseUrlInMemory:
                    ind = 3;
                    break;
                case DynamicUrlBehavior.UseUrlInMemoryNoCache:
                    ind = 4;
                    break;
            }

            if (deploymentBehaviorComboBox.Items.Count >= ind)
                deploymentBehaviorComboBox.SelectedIndex = ind;
        }

        private void HelpLabel_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, _helpText, "Deployment Options");
        }

        /// <summary>
        /// The stored upload data as loaded, returned by the getter when the user has not edited
        /// the displayed text.
        /// </summary>
        private string OriginalDataText { get; set; }

        /// <summary>
        /// The display form of the loaded upload data, used to detect whether the user edited the
        /// data box.
        /// </summary>
        private string OriginalUIDataText { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires the events for path, method, browse, folder, upload, radio
        /// buttons, headers and help; the properties button's Click is wired in the constructor
        /// instead. Defaults: Query checked, folder button hidden, header remove and edit disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.pathLabel = new System.Windows.Forms.Label();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.methodLabel = new System.Windows.Forms.Label();
            this.methodComboBox = new System.Windows.Forms.ComboBox();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.deploymentBehaviorLabel = new System.Windows.Forms.Label();
            this.deploymentBehaviorComboBox = new System.Windows.Forms.ComboBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.domainLabel = new System.Windows.Forms.Label();
            this.domainTextBox = new System.Windows.Forms.TextBox();
            this.topPanel = new System.Windows.Forms.Panel();
            this._uploadButton = new System.Windows.Forms.Button();
            this._folderButton = new System.Windows.Forms.Button();
            this.methodPropertiesButton = new System.Windows.Forms.Button();
            this.queryOrDataPanel = new System.Windows.Forms.Panel();
            this.dataTextBox = new System.Windows.Forms.TextBox();
            this.queryControl = new DynamicUrlQueryControl();
            this.queryRadioButton = new System.Windows.Forms.RadioButton();
            this.dataRadioButton = new System.Windows.Forms.RadioButton();
            this.deploymentBehaviorVariableLabel = new System.Windows.Forms.Label();
            this.deploymentBehaviorVariableTextBox = new System.Windows.Forms.TextBox();
            this.headersLabel = new System.Windows.Forms.Label();
            this.headersComboBox = new System.Windows.Forms.ComboBox();
            this.removeHeaderButton = new System.Windows.Forms.Button();
            this.addHeaderButton = new System.Windows.Forms.Button();
            this.editHeaderButton = new System.Windows.Forms.Button();
            this._helpLabel = new System.Windows.Forms.Label();
            this.bottomPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.queryOrDataPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pathLabel
            // 
            this.pathLabel.AutoSize = true;
            this.pathLabel.Location = new System.Drawing.Point(2, 5);
            this.pathLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.pathLabel.Name = "pathLabel";
            this.pathLabel.Size = new System.Drawing.Size(32, 13);
            this.pathLabel.TabIndex = 0;
            this.pathLabel.Text = "&Path:";
            // 
            // pathTextBox
            // 
            this.pathTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pathTextBox.Location = new System.Drawing.Point(62, 2);
            this.pathTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.pathTextBox.Name = "pathTextBox";
            this.pathTextBox.Size = new System.Drawing.Size(259, 20);
            this.pathTextBox.TabIndex = 1;
            this.pathTextBox.TextChanged += new System.EventHandler(this.PathTextBox_TextChanged);
            // 
            // methodLabel
            // 
            this.methodLabel.AutoSize = true;
            this.methodLabel.Location = new System.Drawing.Point(2, 28);
            this.methodLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.methodLabel.Name = "methodLabel";
            this.methodLabel.Size = new System.Drawing.Size(46, 13);
            this.methodLabel.TabIndex = 5;
            this.methodLabel.Text = "&Method:";
            // 
            // methodComboBox
            // 
            this.methodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.methodComboBox.FormattingEnabled = true;
            this.methodComboBox.Location = new System.Drawing.Point(62, 25);
            this.methodComboBox.Margin = new System.Windows.Forms.Padding(2);
            this.methodComboBox.Name = "methodComboBox";
            this.methodComboBox.Size = new System.Drawing.Size(139, 21);
            this.methodComboBox.TabIndex = 6;
            this.methodComboBox.SelectedIndexChanged += new System.EventHandler(this.MethodComboBox_SelectedIndexChanged);
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new System.Drawing.Point(2, 5);
            this.usernameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new System.Drawing.Size(61, 13);
            this.usernameLabel.TabIndex = 0;
            this.usernameLabel.Text = "&User name:";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new System.Drawing.Point(126, 2);
            this.usernameTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new System.Drawing.Size(275, 20);
            this.usernameTextBox.TabIndex = 1;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(2, 31);
            this.passwordLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 2;
            this.passwordLabel.Text = "Pa&ssword:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(126, 28);
            this.passwordTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(275, 20);
            this.passwordTextBox.TabIndex = 3;
            // 
            // deploymentBehaviorLabel
            // 
            this.deploymentBehaviorLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.deploymentBehaviorLabel.AutoSize = true;
            this.deploymentBehaviorLabel.Location = new System.Drawing.Point(7, 294);
            this.deploymentBehaviorLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.deploymentBehaviorLabel.Name = "deploymentBehaviorLabel";
            this.deploymentBehaviorLabel.Size = new System.Drawing.Size(110, 13);
            this.deploymentBehaviorLabel.TabIndex = 10;
            this.deploymentBehaviorLabel.Text = "&Deployment behavior:";
            // 
            // deploymentBehaviorComboBox
            // 
            this.deploymentBehaviorComboBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.deploymentBehaviorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deploymentBehaviorComboBox.FormattingEnabled = true;
            this.deploymentBehaviorComboBox.Location = new System.Drawing.Point(131, 291);
            this.deploymentBehaviorComboBox.Margin = new System.Windows.Forms.Padding(2);
            this.deploymentBehaviorComboBox.Name = "deploymentBehaviorComboBox";
            this.deploymentBehaviorComboBox.Size = new System.Drawing.Size(275, 21);
            this.deploymentBehaviorComboBox.TabIndex = 11;
            // 
            // browseButton
            // 
            this.browseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.browseButton.Location = new System.Drawing.Point(325, 2);
            this.browseButton.Margin = new System.Windows.Forms.Padding(2);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(27, 20);
            this.browseButton.TabIndex = 2;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // bottomPanel
            // 
            this.bottomPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.bottomPanel.Controls.Add(this.domainLabel);
            this.bottomPanel.Controls.Add(this.domainTextBox);
            this.bottomPanel.Controls.Add(this.usernameLabel);
            this.bottomPanel.Controls.Add(this.usernameTextBox);
            this.bottomPanel.Controls.Add(this.passwordTextBox);
            this.bottomPanel.Controls.Add(this.passwordLabel);
            this.bottomPanel.Location = new System.Drawing.Point(5, 209);
            this.bottomPanel.Margin = new System.Windows.Forms.Padding(2);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(403, 74);
            this.bottomPanel.TabIndex = 9;
            // 
            // domainLabel
            // 
            this.domainLabel.AutoSize = true;
            this.domainLabel.Location = new System.Drawing.Point(2, 57);
            this.domainLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.domainLabel.Name = "domainLabel";
            this.domainLabel.Size = new System.Drawing.Size(46, 13);
            this.domainLabel.TabIndex = 4;
            this.domainLabel.Text = "Domai&n:";
            // 
            // domainTextBox
            // 
            this.domainTextBox.Location = new System.Drawing.Point(126, 54);
            this.domainTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.domainTextBox.Name = "domainTextBox";
            this.domainTextBox.Size = new System.Drawing.Size(275, 20);
            this.domainTextBox.TabIndex = 5;
            // 
            // topPanel
            // 
            this.topPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.topPanel.Controls.Add(this._uploadButton);
            this.topPanel.Controls.Add(this._folderButton);
            this.topPanel.Controls.Add(this.methodPropertiesButton);
            this.topPanel.Controls.Add(this.pathTextBox);
            this.topPanel.Controls.Add(this.pathLabel);
            this.topPanel.Controls.Add(this.methodLabel);
            this.topPanel.Controls.Add(this.browseButton);
            this.topPanel.Controls.Add(this.methodComboBox);
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Margin = new System.Windows.Forms.Padding(2);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(408, 50);
            this.topPanel.TabIndex = 0;
            // 
            // _uploadButton
            // 
            this._uploadButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this._uploadButton.Image = Resources.Upload;
            this._uploadButton.Location = new System.Drawing.Point(381, 2);
            this._uploadButton.Margin = new System.Windows.Forms.Padding(2);
            this._uploadButton.Name = "_uploadButton";
            this._uploadButton.Size = new System.Drawing.Size(27, 20);
            this._uploadButton.TabIndex = 4;
            this._uploadButton.UseVisualStyleBackColor = true;
            this._uploadButton.Click += new System.EventHandler(this.UploadButton_Click);
            // 
            // _folderButton
            // 
            this._folderButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this._folderButton.Image = Resources.Folder;
            this._folderButton.Location = new System.Drawing.Point(353, 2);
            this._folderButton.Margin = new System.Windows.Forms.Padding(2);
            this._folderButton.Name = "_folderButton";
            this._folderButton.Size = new System.Drawing.Size(27, 20);
            this._folderButton.TabIndex = 3;
            this._folderButton.UseVisualStyleBackColor = true;
            this._folderButton.Visible = false;
            this._folderButton.Click += new System.EventHandler(this.FolderButton_Click);
            // 
            // methodPropertiesButton
            // 
            this.methodPropertiesButton.Location = new System.Drawing.Point(205, 25);
            this.methodPropertiesButton.Margin = new System.Windows.Forms.Padding(2);
            this.methodPropertiesButton.Name = "methodPropertiesButton";
            this.methodPropertiesButton.Size = new System.Drawing.Size(26, 21);
            this.methodPropertiesButton.TabIndex = 7;
            this.methodPropertiesButton.Text = "...";
            this.methodPropertiesButton.UseVisualStyleBackColor = true;
            // 
            // queryOrDataPanel
            // 
            this.queryOrDataPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.queryOrDataPanel.Controls.Add(this.dataTextBox);
            this.queryOrDataPanel.Controls.Add(this.queryControl);
            this.queryOrDataPanel.Location = new System.Drawing.Point(0, 78);
            this.queryOrDataPanel.Name = "queryOrDataPanel";
            this.queryOrDataPanel.Size = new System.Drawing.Size(408, 98);
            this.queryOrDataPanel.TabIndex = 3;
            // 
            // dataTextBox
            // 
            this.dataTextBox.AcceptsReturn = true;
            this.dataTextBox.AcceptsTab = true;
            this.dataTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dataTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dataTextBox.Location = new System.Drawing.Point(2, 5);
            this.dataTextBox.Multiline = true;
            this.dataTextBox.Name = "dataTextBox";
            this.dataTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.dataTextBox.Size = new System.Drawing.Size(400, 71);
            this.dataTextBox.TabIndex = 0;
            this.dataTextBox.WordWrap = false;
            this.dataTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DataTextBox_KeyDown);
            // 
            // queryControl
            // 
            this.queryControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.queryControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.queryControl.Location = new System.Drawing.Point(2, 5);
            this.queryControl.Margin = new System.Windows.Forms.Padding(2);
            this.queryControl.Name = "queryControl";
            this.queryControl.Size = new System.Drawing.Size(400, 71);
            this.queryControl.TabIndex = 6;
            // 
            // queryRadioButton
            // 
            this.queryRadioButton.AutoSize = true;
            this.queryRadioButton.Checked = true;
            this.queryRadioButton.Location = new System.Drawing.Point(5, 55);
            this.queryRadioButton.Name = "queryRadioButton";
            this.queryRadioButton.Size = new System.Drawing.Size(53, 17);
            this.queryRadioButton.TabIndex = 1;
            this.queryRadioButton.TabStop = true;
            this.queryRadioButton.Text = "&Query";
            this.queryRadioButton.UseVisualStyleBackColor = true;
            this.queryRadioButton.CheckedChanged += new System.EventHandler(this.QueryRadioButton_CheckedChanged);
            // 
            // dataRadioButton
            // 
            this.dataRadioButton.AutoSize = true;
            this.dataRadioButton.Location = new System.Drawing.Point(64, 55);
            this.dataRadioButton.Name = "dataRadioButton";
            this.dataRadioButton.Size = new System.Drawing.Size(48, 17);
            this.dataRadioButton.TabIndex = 2;
            this.dataRadioButton.Text = "&Data";
            this.dataRadioButton.UseVisualStyleBackColor = true;
            this.dataRadioButton.CheckedChanged += new System.EventHandler(this.DataRadioButton_CheckedChanged);
            // 
            // deploymentBehaviorVariableLabel
            // 
            this.deploymentBehaviorVariableLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.deploymentBehaviorVariableLabel.AutoSize = true;
            this.deploymentBehaviorVariableLabel.Location = new System.Drawing.Point(7, 320);
            this.deploymentBehaviorVariableLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.deploymentBehaviorVariableLabel.Name = "deploymentBehaviorVariableLabel";
            this.deploymentBehaviorVariableLabel.Size = new System.Drawing.Size(119, 13);
            this.deploymentBehaviorVariableLabel.TabIndex = 12;
            this.deploymentBehaviorVariableLabel.Text = "Depl. behavior &variable:";
            // 
            // deploymentBehaviorVariableTextBox
            // 
            this.deploymentBehaviorVariableTextBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.deploymentBehaviorVariableTextBox.Location = new System.Drawing.Point(131, 317);
            this.deploymentBehaviorVariableTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.deploymentBehaviorVariableTextBox.Name = "deploymentBehaviorVariableTextBox";
            this.deploymentBehaviorVariableTextBox.Size = new System.Drawing.Size(275, 20);
            this.deploymentBehaviorVariableTextBox.TabIndex = 13;
            // 
            // headersLabel
            // 
            this.headersLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.headersLabel.AutoSize = true;
            this.headersLabel.Location = new System.Drawing.Point(7, 187);
            this.headersLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.headersLabel.Name = "headersLabel";
            this.headersLabel.Size = new System.Drawing.Size(50, 13);
            this.headersLabel.TabIndex = 4;
            this.headersLabel.Text = "&Headers:";
            // 
            // headersComboBox
            // 
            this.headersComboBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.headersComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.headersComboBox.FormattingEnabled = true;
            this.headersComboBox.Location = new System.Drawing.Point(131, 184);
            this.headersComboBox.Margin = new System.Windows.Forms.Padding(2);
            this.headersComboBox.Name = "headersComboBox";
            this.headersComboBox.Size = new System.Drawing.Size(200, 21);
            this.headersComboBox.TabIndex = 5;
            // 
            // removeHeaderButton
            // 
            this.removeHeaderButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.removeHeaderButton.Enabled = false;
            this.removeHeaderButton.Image = Resources.removeIcon;
            this.removeHeaderButton.Location = new System.Drawing.Point(359, 182);
            this.removeHeaderButton.Name = "removeHeaderButton";
            this.removeHeaderButton.Size = new System.Drawing.Size(24, 24);
            this.removeHeaderButton.TabIndex = 7;
            this.removeHeaderButton.UseVisualStyleBackColor = true;
            this.removeHeaderButton.Click += new System.EventHandler(this.RemoveHeaderButton_Click);
            // 
            // addHeaderButton
            // 
            this.addHeaderButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.addHeaderButton.Image = Resources.addIcon;
            this.addHeaderButton.Location = new System.Drawing.Point(334, 182);
            this.addHeaderButton.Name = "addHeaderButton";
            this.addHeaderButton.Size = new System.Drawing.Size(24, 24);
            this.addHeaderButton.TabIndex = 6;
            this.addHeaderButton.UseVisualStyleBackColor = true;
            this.addHeaderButton.Click += new System.EventHandler(this.AddHeaderButton_Click);
            // 
            // editHeaderButton
            // 
            this.editHeaderButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.editHeaderButton.Enabled = false;
            this.editHeaderButton.Image = Resources.cm_ico_16x16_edit;
            this.editHeaderButton.Location = new System.Drawing.Point(384, 182);
            this.editHeaderButton.Name = "editHeaderButton";
            this.editHeaderButton.Size = new System.Drawing.Size(24, 24);
            this.editHeaderButton.TabIndex = 8;
            this.editHeaderButton.UseVisualStyleBackColor = true;
            this.editHeaderButton.Click += new System.EventHandler(this.EditHeaderButton_Click);
            // 
            // _helpLabel
            // 
            this._helpLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this._helpLabel.AutoSize = true;
            this._helpLabel.Image = Resources.cmd_help_info_icon;
            this._helpLabel.Location = new System.Drawing.Point(416, 293);
            this._helpLabel.Margin = new System.Windows.Forms.Padding(0);
            this._helpLabel.Name = "_helpLabel";
            this._helpLabel.Padding = new System.Windows.Forms.Padding(8, 3, 8, 3);
            this._helpLabel.Size = new System.Drawing.Size(16, 19);
            this._helpLabel.TabIndex = 14;
            this._helpLabel.Click += new System.EventHandler(this.HelpLabel_Click);
            // 
            // DynamicUrlEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._helpLabel);
            this.Controls.Add(this.editHeaderButton);
            this.Controls.Add(this.removeHeaderButton);
            this.Controls.Add(this.addHeaderButton);
            this.Controls.Add(this.headersLabel);
            this.Controls.Add(this.headersComboBox);
            this.Controls.Add(this.deploymentBehaviorVariableTextBox);
            this.Controls.Add(this.deploymentBehaviorVariableLabel);
            this.Controls.Add(this.dataRadioButton);
            this.Controls.Add(this.queryRadioButton);
            this.Controls.Add(this.queryOrDataPanel);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.deploymentBehaviorLabel);
            this.Controls.Add(this.deploymentBehaviorComboBox);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "DynamicUrlEditor";
            this.Size = new System.Drawing.Size(444, 344);
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.queryOrDataPanel.ResumeLayout(false);
            this.queryOrDataPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Pairs a request method with the text shown in the combo box, where Description is the
        /// DisplayMember. Its two flags drive the filtering of the method list.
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
            /// Obsolete items are hidden from the method list unless a loaded URL already uses
            /// them.
            /// </summary>
            public bool IsObsolete => Method == DynamicUrl.RequestMethod.Exchange;

            /// <summary>
            /// These items pass the list filter even when AllowAllMethods is false.
            /// </summary>
            public bool IsAlwaysAvailable => Method == DynamicUrl.RequestMethod.Get || Method == DynamicUrl.RequestMethod.Post;
        }
    }
}
