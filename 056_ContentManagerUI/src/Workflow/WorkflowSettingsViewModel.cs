/*
 * Edits the approval-workflow configurations held in a clone of WorkflowSettings, one
 * configuration at a time. Initialize first finds which configurations existing workflow items
 * already use, doing the lookup on a background thread. InitializeUI then fills the configuration
 * list on the UI thread and selects the first entry. The editor properties (name, approval type,
 * root flag, self-approval and the two approver lists) hold the values of the selected
 * configuration; changing SelectedConfiguration writes them back into the outgoing configuration
 * and loads the incoming one. A configuration that is in use is read-only through CanEdit, which
 * the approver, move, delete and root commands check. ApplyChanges flushes the last edits, stores
 * the list into the clone and raises Closing.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Subjects;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using static Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace ContentManager.UI.Workflow
{
    public class WorkflowSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// These names are passed to RaisePropertyChanged, and each must match its property's name
        /// exactly for bindings to refresh.
        /// </summary>
        private const string SelectedApproverPropertyName = "SelectedApprover";
        private const string SelectedAvailableApproverPropertyName = "SelectedAvailableApprover";
        private const string SelectedConfigurationPropertyName = "SelectedConfiguration";
        private const string ConfigurationNamePropertyName = "ConfigurationName";
        private const string IsRootConfigurationPropertyName = "IsRootConfiguration";
        private const string IsAutoSelfApprovalEnabledPropertyName = "IsAutoSelfApprovalEnabled";
        private const string CanEditPropertyName = "CanEdit";
        private const string SelectedApprovalTypePropertyName = "SelectedApprovalType";
        private const string StatusTextPropertyName = "StatusText";

        /// <summary>
        /// The SubjectViewModel property that the approvers view sorts by whenever the approval
        /// type is not an ordered sequence.
        /// </summary>
        private const string DisplayNameSortField = "DisplayName";

        /// <summary>
        /// Approvers of the selected configuration in stored order. ApplyViewModelToConfiguration
        /// writes them back in this order, not in the sorted view order.
        /// </summary>
        private readonly ObservableCollection<SubjectViewModel> _approvers = new ObservableCollection<SubjectViewModel>();
        /// <summary>
        /// Users who may approve but are not yet approvers of the selected configuration. AddUser
        /// and DeleteUser move subjects between this list and _approvers.
        /// </summary>
        private readonly ObservableCollection<SubjectViewModel> _availableApprovers = new ObservableCollection<SubjectViewModel>();
        private readonly ObservableCollection<WorkflowConfigurationViewModel> _configurations = new ObservableCollection<WorkflowConfigurationViewModel>();

        /// <summary>
        /// The clone taken in the constructor. Initialize and ApplyChanges replace its
        /// Configurations, and the Settings property returns it.
        /// </summary>
        private readonly WorkflowSettings _settings;
        private readonly IDataLookupHelper _dataHelper;
        
        /// <summary>
        /// The default view over _approvers. Sorting is applied to this view, so the underlying
        /// collection keeps the stored order.
        /// </summary>
        private readonly ICollectionView _approversView;

        private WorkflowApprovalType _selectedApprovalType;
        private SubjectViewModel _selectedApprover;
        private SubjectViewModel _selectedAvailableApprover;
        private WorkflowConfigurationViewModel _selectedConfiguration;
        private string _configurationName;
        private bool _isRootConfiguration;
        private bool _isAutoSelfApprovalEnabled;
        private bool _canEdit;
        /// <summary>
        /// Whether the root configuration was in use when InitializeUI ran. It blocks changing the
        /// root and is not recomputed after that.
        /// </summary>
        private bool _rootConfigInUse;
        private string _statusText;

        private ICommand _addUserCommand;
        private ICommand _deleteUserCommand;
        private ICommand _addConfigCommand;
        private ICommand _deleteConfigCommand;
        private ICommand _applyChangesCommand;
        private ICommand _moveUpCommand;
        private ICommand _moveDownCommand;
        private ICommand _changeRootConfigurationCommand;

        public WorkflowSettingsViewModel(IDataLookupHelper dataHelper, WorkflowSettings settings)
        {
            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _settings = (WorkflowSettings)settings.Clone();
            _dataHelper = dataHelper;
            _approversView = CollectionViewSource.GetDefaultView(_approvers);
        }

        /// <summary>
        /// Must finish before the dialog is used, because InitializeUI relies on it leaving at
        /// least one configuration. InitializeUI is queued on the UI thread, so it may still be
        /// pending when the returned task completes.
        /// </summary>
        public async Task Initialize()
        {
            var newConfigurations = new List<WorkflowConfiguration>();
            var defaultConfiguration = this._settings.Configurations.FirstOrDefault();
            var inUseConfigurations = new HashSet<string>();
            // With no configurations there is nothing to look up, so a single default one is
            // created. GetUniqueName returns the bare default name here because _configurations is
            // still empty.
            if (!this._settings.Configurations.Any())
            {
                defaultConfiguration = new WorkflowConfiguration();
                defaultConfiguration.Name = GetUniqueName();

                newConfigurations.Add(defaultConfiguration);
                this._settings.Configurations = newConfigurations;
            }
            else
            {
                // StatusText holds a resource key rather than display text.
                // LoadWorkflowConfiguration replaces it once a configuration is selected.
                this.StatusText = FindingInUseCfgsResourceKey;
                // The lookup runs off the UI thread. FindAsync logs and rethrows when the lookup
                // throws, so the error reaches the caller of Initialize.
                var workflows = await Task.Factory.StartNew(() => this.FindAsync());
                foreach (var workflow in workflows)
                {
                    // Each workflow item names the configuration it uses. Blank names are ignored,
                    // and the set drops duplicates.
                    var configurationName = WorkflowUtils.WorkflowConfiguration(workflow);
                    if (!string.IsNullOrWhiteSpace(configurationName))
                    {
                        inUseConfigurations.Add(configurationName);
                    }
                }
            }

            // CheckBeginInvokeOnUI runs the action at once when already on the UI thread and
            // queues it otherwise. This is because the bound collections are changed there.
            DispatcherHelper.CheckBeginInvokeOnUI(() => this.InitializeUI(inUseConfigurations));
        }

        /// <summary>
        /// Builds one view model per configuration, marks those named in inUseConfigurations, then
        /// selects the first.
        /// </summary>
        private void InitializeUI(HashSet<string> inUseConfigurations)
        {
            foreach (var config in this._settings.Configurations)
            {
                // When no root is set, the first configuration becomes root; later iterations see
                // a non-empty name and skip this step.
                if (string.IsNullOrEmpty(this._settings.RootConfigurationName))
                {
                    this._settings.RootConfigurationName = config.Name;
                }

                WorkflowConfigurationViewModel configurationViewModel = new WorkflowConfigurationViewModel(config);
                configurationViewModel.IsInUse = inUseConfigurations.Contains(config.Name);
                if (this._settings.RootConfigurationName == config.Name)
                {
                    this._rootConfigInUse = configurationViewModel.IsInUse;
                }

                this._configurations.Add(configurationViewModel);
            }

            // Selecting runs LoadWorkflowConfiguration. The previous selection is null here, so
            // nothing is written back first. First throws on an empty list, which Initialize
            // prevents by adding a default configuration.
            this.SelectedConfiguration = this._configurations.First();
        }

        public WorkflowApprovalType SelectedApprovalType
        {
            get { return _selectedApprovalType; }
            set
            {
                if (_selectedApprovalType != value)
                {
                    _selectedApprovalType = value;

                    if (_selectedApprovalType == WorkflowApprovalType.OrderedSequence)
                    {
                        //In an ordered sequence the approvers keep their given order, so they are not sorted.
                        _approversView.SortDescriptions.Clear();
                    }
                    else
                    {
                        // Other approval types show approvers by display name, while the order of
                        // _approvers itself is unchanged.
                        AddDisplayNameSortForApprovers();
                    }
                    
                    RaisePropertyChanged(SelectedApprovalTypePropertyName);
                }
            }
        }

        public SubjectViewModel SelectedApprover
        {
            get { return _selectedApprover; }
            set
            {
                if (_selectedApprover != value)
                {
                    _selectedApprover = value;
                    RaisePropertyChanged(SelectedApproverPropertyName);
                }
            }
        }

        public SubjectViewModel SelectedAvailableApprover
        {
            get { return _selectedAvailableApprover; }
            set
            {
                if (_selectedAvailableApprover != value)
                {
                    _selectedAvailableApprover = value;
                    RaisePropertyChanged(SelectedAvailableApproverPropertyName);
                }
            }
        }

        public WorkflowConfigurationViewModel SelectedConfiguration
        {
            get { return _selectedConfiguration; }
            set
            {
                if (_selectedConfiguration != value)
                {
                    // The editor fields still hold the outgoing configuration's values, so they
                    // are written back before the field changes. Swapping these two lines would
                    // copy those values into the incoming configuration instead.
                    this.ApplyViewModelToConfiguration(this._selectedConfiguration);
                    this._selectedConfiguration = value;
                    RaisePropertyChanged(SelectedConfigurationPropertyName);

                    // Loading has to come after the assignment because ConfigurationName's setter
                    // renames _selectedConfiguration, which must already be the new entry.
                    this.LoadWorkflowConfiguration(value.Configuration);
                }
            }
        }

        public string ConfigurationName
        {
            get
            {
                return this._configurationName;
            }

            set
            {
                if (this._configurationName != value)
                {
                    this._configurationName = value;
                    // Keeps the list entry's name in step with the editor. A configuration must be
                    // selected before this setter runs.
                    this._selectedConfiguration.Name = value;
                    this.RaisePropertyChanged(ConfigurationNamePropertyName);
                }
            }
        }

        /// <summary>
        /// Only an editor flag. ApplyViewModelToConfiguration copies it into the settings'
        /// RootConfigurationName.
        /// </summary>
        public bool IsRootConfiguration
        {
            get
            {
                return this._isRootConfiguration;
            }

            set
            {
                if (this._isRootConfiguration != value)
                {
                    this._isRootConfiguration = value;
                    this.RaisePropertyChanged(IsRootConfigurationPropertyName);
                }
            }
        }

        public bool IsAutoSelfApprovalEnabled
        {
            get
            {
                return this._isAutoSelfApprovalEnabled;
            }

            set
            {
                if (this._isAutoSelfApprovalEnabled != value)
                {
                    this._isAutoSelfApprovalEnabled = value;
                    this.RaisePropertyChanged(IsAutoSelfApprovalEnabledPropertyName);
                }
            }
        }

        public ICollectionView Approvers { get { return _approversView; } }
        public ObservableCollection<SubjectViewModel> AvailableApprovers { get { return _availableApprovers; } }
        public ObservableCollection<WorkflowConfigurationViewModel> Configurations { get { return this._configurations; } }

        /// <summary>
        /// Set by LoadWorkflowConfiguration to true exactly when the selected configuration is not
        /// in use.
        /// </summary>
        public bool CanEdit
        {
            get { return this._canEdit; }
            set
            {
                if (this._canEdit != value)
                {
                    this._canEdit = value;
                    this.RaisePropertyChanged(CanEditPropertyName);
                }
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    RaisePropertyChanged(StatusTextPropertyName);
                }
            }
        }

        /// <summary>
        /// Read after Closing to obtain the result of ApplyChanges.
        /// </summary>
        public WorkflowSettings Settings
        {
            get
            {
                return this._settings;
            }
        }

        /// <summary>
        /// Each command is created on first read, and its Can method serves as the CanExecute
        /// predicate. AddConfig and ApplyChanges have no predicate, so they run even when CanEdit
        /// is false.
        /// </summary>
        public ICommand AddUserCommand { get { if (_addUserCommand == null) { _addUserCommand = new RelayCommand(AddUser, CanAddUser); } return _addUserCommand; } }
        public ICommand DeleteUserCommand { get { if (_deleteUserCommand == null) { _deleteUserCommand = new RelayCommand(DeleteUser, CanDeleteUser); } return _deleteUserCommand; } }
        public ICommand AddConfigCommand { get { if (_addConfigCommand == null) { _addConfigCommand = new RelayCommand(AddConfig); } return _addConfigCommand; } }
        public ICommand DeleteConfigCommand { get { if (_deleteConfigCommand == null) { _deleteConfigCommand = new RelayCommand(DeleteConfig, CanDeleteConfig); } return _deleteConfigCommand; } }
        public ICommand ApplyChangesCommand { get { if (_applyChangesCommand == null) { _applyChangesCommand = new RelayCommand(ApplyChanges); } return _applyChangesCommand; } }
        public ICommand MoveUpCommand { get { if (_moveUpCommand == null) { _moveUpCommand = new RelayCommand(MoveUp, CanMoveUp); } return _moveUpCommand; } }
        public ICommand MoveDownCommand { get { if (_moveDownCommand == null) { _moveDownCommand = new RelayCommand(MoveDown, CanMoveDown); } return _moveDownCommand; } }
        public ICommand ChangeRootConfigurationCommand { get { if (_changeRootConfigurationCommand == null) { _changeRootConfigurationCommand = new RelayCommand(ChangeRootConfiguration, CanChangeRoot); } return _changeRootConfigurationCommand; } }
        
        /// <summary>
        /// Appends the chosen subject to _approvers; in an ordered sequence this makes it the last
        /// approver.
        /// </summary>
        private void AddUser()
        {
            // The add comes before the removal so the item is read while it is still the
            // selection, since removing it from a bound list can clear the selection.
            _approvers.Add(this.SelectedAvailableApprover);
            _availableApprovers.Remove(this.SelectedAvailableApprover);
        }

        private bool CanAddUser()
        {
            return this.CanEdit && this.SelectedAvailableApprover != null;
        }

        /// <summary>
        /// The reverse of AddUser: the subject is appended to the available list.
        /// </summary>
        private void DeleteUser()
        {
            _availableApprovers.Add(SelectedApprover);
            _approvers.Remove(SelectedApprover);
        }

        private bool CanDeleteUser()
        {
            return this.CanEdit && this.SelectedApprover != null;
        }

        private void AddConfig()
        {
            var config = new WorkflowConfiguration();
            config.Name = this.GetUniqueName();

            var configViewModel = new WorkflowConfigurationViewModel(config);
            _configurations.Add(configViewModel);
            // Selecting the new entry first writes the current edits into the previously selected
            // configuration, then loads the empty one.
            this.SelectedConfiguration = configViewModel;
        }

        private void DeleteConfig()
        {
            int indexOfItem = _configurations.IndexOf(this._selectedConfiguration);
            if (indexOfItem >= 0)
            {
                // Picks the neighbour above, or the one below when the first entry is deleted. For
                // [A,B,C], deleting index 2 selects B at 1, and deleting index 0 also selects B at
                // 1. CanDeleteConfig's count check ensures that neighbour exists.
                int indexOfNextSelectedItem = indexOfItem > 0 ? indexOfItem - 1 : indexOfItem + 1;
                // Selecting before removing keeps the selection off the removed item. The
                // write-back then lands in the configuration being discarded.
                this.SelectedConfiguration = _configurations[indexOfNextSelectedItem];
                _configurations.RemoveAt(indexOfItem);
            }
        }

        private bool CanDeleteConfig()
        {
            // The root configuration and the last remaining configuration cannot be deleted.
            return this.CanEdit && !this.IsRootConfiguration && this.SelectedConfiguration != null && this._configurations.Count > 1;
        }

        private void ApplyChanges()
        {
            // Flushes the edits of the open configuration, which until now exist only in the
            // editor fields.
            this.ApplyViewModelToConfiguration(this._selectedConfiguration);
            // Select is deferred, so the stored sequence projects _configurations each time it is
            // enumerated, following the list's order.
            this._settings.Configurations = this._configurations.Select(x => x.Configuration);
            this.OnClosing();
        }

        /// <summary>
        /// CanMoveUp guarantees index &gt; 0. For example, the approver at 2 moves to 1 and the one
        /// at 1 shifts down to 2.
        /// </summary>
        private void MoveUp()
        {
            int index = _approvers.IndexOf(SelectedApprover);
            _approvers.Move(index, index - 1);
        }

        private bool CanMoveUp()
        {
            // Reordering is allowed only in an ordered sequence, where the view is unsorted and
            // the order is meaningful.
            return this.SelectedApprovalType == WorkflowApprovalType.OrderedSequence && this.CanEdit && this.SelectedApprover != null && _approvers.IndexOf(SelectedApprover) > 0;
        }

        private void MoveDown()
        {
            int index = _approvers.IndexOf(SelectedApprover);
            _approvers.Move(index, index + 1);
        }

        private bool CanMoveDown()
        {
            // Requiring an index below Count - 1 keeps index + 1 in range for MoveDown.
            return this.SelectedApprovalType == WorkflowApprovalType.OrderedSequence && this.CanEdit && this.SelectedApprover != null && _approvers.IndexOf(SelectedApprover) < _approvers.Count - 1;
        }

        /// <summary>
        /// Only sets the flag. RootConfigurationName changes when ApplyViewModelToConfiguration
        /// runs on switching or applying.
        /// </summary>
        private void ChangeRootConfiguration()
        {
            this.IsRootConfiguration = true;
        }

        private bool CanChangeRoot()
        {
            // Refused while the current root was found in use at load time.
            return this.CanEdit && !this._isRootConfiguration && !this._rootConfigInUse;
        }

        private void AddDisplayNameSortForApprovers()
        {
            // Adds an ascending DisplayName sort to the view without clearing existing sort
            // descriptions.
            _approversView.SortDescriptions.Add(new SortDescription(DisplayNameSortField, ListSortDirection.Ascending));
        }

        /// <summary>
        /// Errors are logged and then rethrown to the caller.
        /// </summary>
        private IEnumerable<IWorkflowItem> FindAsync()
        {
            // Runs synchronously; Initialize calls it on a worker thread. It uses the Admin
            // criteria regardless of the current user's role.
            IEnumerable<IWorkflowItem> workflowLevels = null;
            try
            {
                workflowLevels = _dataHelper.FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria.Admin);
            }
            catch (Exception e)
            {
                Logger.Error("Unexpected exception in FindAsync.", e);
                throw;
            }
            return workflowLevels;
        }

        private void LoadWorkflowConfiguration(WorkflowConfiguration workflowConfig)
        {
            // A null configuration leaves every editor field unchanged.
            if (workflowConfig != null)
            {
                // Set through the properties rather than the fields so bindings update;
                // SelectedApprovalType's setter also resets the view's sort.
                this.ConfigurationName = workflowConfig.Name;
                this.SelectedApprovalType = workflowConfig.ApprovalType;
                this.IsRootConfiguration = workflowConfig.Name == this._settings.RootConfigurationName;

                _approvers.Clear();
                // Ids for which FindUser returns null are left out. Since
                // ApplyViewModelToConfiguration rebuilds approvers from this list, those ids are
                // not written back.
                foreach (var approverId in workflowConfig.WorkflowApproverIds)
                {
                    var approver = _dataHelper.FindUser(approverId);
                    if (approver != null)
                    {
                        _approvers.Add(new SubjectViewModel(approver));
                    }
                }

                if (this.SelectedApprovalType == WorkflowApprovalType.Anyone)
                {
                    AddDisplayNameSortForApprovers();
                }

                _availableApprovers.Clear();
                // The HashSet gives constant-time membership tests while every user is filtered.
                var approverIds = new HashSet<Guid>(workflowConfig.WorkflowApproverIds);
                
                // Candidates are users who are not already approvers and who are either
                // administrators or have workflow approval permission.
                foreach (User user 
                    in _dataHelper.Users
                    .Where(x => !approverIds.Contains(x.UniqueId)
                        && (x.IsAdministrator 
                            || PermissionsManager.CanApproveWorkflowEnabled(x, this._dataHelper))))
                {
                    _availableApprovers.Add(new SubjectViewModel(user));
                }

                // In-use configurations are read-only, and StatusText then carries the cannot-edit
                // resource key.
                this.CanEdit = this.SelectedConfiguration != null ? !this.SelectedConfiguration.IsInUse : false;
                this.StatusText = this.CanEdit ? null : CannotEditResourceKey;

                this.IsAutoSelfApprovalEnabled = workflowConfig.IsAutoSelfApprovalEnabled;
            }
        }

        /// <summary>
        /// Copies the editor fields into the given entry's configuration, skipping a null entry or
        /// a null configuration.
        /// </summary>
        private void ApplyViewModelToConfiguration(WorkflowConfigurationViewModel workflowConfigViewModel)
        {
            if (workflowConfigViewModel != null && workflowConfigViewModel.Configuration != null)
            {
                var workflowConfig = workflowConfigViewModel.Configuration;
                workflowConfig.Name = this._configurationName;
                workflowConfig.ApprovalType = this._selectedApprovalType;
                List<WorkflowUser> users = new List<WorkflowUser>();
                foreach (var item in this._approvers)
                {
                    // Each approver becomes a WorkflowUser snapshot. Only accounts that are User
                    // objects supply an email address; the others get null.
                    var subject = item.Account;
                    var user = subject as User;
                    WorkflowUser workflowUser = new WorkflowUser()
                    {
                        UniqueId = subject.UniqueId,
                        Name = subject.Name,
                        Description = subject.Description,
                        EmailAddress = user?.EmailAddress,
                    };

                    users.Add(workflowUser);
                }

                workflowConfig.WorkflowApprovers = users;

                // This only ever sets the root name. A configuration that stops being root leaves
                // RootConfigurationName as it was until another configuration claims it.
                if (this._isRootConfiguration)
                {
                    this._settings.RootConfigurationName = this._configurationName;
                }

                workflowConfig.IsAutoSelfApprovalEnabled = this._isAutoSelfApprovalEnabled;
            }
        }

        private string GetUniqueName()
        {
            string uniqueName = NewConfigDefaultNameRoot;
            int count = 1;
            // Tries the root name, then the root plus 1, 2 and so on. With "New Configuration" and
            // "New Configuration1" taken, it returns "New Configuration2".
            while (this._configurations.Any(x => x.Name == uniqueName))
            {
                uniqueName = NewConfigDefaultNameRoot + count.ToString();
                count++;
            }

            return uniqueName;
        }

        public event EventHandler<EventArgs> Closing;
        private void OnClosing()
        {
            // Copying the handler to a local stops a concurrent unsubscribe between the check and
            // the call from nulling it.
            EventHandler<EventArgs> handler = this.Closing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The default name stem for new configurations; GetUniqueName appends numbers to it.
        /// </summary>
        private const string NewConfigDefaultNameRoot = "New Configuration";
        private const string FindingInUseCfgsResourceKey = "workflowsettings-FindingInUseCfgs";
        private const string CannotEditResourceKey = "workflowsettings-CannotEdit";
    }

    /// <summary>
    /// Carries a WorkflowViewModel to handlers of WorkflowTasksViewModel.ShowWorkflowEventDialog.
    /// </summary>
    public class WorkflowViewModelEventArgs : EventArgs
    {
        public WorkflowViewModelEventArgs(WorkflowViewModel vm)
        {
            this.ViewModel = vm;
        }
        public WorkflowViewModel ViewModel { get; private set; }
    }
}
