/*
 * Edits workflow settings: a list of named configurations, each with an approval type, an approver
 * list and an auto-self-approval flag, with one configuration marked as root. One set of editor
 * properties (name, type, approvers, available users and flags) shows the selected configuration.
 * Switching the selection first writes those fields back into the old configuration, then reloads
 * them from the new one. Initialize must run before the editor is used. It finds which
 * configurations workflow items already use on a worker task, then builds the list on the UI
 * thread, where in-use configurations become read-only. ApplyChanges stores the edits in Settings
 * and raises Closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

using CommunityToolkit.Mvvm.Input;

using GalaSoft.MvvmLight.Threading;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.ViewModels.Subjects;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowSettingsViewModel : ZalvaTro.UtilWpf.ViewModels.MvvmViewModelBase
    {
        private const string DisplayNameSortField = "DisplayName";
        private const string NewConfigDefaultNameRoot = "New Configuration";
        private const string FindingInUseCfgsResourceKey = "workflowsettings-FindingInUseCfgs";
        private const string CannotEditResourceKey = "workflowsettings-CannotEdit";

        /// <summary>
        /// The object returned by settings.Clone(); this class reads and writes only it, and
        /// callers read it back through Settings.
        /// </summary>
        private readonly WorkflowSettings _settings;
        private readonly IDataLookupHelper _dataHelper;
        private readonly ObservableCollection<SubjectViewModel> _approvers = new ObservableCollection<SubjectViewModel>();
        private readonly ObservableCollection<SubjectViewModel> _availableApprovers = new ObservableCollection<SubjectViewModel>();
        private readonly ObservableCollection<WorkflowConfigurationViewModel> _configurations = new ObservableCollection<WorkflowConfigurationViewModel>();
        /// <summary>
        /// Default WPF view over _approvers; sorting is applied to this view only, so _approvers
        /// itself keeps the order that MoveUp, MoveDown and the write-back use.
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
        /// Whether the root configuration was in use when the list was built; it is set only in
        /// InitializeUI, and it blocks changing the root.
        /// </summary>
        private bool _rootConfigInUse;
        private string _statusText;
        private IRelayCommand _addUserCommand;
        private IRelayCommand _deleteUserCommand;
        private IRelayCommand _addConfigCommand;
        private IRelayCommand _deleteConfigCommand;
        private IRelayCommand _applyChangesCommand;
        private IRelayCommand _moveUpCommand;
        private IRelayCommand _moveDownCommand;
        private IRelayCommand _changeRootConfigurationCommand;

        public WorkflowSettingsViewModel(IDataLookupHelper dataHelper, WorkflowSettings settings)
        {
            if (dataHelper == null)
                throw new ArgumentNullException("dataHelper");
            if (settings == null)
                throw new ArgumentNullException("settings");

            _settings = settings.Clone() as WorkflowSettings;
            _dataHelper = dataHelper;
            _approversView = CollectionViewSource.GetDefaultView(_approvers);
        }

        public async Task Initialize()
        {
            List<WorkflowConfiguration> workflowConfigurations = new List<WorkflowConfiguration>();

            var workflowConfiguration = _settings.Configurations.FirstOrDefault();
            HashSet<string> inUseConfigurations = new HashSet<string>();

            // With no configurations there is nothing to look up, so a single default one is
            // created; GetUniqueName yields New Configuration here because _configurations is
            // still empty.
            if (!_settings.Configurations.Any())
            {
                workflowConfiguration = new WorkflowConfiguration { Name = GetUniqueName() };
                workflowConfigurations.Add(workflowConfiguration);
                _settings.Configurations = workflowConfigurations;
            } 
            else
            {
                // A resource key, not display text; it stays until LoadWorkflowConfiguration,
                // reached when InitializeUI selects the first configuration, replaces it.
                this.StatusText = FindingInUseCfgsResourceKey;

                // FindAsync runs synchronously, so it is started on a worker task to keep the UI
                // thread free while it is awaited.
                var findTask = System.Threading.Tasks.Task.Factory.StartNew<IEnumerable<IWorkflowItem>>(() => FindAsync());
                var workflowItems = await findTask;

                foreach (IWorkflowItem item in workflowItems)
                {
                    var workflowConfig = WorkflowUtils.WorkflowConfiguration(item);
                    
                    // Items with no configuration name are ignored; the set holds each name once.
                    if (!string.IsNullOrWhiteSpace(workflowConfig))
                    {
                        inUseConfigurations.Add(workflowConfig);
                    }
                }
            }

            // InitializeUI fills observable collections bound to the view, so it is sent to the UI
            // thread whichever thread the await resumed on.
            DispatcherHelper.CheckBeginInvokeOnUI(() => InitializeUI(inUseConfigurations));
        }

        private void InitializeUI(HashSet<string> inUseConfigurations)
        {
            foreach (var workflowConfig in _settings.Configurations)
            {
                // The first configuration becomes root when the settings name none; once a
                // non-empty name is set, later iterations leave it unchanged.
                if (string.IsNullOrEmpty(_settings.RootConfigurationName))
                {
                    _settings.RootConfigurationName = workflowConfig.Name;
                }

                var workflowConfigViewModel = new WorkflowConfigurationViewModel(workflowConfig);
                workflowConfigViewModel.IsInUse = inUseConfigurations.Contains(workflowConfig.Name);

                if (_settings.RootConfigurationName == workflowConfig.Name)
                {
                    _rootConfigInUse = workflowConfigViewModel.IsInUse;
                }

                _configurations.Add(workflowConfigViewModel);
            }
            // At least one configuration exists here, because Initialize creates one when there
            // are none; selecting it loads the editor fields and sets CanEdit.
            this.SelectedConfiguration = _configurations.First();

            this.DeleteConfigCommand.NotifyCanExecuteChanged();
            this.ChangeRootConfigurationCommand.NotifyCanExecuteChanged();
        }

        public WorkflowApprovalType SelectedApprovalType
        {
            get
            {
                return _selectedApprovalType;
            }
            set
            {
                if (_selectedApprovalType != value)
                {
                    _selectedApprovalType = value;

                    // AllSerial is the only type for which MoveUp and MoveDown are enabled, so the
                    // sort is cleared to show the stored sequence; other types show approvers by
                    // display name.
                    if (_selectedApprovalType == WorkflowApprovalType.AllSerial)
                    {
                        _approversView.SortDescriptions.Clear();
                    }
                    else
                    {
                        AddDisplayNameSortForApprovers();
                    }

                    this.OnPropertyChanged("SelectedApprovalType");
                    this.MoveUpCommand.NotifyCanExecuteChanged();
                    this.MoveDownCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public SubjectViewModel SelectedApprover
        {
            get
            {
                return _selectedApprover;
            }
            set
            {
                // Commands that depend on the selected approver re-check when the selection
                // changes.
                if (base.SetProperty(ref _selectedApprover, value))
                {
                    this.DeleteUserCommand.NotifyCanExecuteChanged();
                    this.MoveUpCommand.NotifyCanExecuteChanged();
                    this.MoveDownCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public SubjectViewModel SelectedAvailableApprover
        {
            get
            {
                return _selectedAvailableApprover;
            }
            set
            {
                base.SetPropertyAndNotifyCanExecuteChanged(ref _selectedAvailableApprover, value, AddUserCommand);
            }
        }


        public WorkflowConfigurationViewModel SelectedConfiguration
        {
            get
            {
                return _selectedConfiguration;
            }
            set
            {
                if (_selectedConfiguration != value)
                {
                    // Order matters: the editor fields still hold the old configuration's values,
                    // so they are written back before switching. Loading first would overwrite
                    // them and lose the edits. On the first selection the old value is null and
                    // nothing is written.
                    ApplyViewModelToConfiguration(_selectedConfiguration);
                    _selectedConfiguration = value;
                    this.OnPropertyChanged("SelectedConfiguration");
                    LoadWorkflowConfiguration(value.Configuration);
                    this.DeleteConfigCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public string ConfigurationName
        {
            get
            {
                return _configurationName;
            }
            set
            {
                if (base.SetProperty(ref _configurationName, value))
                {
                    // Renaming also updates the selected view model's Name at once, which
                    // GetUniqueName checks; the WorkflowConfiguration itself is renamed when the
                    // editor is written back.
                    _selectedConfiguration.Name = value;
                }
            }
        }

        public bool IsRootConfiguration
        {
            get
            {
                return _isRootConfiguration;
            }
            set
            {
                // Only the flag changes here; _settings.RootConfigurationName is updated when
                // ApplyViewModelToConfiguration writes the editor back.
                if (base.SetProperty(ref _isRootConfiguration, value))
                {
                    this.DeleteConfigCommand.NotifyCanExecuteChanged();
                    this.ChangeRootConfigurationCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public bool IsAutoSelfApprovalEnabled
        {
            get
            {
                return _isAutoSelfApprovalEnabled;
            }            
            set
            {
                base.SetProperty(ref _isAutoSelfApprovalEnabled, value);
            }
        }

        public ICollectionView Approvers
        {
            get { return _approversView; }
        }

        public ObservableCollection<SubjectViewModel> AvailableApprovers
        {
            get { return _availableApprovers; }
        }

        public ObservableCollection<WorkflowConfigurationViewModel> Configurations
        {
            get { return _configurations; }
        }

        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                // CanEdit gates every editing command except AddConfigCommand and
                // ApplyChangesCommand, so all the gated ones re-check.
                if (base.SetProperty(ref _canEdit, value))
                {
                    this.AddUserCommand.NotifyCanExecuteChanged();
                    this.DeleteUserCommand.NotifyCanExecuteChanged();
                    this.DeleteConfigCommand.NotifyCanExecuteChanged();
                    this.MoveUpCommand.NotifyCanExecuteChanged();
                    this.MoveDownCommand.NotifyCanExecuteChanged();
                    this.ChangeRootConfigurationCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                base.SetProperty(ref _statusText, value);
            }
        }

        /// <summary>
        /// After ApplyChanges, Configurations here is a deferred Select over _configurations, so it
        /// reflects that collection at the time it is enumerated.
        /// </summary>
        public WorkflowSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        public IRelayCommand AddUserCommand
        {
            get
            {
                if (_addUserCommand == null)
                {
                    _addUserCommand = new RelayCommand(AddUser, CanAddUser);
                }
                return _addUserCommand;
            }
        }

        public IRelayCommand DeleteUserCommand
        {
            get
            {
                if (_deleteUserCommand == null)
                {
                    _deleteUserCommand = new RelayCommand(DeleteUser, CanDeleteUser);
                }
                return _deleteUserCommand;
            }
        }

        public IRelayCommand AddConfigCommand
        {
            get
            {
                if (_addConfigCommand == null)
                {
                    _addConfigCommand = new RelayCommand(AddConfig);
                }
                return _addConfigCommand;
            }
        }

        public IRelayCommand DeleteConfigCommand
        {
            get
            {
                if (_deleteConfigCommand == null)
                {
                    _deleteConfigCommand = new RelayCommand(DeleteConfig, CanDeleteConfig);
                }
                return _deleteConfigCommand;
            }
        }

        public IRelayCommand ApplyChangesCommand
        {
            get
            {
                if (_applyChangesCommand == null)
                {
                    _applyChangesCommand = new RelayCommand(ApplyChanges);
                }
                return _applyChangesCommand;
            }
        }

        public IRelayCommand MoveUpCommand
        {
            get
            {
                if (_moveUpCommand == null)
                {
                    _moveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
                }
                return _moveUpCommand;
            }
        }

        public IRelayCommand MoveDownCommand
        {
            get
            {
                if (_moveDownCommand == null)
                {
                    _moveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
                }
                return _moveDownCommand;
            }
        }

        public IRelayCommand ChangeRootConfigurationCommand
        {
            get
            {
                if (_changeRootConfigurationCommand == null)
                {
                    _changeRootConfigurationCommand = new RelayCommand(ChangeRootConfiguration, CanChangeRoot);
                }
                return _changeRootConfigurationCommand;
            }
        }

        private void AddUser()
        {
            // Add runs before Remove so that both calls read the same SelectedAvailableApprover,
            // even if removal from the bound list clears the selection. MoveDown re-checks because
            // the approver that was last may now have one after it.
            _approvers.Add(SelectedAvailableApprover);
            _availableApprovers.Remove(SelectedAvailableApprover);
            this.MoveDownCommand.NotifyCanExecuteChanged();
        }

        private bool CanAddUser()
        {
            return this.CanEdit && SelectedAvailableApprover != null;
        }

        private void DeleteUser()
        {
            // Same ordering as AddUser: the approver is added back before it is removed, so both
            // calls read the same selection.
            _availableApprovers.Add(SelectedApprover);
            _approvers.Remove(SelectedApprover);
        }

        private bool CanDeleteUser()
        {
            return this.CanEdit && SelectedApprover != null;
        }

        private void AddConfig()
        {
            var workflowConfig = new WorkflowConfiguration { Name =  GetUniqueName() };
            var workflowConfigViewModel = new WorkflowConfigurationViewModel(workflowConfig);
            _configurations.Add(workflowConfigViewModel);
            // Selecting the new configuration writes back the current one's edits and loads the
            // empty one into the editor.
            this.SelectedConfiguration = workflowConfigViewModel;

            this.DeleteConfigCommand.NotifyCanExecuteChanged();
        }

        private void DeleteConfig()
        {
            int i = _configurations.IndexOf(_selectedConfiguration);

            if (i >= 0)
            {
                // Picks the neighbor to select: the previous one, else the next. For example, with
                // [A, B, C], deleting B (i 1) selects A and then removes index 1, leaving [A, C];
                // deleting A (i 0) selects B and leaves [B, C]. Selecting first writes the editor
                // state back and loads the neighbor while index i still points at the deleted
                // entry.
                int change = (i > 0) ? i - 1 : (_configurations.Count > 1 ? i + 1 : i);

                this.SelectedConfiguration = _configurations[change];
                _configurations.RemoveAt(i);
                this.DeleteConfigCommand.NotifyCanExecuteChanged();

            }
        }

        private bool CanDeleteConfig()
        {
            // The root configuration and the last remaining one cannot be deleted, so DeleteConfig
            // does not remove the final entry through this command.
            return (this.CanEdit && !IsRootConfiguration && 
                    SelectedConfiguration != null && _configurations.Count > 1);
        }

        private void ApplyChanges()
        {
            // The current configuration's edits exist only in the editor fields until they are
            // written back here.
            ApplyViewModelToConfiguration(_selectedConfiguration);
            _settings.Configurations = _configurations.Select(x => x.Configuration);
            OnClosing();
        }

        private void MoveUp()
        {
            int i = _approvers.IndexOf(this.SelectedApprover);
            // Enabled only for AllSerial, where the view sort is cleared, so the collection index
            // matches the displayed position. For example, [X, Y, Z] with Y selected moves index 1
            // to 0, giving [Y, X, Z].
            _approvers.Move(i, i - 1);
            this.MoveUpCommand.NotifyCanExecuteChanged();
            this.MoveDownCommand.NotifyCanExecuteChanged();
        }

        private bool CanMoveUp()
        {
            return
                this.SelectedApprovalType == WorkflowApprovalType.AllSerial
                && this.CanEdit
                && this.SelectedApprover != null
                && this._approvers.IndexOf(this.SelectedApprover) > 0;
        }

        private void MoveDown()
        {
            int i = _approvers.IndexOf(SelectedApprover);
            // For example, [X, Y, Z] with Y selected moves index 1 to 2, giving [X, Z, Y];
            // MoveDown then disables because Y is last.
            _approvers.Move(i, i + 1);
            this.MoveUpCommand.NotifyCanExecuteChanged();
            this.MoveDownCommand.NotifyCanExecuteChanged();
        }

        private bool CanMoveDown()
        {
            return
                this.SelectedApprovalType == WorkflowApprovalType.AllSerial
                && this.CanEdit
                && this.SelectedApprover != null
                && this._approvers.IndexOf(this.SelectedApprover) < (this._approvers.Count - 1);
        }

        private void ChangeRootConfiguration()
        {
            IsRootConfiguration = true;
        }

        private bool CanChangeRoot()
        {
            return 
                this.CanEdit 
                && !_isRootConfiguration
                && !_rootConfigInUse;
        }

        private void AddDisplayNameSortForApprovers()
        {
            _approversView.SortDescriptions.Add(new SortDescription(DisplayNameSortField, ListSortDirection.Ascending));
        }

        /// <summary>
        /// Runs synchronously despite its name; Initialize calls it on a worker task. It logs and
        /// returns null if the lookup throws.
        /// </summary>
        private IEnumerable<IWorkflowItem> FindAsync()
        {
            IEnumerable<IWorkflowItem> workflowItems = null;

            try
            {
                workflowItems = _dataHelper.FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria.Approver);
            }
            catch (Exception exception)
            {
                Logging.Logger.Error("Unexpected exception in FindAsync.", exception);
            }

            return workflowItems;
        }

        private void LoadWorkflowConfiguration(WorkflowConfiguration workflowConfig)
        {
            if (workflowConfig != null)
            {
                this.ConfigurationName = workflowConfig.Name;
                this.SelectedApprovalType = workflowConfig.ApprovalType;
                this.IsRootConfiguration = workflowConfig.Name == _settings.RootConfigurationName;

                _approvers.Clear();
                // Approvers are looked up by id. Ids that FindUser cannot resolve are skipped, and
                // since ApplyViewModelToConfiguration rebuilds the approver list from _approvers,
                // those ids drop out of the configuration when it is written back.
                foreach (Guid guid in workflowConfig.WorkflowApproverIds)
                {
                    Subject approver = _dataHelper.FindUser(guid);

                    if (approver != null)
                    {
                        _approvers.Add(new SubjectViewModel(approver));
                    }
                }

                if (this.SelectedApprovalType == WorkflowApprovalType.Any)
                {
                    AddDisplayNameSortForApprovers();
                }

                _availableApprovers.Clear();
                // Users who already approve this configuration are excluded; the rest are offered
                // if they are administrators or pass the approve-workflow permission check.
                var approverIds = new HashSet<Guid>(workflowConfig.WorkflowApproverIds);

                foreach (var user in _dataHelper.Users.Where(x => !approverIds.Contains(x.UniqueId) && (x.IsAdministrator || PermissionsManager.CanApproveWorkflowEnabled(x, _dataHelper))))
                {
                    _availableApprovers.Add(new SubjectViewModel(user));
                }

                // A configuration already used by workflow items is read-only, and StatusText then
                // carries CannotEditResourceKey.
                this.CanEdit = _selectedConfiguration != null ? !_selectedConfiguration.IsInUse : false;
                this.StatusText = this.CanEdit ? null : CannotEditResourceKey;
                this.IsAutoSelfApprovalEnabled = workflowConfig.IsAutoSelfApprovalEnabled;
            }
        }

        private void ApplyViewModelToConfiguration(WorkflowConfigurationViewModel workflowConfigViewModel)
        {
            if (workflowConfigViewModel != null && workflowConfigViewModel.Configuration != null)
            {
                var workflowConfig = workflowConfigViewModel.Configuration;
                // These fields must still describe workflowConfigViewModel; the
                // SelectedConfiguration setter ensures this by calling here before loading a new
                // configuration.
                workflowConfig.Name = _configurationName;
                workflowConfig.ApprovalType = _selectedApprovalType;

                List<WorkflowUser> workflowApprovers = new List<WorkflowUser>();

                // Copies _approvers in its underlying order, not the sorted view order, which
                // keeps the sequence set with MoveUp and MoveDown. Subjects that are not User
                // objects get a null email address.
                foreach (var approver in _approvers)
                {
                    var account = approver.Account;
                    User user = account as User;

                    var app = new WorkflowUser
                    {
                        UniqueId = account.UniqueId,
                        Name = account.Name,
                        Description = account.Description,
                        EmailAddress = user != null ? user.EmailAddress : null
                    };

                    workflowApprovers.Add(app);
                }

                workflowConfig.WorkflowApprovers = workflowApprovers;

                // Only sets the root name; a configuration not marked root leaves the current root
                // name as it is.
                if (_isRootConfiguration)
                {
                    _settings.RootConfigurationName = _configurationName;
                }

                workflowConfig.IsAutoSelfApprovalEnabled = _isAutoSelfApprovalEnabled;
            }
        }

        private string GetUniqueName()
        {
            var newName = NewConfigDefaultNameRoot;
            var i = 1;

            // Tries the base name, then appends a number with no space. For example, with New
            // Configuration and New Configuration1 taken, the loop tries both and returns New
            // Configuration2.
            while (_configurations.Any(x => x.Name == newName))
            {
                newName = NewConfigDefaultNameRoot + (i);
                i++;
            }

            return newName;
        }

        /// <summary>
        /// Raised by ApplyChanges after the edits are stored in Settings.
        /// </summary>
        public event EventHandler<EventArgs> Closing;

        private void OnClosing()
        {
            var handler = this.Closing;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
