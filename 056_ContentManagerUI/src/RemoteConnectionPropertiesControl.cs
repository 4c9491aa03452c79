/*
 * Presents a remote connection's settings (protocol, host, user name, password, path, port) as a
 * drop-down panel whose controls are bound to a RemoteConnectionPropertiesViewModel created in the
 * constructor. The bindings are attached in OnLoad, and from then on edits flow straight into the
 * view model. For a cloud connection the path is picked through a lazily built browse dialog view
 * model, which needs CloudSettings to be set first. Closing goes through the view model: the close
 * button, Escape and Enter ask it to close, and a CloseRequestedMessage from the default
 * strong-reference messenger raises HideRequested. Dispose cleans up the view model and
 * unregisters from the messenger.
 */
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using ContentManager.Util;
using CommunityToolkit.Mvvm.Messaging;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.CloudClient.ContentLibrary;
using ItemType = ZALVATRO.CloudClient.ContentLibrary.ItemType;
using RemoteConnectionPropertiesViewModel = ZalvaTro.PlayerManagerLink.RemoteConnectionPropertiesViewModel;

namespace ContentManager.UI
{
    public partial class RemoteConnectionPropertiesControl : UserControl, IDropDownControl
    {
        private string _dropDownText = "Connection properties";

        public RemoteConnectionPropertiesControl()
        {
            InitializeComponent();

            ViewModel = new RemoteConnectionPropertiesViewModel();
            // The default messenger keeps a strong reference to this control until UnregisterAll
            // in Dispose runs; the handler receives the recipient as r, so the lambda captures
            // nothing.
            IMessengerExtensions.Register<RemoteConnectionPropertiesControl, RemoteConnectionPropertiesViewModel.CloseRequestedMessage>(StrongReferenceMessenger.Default, this, (r, m) => r.HandleCloseRequestedMessage(m));
        }

        protected override async void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            // Bindings are added here rather than in the constructor, so whatever the owner sets
            // on ViewModel before the control loads is what the controls first show.
            _closeButton.DataBindings.Add("Visible", ViewModel, nameof(ViewModel.IsCloseButtonVisible));

            _cloudBrowseButton.DataBindings.Add("Visible", ViewModel, nameof(ViewModel.IsCloudSelected));

            // The combo lists display strings rather than protocol values, so the SelectedItem
            // binding below reads and writes the view model's description string.
            _protocolComboBox.DataSource = ViewModel.AvailableProtocols
                .Select(p => ProtocolConverter.ProtocolToString(p))
                .ToList();
            // User changes to this binding are also pushed explicitly in
            // ProtocolComboBox_SelectionChangeCommitted.
            _protocolComboBox.DataBindings.Add("SelectedItem", ViewModel, nameof(ViewModel.SelectedProtocolDescription), false, DataSourceUpdateMode.OnPropertyChanged);
            _protocolComboBox.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsEditable));
            _protocolComboBox.SelectionChangeCommitted += ProtocolComboBox_SelectionChangeCommitted;

            _hostnameLabel.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsHostnameEnabled));
            _hostnameTextBox.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsHostnameEnabled));
            _hostnameTextBox.DataBindings.Add("ReadOnly", ViewModel, nameof(ViewModel.IsReadOnly));
            _hostnameTextBox.DataBindings.Add("Text", ViewModel, nameof(ViewModel.Hostname), false, DataSourceUpdateMode.OnPropertyChanged);

            _usernameLabel.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsUserNameEnabled));
            _usernameTextBox.DataBindings.Add("ReadOnly", ViewModel, nameof(ViewModel.IsReadOnly));
            _usernameTextBox.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsUserNameEnabled));
            _usernameTextBox.DataBindings.Add("Text", ViewModel, nameof(ViewModel.Username), false, DataSourceUpdateMode.OnPropertyChanged);

            _passwordLabel.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsPasswordEnabled));
            _passwordTextBox.DataBindings.Add("ReadOnly", ViewModel, nameof(ViewModel.IsReadOnly));
            _passwordTextBox.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsPasswordEnabled));
            _passwordTextBox.DataBindings.Add("Text", ViewModel, nameof(ViewModel.Password), false, DataSourceUpdateMode.OnPropertyChanged);

            _pathLabel.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsPathEnabled));
            _pathTextBox.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsPathEnabled));
            _pathTextBox.DataBindings.Add("ReadOnly", ViewModel, nameof(ViewModel.IsReadOnly));
            _pathTextBox.DataBindings.Add("Text", ViewModel, nameof(ViewModel.Path), false, DataSourceUpdateMode.OnPropertyChanged);

            _portLabel.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsPortEnabled));
            _portUpDown.DataBindings.Add("Enabled", ViewModel, nameof(ViewModel.IsPortEnabled));
            _portUpDown.DataBindings.Add("ReadOnly", ViewModel, nameof(ViewModel.IsReadOnly));
            // Bound through a decimal property because NumericUpDown.Value is a decimal.
            _portUpDown.DataBindings.Add("Value", ViewModel, nameof(ViewModel.PortDecimal), false, DataSourceUpdateMode.OnPropertyChanged);

            // A stored cloud folder id is resolved so Path shows that folder's full name. This
            // runs after an await, so OnLoad returns before it finishes. If no folder is found,
            // both the id and the path become null.
            if (ViewModel.IsCloudSelected && !string.IsNullOrWhiteSpace(ViewModel.CloudPathId))
            {
                var folder = await CloudViewModel.ControlViewModel.GetFolderAsync(ViewModel.CloudPathId);
                ViewModel.CloudPathId = folder?.ItemId;
                ViewModel.Path = folder?.FullName;
            }
        }

        public RemoteConnectionPropertiesViewModel ViewModel { get; private set; }

        private void HandleCloseRequestedMessage(RemoteConnectionPropertiesViewModel.CloseRequestedMessage obj)
        {
            OnHideRequested(System.EventArgs.Empty);
        }

        /// <summary>
        /// Hiding does not happen here; HideRequested is raised only when a CloseRequestedMessage
        /// reaches HandleCloseRequestedMessage.
        /// </summary>
        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            ViewModel.RequestClose();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Only key-down messages are handled, so the key-up for the same key goes to the base
            // handling.
            if (msg.Msg == 0x100) // Key down.
            {
                if (keyData == Keys.Escape
                    || keyData == Keys.Enter)
                {
                    _closeButton.PerformClick();
                    // Returning true marks the key as handled, so the containing form does not
                    // also act on Escape or Enter.
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Must be set before CloudViewModel is first read, because it is passed to the dialog view
        /// model only when that view model is created.
        /// </summary>
        public CloudAccessSettings CloudSettings { get; set; }

        private ItemBrowseDialogViewModel _cloudViewModel;
        private ItemBrowseDialogViewModel CloudViewModel
        {
            get
            {
                // Built once on first use, so the Error handler is subscribed a single time and
                // the same dialog state is reused by OnLoad and every browse.
                if (_cloudViewModel == null)
                {
                    _cloudViewModel = new ItemBrowseDialogViewModel(true, CloudSettings);
                    _cloudViewModel.ControlViewModel.Error += CloudViewModel_Error;
                }
                return _cloudViewModel;
            }
        }

        private void CloudViewModel_Error(object sender, FieldEventArgs<string> e)
        {
            MessageBox.Show(this, e.Value, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private async void CloudBrowseButton_Click(object sender, System.EventArgs e)
        {
            // Initialize the dialog with ViewModel.CloudPathId.
            await CloudViewModel.ControlViewModel.SelectItemAsync(new ItemMetadata { ItemType = ItemType.Folder, ItemId = ViewModel.CloudPathId });

            // Display dialog.
            var showResult = Presentation.ShowDialogFromWinForms(new ItemBrowseDialog(CloudViewModel), Parent);

            // Compared with true so that a cancelled dialog or a result without a value leaves the
            // id and path unchanged.
            if (showResult == true)
            {
                // Set folder path to the result.
                var result = CloudViewModel.ControlViewModel.SelectedItem;
                // The id and the displayed path are updated together, the same way OnLoad does.
                ViewModel.CloudPathId = result.ItemId;
                ViewModel.Path = result.FullName;
            }
        }

        private void ProtocolComboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            // By default this control updates on every keystroke which can get stuck
            // problematic to the underlying ComboBox so override to update on changed.
            foreach (Binding binding in ((ComboBox)sender).DataBindings.OfType<Binding>().Where(x => x.PropertyName == "SelectedItem" && x.DataSourceUpdateMode == DataSourceUpdateMode.OnPropertyChanged))
            {
                // WriteValue pushes the committed item to SelectedProtocolDescription; ReadValue
                // then pulls the property back, so the combo shows whatever the view model holds
                // after the write.
                binding.WriteValue();
                binding.ReadValue();
            }
        }

        #region IDropDownControl Members

        public string DropDownText
        {
            get { return _dropDownText; }
            set
            {
                // Assigning the same text again raises no DropDownTextChanged.
                if (_dropDownText != value)
                {
                    _dropDownText = value;
                    OnDropDownTextChanged(System.EventArgs.Empty);
                }
            }
        }

        public event System.EventHandler DropDownTextChanged;

        protected virtual void OnDropDownTextChanged(System.EventArgs e)
        {
            DropDownTextChanged?.Invoke(this, e);
        }

        public event System.EventHandler ShowRequested;
        protected virtual void OnShowRequested(System.EventArgs e)
        {
            ShowRequested?.Invoke(this, e);
        }

        public event System.EventHandler HideRequested;

        protected virtual void OnHideRequested(System.EventArgs e)
        {
            HideRequested?.Invoke(this, e);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ViewModel.Cleanup();
                // This releases the messenger's strong reference to the control; _cloudViewModel
                // is disposed only if it was ever created.
                StrongReferenceMessenger.Default.UnregisterAll(this);

                if (components != null)
                {
                    components.Dispose();
                }

                _cloudViewModel?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
