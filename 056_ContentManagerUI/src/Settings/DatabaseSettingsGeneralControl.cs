/*
 * Lets a user view and edit a database's general settings: web player URL, auto-upload flag,
 * workflow configuration, variables, resources and reporting variables. Setting Context supplies
 * the settings object and gives the URL view model its context. Read then copies the settings into
 * the controls and into local working copies. The button handlers edit those copies through
 * dialogs, and Write assigns them back onto the settings object. Context must be set before Read,
 * and Read must run before Write or the workflow handlers, because they dereference the workflow
 * settings that Read creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.ViewModels.Variables;
using ContentManager.UI.Wpf.Variables;
using ContentManager.UI.ViewModels.Workflow;
using ContentManager.UI.Wpf.Workflow;

namespace ContentManager.UI.Settings {
    public partial class DatabaseSettingsGeneralControl : UserControl, IAccessTokenContainer {
        /// <summary>
        /// Texts for the workflow label, chosen by WorkflowEnabled in Read and by IsValid after the
        /// configuration dialog closes with a positive result.
        /// </summary>
        private const string WorkflowEnabledLabel = "Active";
        private const string WorkflowDisabledLabel = "Inactive";

        /// <summary>
        /// Working copy that the workflow dialogs edit; Read fills it with a clone of the stored
        /// configuration, or with a fresh default when none is stored, so the stored object is not
        /// touched before Write.
        /// </summary>
        private WorkflowSettings? _workflowSettings;

        private DatabaseSettings _databaseSettings = null!; // Updated in property Context
        private ZalvaTro.Download.Context.IPlayerContext _context = null!;
        /// <summary>
        /// Bound as the combo box's data source in the constructor, so adds and removes here show
        /// up in the list directly.
        /// </summary>
        private readonly BindingList<string> _reportVariables = [];
        private readonly List<ResourceDataSource> _resources = [];

        /// <summary>
        /// Keys compare through DataModel.Event.Comparer, so keys that this comparer treats as
        /// equal merge into one entry when SetVariables copies them.
        /// </summary>
        private readonly Dictionary<string, string> _variables = new(DataModel.Event.Comparer);

        public ZalvaTro.Download.Context.IPlayerContext Context {
            get => _context;
            set {
                _context = value;

                // A null value is stored but leaves the view model and _databaseSettings as they
                // were.
                if (_context != null) {
                    _webPlayerUrlControl.ViewModel.Context = _context;
                    _databaseSettings = _context.DataHelper.Settings;
                }
            }
        }

        public DatabaseSettingsGeneralControl() {
            InitializeComponent();

            _webPlayerUrlHost.Child = _webPlayerUrlControl;
            _reportVariablesComboBox.DataSource = _reportVariables;
        }

        public String? AccessToken => OidcContext.Instance?.AccessToken;

        public void Read() {
            var settings = _databaseSettings;
            
            _webPlayerUrlControl.ViewModel.WebPlayerUrl = settings.WebPlayerUrl;
            _automaticallyUploadCheckbox.Checked = settings.AutomaticallyUploadImportedItem;

            SetVariables(settings.Variables);

            _resources.Clear();
            _resources.AddRange(settings.Resources);

            _workflowEnabledLabel.Text = settings.WorkflowEnabled ? WorkflowEnabledLabel : WorkflowDisabledLabel;
            _workflowSettings = settings.WorkflowSettingsConfig != null ? (WorkflowSettings)settings.WorkflowSettingsConfig.Clone() : new WorkflowSettings();
            // Workflow editing is enabled only for a secured database with a signed-in user.
            _workflowGroupBox.Enabled = _context.DataHelper.IsSecured && _context.DataHelper.User != null;

            // Added in sorted order, the same ordering the add handler keeps when it rebuilds the
            // list.
            foreach (var x in settings.ReportVariables.OrderBy(x => x)) {
                _reportVariables.Add(x);
            }
        }

        public void Write() {
            // Trimmed before storing; a null URL stays null through the ?. operator.
            _databaseSettings.WebPlayerUrl = _webPlayerUrlControl.ViewModel.WebPlayerUrl?.Trim();
            _databaseSettings.AutomaticallyUploadImportedItem = _automaticallyUploadCheckbox.Checked;

            // Workflow is stored as enabled only when the working configuration is valid, whatever
            // the flag was when Read ran.
            _databaseSettings.WorkflowEnabled = _workflowSettings!.IsValid;
            _databaseSettings.WorkflowSettingsConfig = _workflowSettings;
            _databaseSettings.ReportVariables = _reportVariables;
            _databaseSettings.Variables = _variables;
            _databaseSettings.Resources = _resources;
        }

        public void UpdateState() {
            // Remove is enabled only while the list holds at least one entry.
            _reportVariablesRemoveButton.Enabled = _reportVariables.Count > 0;
        }

        /// <summary>
        /// Refills the existing dictionary instead of replacing it; a null input leaves it empty.
        /// </summary>
        private void SetVariables(IDictionary<string, string>? dict) {
            _variables.Clear();

            if (dict != null)
                foreach (var key in dict.Keys)
                    _variables[key] = dict[key];
        }

        private void WorkflowSettingsButton_Click(object sender, EventArgs e) {
            var vm = new WorkflowSettingsViewModel(_context.DataHelper, _workflowSettings!);

            // ShowFromWinForms returning null is treated like false, so the working settings are
            // kept.
            if (new WorkflowSettingsDialog(vm).ShowFromWinForms(this) ?? false) {
                _workflowSettings = vm.Settings;

                _workflowEnabledLabel.Text = _workflowSettings.IsValid ? WorkflowEnabledLabel : WorkflowDisabledLabel;
            }
        }

        private void WorkflowEnabledCheckBox_CheckedChanged(object sender, EventArgs e) {
            UpdateState();
        }

        private void WorkflowEmailSettings_Click(object sender, EventArgs e) {
            var vm = new WorkflowEmailSettingsViewModel(_workflowSettings!);

            if (new WorkflowEmailSettingsDialog(vm).ShowFromWinForms(this) ?? false) {
                _workflowSettings = vm.Settings;
            }
        }

        private void VariablesButton_Click(object sender, EventArgs e) {
            IDictionary<string, string>? newVariables = DialogHelper.ShowVariablesDialog(_databaseSettings, this.Text, Context, _databaseSettings, _variables, this);

            // A null result leaves the working variables unchanged.
            if (newVariables != null) {
                SetVariables(newVariables);
            }
        }

        private void ResourcesButton_Click(object sender, EventArgs e) {
            IEnumerable<ResourceDataSource>? newResources = DialogHelper.ShowChannelResourcesListDialog(_databaseSettings, this.Text, _databaseSettings, Context, _resources, this);

            if (newResources != null) {
                _resources.Clear();
                _resources.AddRange(newResources);
            }
        }

        private void ReportVariablesAddButton_Click(object sender, EventArgs e) {
            var vm = new AddReportingVariablesViewModel(_context.DataHelper);
            
            if (new AddReportingVariablesDialog(vm).ShowFromWinForms(this) ?? false) {
                var newVariables = vm.SelectedVariables;

                if (newVariables.Any()) {
                    String? firstNew = null;
                    // Merges the selection into the current names through a set so duplicates drop
                    // out, then rebuilds the bound list in sorted order. Example: current b, d
                    // plus selected a, d gives a, b, d.
                    var set = new HashSet<string>(_reportVariables);

                    foreach (var x in newVariables) {
                        set.Add(x);

                        // Remembers the first selected name, even one already present, so it can
                        // be selected again after the rebuild.
                        if (firstNew == null) {
                            firstNew = x;
                        }
                    }

                    _reportVariables.Clear();

                    foreach (var x in set.OrderBy(x => x)) {
                        _reportVariables.Add(x);
                    }

                    if (!string.IsNullOrWhiteSpace(firstNew)) {
                        _reportVariablesComboBox.SelectedItem = firstNew;
                    }
                    
                    UpdateState();
                }
            }
        }

        private void ReportVariableRemoveButton_Click(object sender, EventArgs e) {
            var idx = _reportVariablesComboBox.SelectedIndex;

            if (idx >= 0) {
                _reportVariables.RemoveAt(idx);

                if (_reportVariables.Any()) {
                    // Selects the previous entry, or index 0 when the first entry was removed.
                    // Example: removing index 2 of 4 selects index 1; removing index 0 selects the
                    // entry that moved up into index 0.
                    _reportVariablesComboBox.SelectedIndex = idx > 0 ? idx - 1 : idx;
                }

                UpdateState();
            }
        }
    }
}
