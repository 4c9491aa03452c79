/*
 * Lists the configurable sign apps scheduled on a channel and brokers their configuration dialogs.
 * The constructor keeps the channel and a clone of it. Find runs FindAsync on a background task:
 * it assembles a playlist from the clone and gathers every configurable ScheduledSignApp with a
 * cached configure permission. It also makes sure the clone holds a configuration for each app,
 * and adds row view models to Results through the UI dispatcher. Dialogs are requested by raising
 * events that the view handles. A dialog that is not cancelled copies the clone's configuration
 * into the real channel; a cancelled one reverts any working copy. RefreshFromDataProvider reloads
 * and re-clones the channel before searching again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.Workflow;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;


namespace ContentManager.UI.Apps
{
    public abstract class AppConfigurationsListViewModelBase : ViewModelBase
    {
        private const string StatusTextPropertyName = "StatusText";
        private const string SelectedItemPropertyName = "SelectedItem";

        /// <summary>
        /// Bound by the view; FindAsync only changes it through the UI dispatcher.
        /// </summary>
        private readonly ObservableCollection<ChannelAppConfigurationViewModel> _results = new ObservableCollection<ChannelAppConfigurationViewModel>();
        private readonly HashSet<ScheduledSignApp> _scheduledSignApps = new HashSet<ScheduledSignApp>();
        /// <summary>
        /// Maps an app id to whether the current user may configure it. Entries are overwritten on
        /// each search but never removed.
        /// </summary>
        private readonly Dictionary<Guid, bool> _scheduledSignAppPermissions = new Dictionary<Guid, bool>();
        private readonly Size _previewSize;
        private readonly IDataProviderHelper _dataHelper;

        private Channel _channel;
        /// <summary>
        /// Dialogs edit this clone. The original _channel is updated only in
        /// HandleAppConfigurationChanged, once a dialog is accepted.
        /// </summary>
        private Channel _cloneChannel;
        private ChannelAppConfigurationViewModel _selectedItem;
        private ICommand _viewCommand;
        private ICommand _closeCommand;
        private string _statusText = string.Empty;
        
        protected AppConfigurationsListViewModelBase(IDataProviderHelper dataHelper, Channel channel, Size previewSize)
        {
            _dataHelper = dataHelper;
            _channel = channel;
            // Cloning keeps dialog edits away from the real channel until they are accepted.
            _cloneChannel = (Channel)channel.Clone();
            _previewSize = previewSize;
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so repeated status writes from
                // FindAsync stay quiet.
                if (value != _statusText)
                {
                    _statusText = value;
                    RaisePropertyChanged(StatusTextPropertyName);
                }
            }
        }

        public ObservableCollection<ChannelAppConfigurationViewModel> Results
        {
            get
            {
                return _results;
            }
        }

        public IDataProviderHelper DataHelper
        {
            get
            {
                return _dataHelper;
            }
        }

        public ChannelAppConfigurationViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Fires on null to non-null, non-null to null, or a different app id. A new row
                // object with the same id is ignored, which is why FindAsync clears the selection
                // before restoring it.
                if ((value == null && _selectedItem != null) ||
                    (value != null && _selectedItem == null) ||
                    (value != null && value.ScheduledAppUniqueId != _selectedItem.ScheduledAppUniqueId))
                {
                    _selectedItem = value;                    
                    RaisePropertyChanged(SelectedItemPropertyName);
                }
            }
        }

        public ICommand ViewCommand
        {
            get
            {
                if (_viewCommand == null)
                {
                    _viewCommand = new RelayCommand(ViewConfiguration, () => CanViewConfiguration());
                }
                return _viewCommand;
            }
        }

        protected abstract bool CanViewConfiguration();


        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // No CanExecute is supplied, so Close is always enabled.
                    _closeCommand = new RelayCommand(OnClosing, false);
                }
                return _closeCommand;
            }
        }

        public void Find()
        {
            // Fire and forget. FindAsync catches its own exceptions and reports them through
            // StatusText.
            Task.Factory.StartNew(() => FindAsync());
        }

        public void RefreshFromDataProvider()
        {
            // The clone is rebuilt from the freshly loaded channel, so any unaccepted edits on the
            // old clone are dropped.
            _channel = DataHelper.FindChannel(_channel.UniqueId);
            _cloneChannel = (Channel)_channel.Clone();
            Find();
        }

        public void HandleAppConfigurationChanged(Guid schAppId, bool notify = true)
        {
            ChannelAppConfigurationViewModel workflowItemVM = _results.FirstOrDefault(x => x.ScheduledAppUniqueId == schAppId);
            ChannelSignAppConfiguration workingCopy = _cloneChannel.ScheduledAppConfigurations[schAppId];
            // Copies the clone's configuration for this app into the real channel.
            _channel.SetScheduledAppConfiguration(schAppId, workingCopy, true);

            if (workflowItemVM != null)
            {
                // The row takes its status from the underlying workflow item and its name from the
                // configuration's DisplayName.
                workflowItemVM.WorkflowStatus = workflowItemVM.WorkflowItem.WorkflowStatus;
                workflowItemVM.DisplayName = workingCopy.DisplayName;
                if (notify)
                {
                    OnWorkflowItemChanged(workflowItemVM.WorkflowItem);
                }
            }
        }

        protected Channel CloneChannel
        {
            get
            {
                return _cloneChannel;
            }
        }

        protected Size PreviewSize
        {
            get
            {
                return _previewSize;
            }
        }
                
        /// <summary>
        /// Raises ShowAppConfigurationDialog and waits for the handler to set
        /// ConfigurationDialogResult. Any result other than Cancel, including RequestApproval,
        /// counts as accepting the edits.
        /// </summary>
        protected void ShowSignAppConfigurationDialog(ScheduledSignApp schApp,
            ChannelSignAppConfiguration workingCopy, Channel channel, bool isReadOnly)
        {
            var args = new ShowAppConfigurationDialogEventArgs(channel, schApp, isReadOnly);
            OnShowAppConfigurationDialog(args);
            if (args.ConfigurationDialogResult != Apps.ConfigurationDialogResult.Cancel)
            {
                // notify is false, so no WorkflowItemChanged event is raised on this path.
                HandleAppConfigurationChanged(schApp.UniqueId, false); // turn clone config into working copy                
                if (args.ConfigurationDialogResult == Apps.ConfigurationDialogResult.RequestApproval)
                {
                    RequestApproval();
                }
            }
            else
            {
                // Destroy working copy.
                if (workingCopy != null)
                {
                    // workingCopy is non-null only when Configure created one for an approved
                    // item.
                    this._dataHelper.RevertToApproved(workingCopy);
                }
            }
        }

        protected bool CanConfigureScheduledApp(Guid schAppId)
        {
            bool canConfigure;
            // Ids the last search did not record, such as apps no longer scheduled, count as not
            // configurable.
            if (!_scheduledSignAppPermissions.TryGetValue(schAppId, out canConfigure))
            {
                canConfigure = false;
            }
            return canConfigure;
        }
                 
        protected ScheduledSignApp ScheduledAppForId(Guid schAppId)
        {
            return _scheduledSignApps.FirstOrDefault(x => x.UniqueId == schAppId);            
        }
        
        protected void RequestApproval()
        {
            // Uses the current selection, not the app passed to the dialog; both are the same when
            // the call comes from ShowSignAppConfigurationDialog.
            var schItem = SelectedItem.WorkflowItem;
            if (schItem != null)
            {
                var wfRequestViewModel = new WorkflowRequestViewModel(DataHelper, schItem, _previewSize);
                OnShowWorkflowRequestDialog(new WorkflowRequestViewModelEventArgs(wfRequestViewModel));
            }
        }

        //  ==============================
        //  ShowWorkflowRequestDialog event & helper
        public event EventHandler<WorkflowRequestViewModelEventArgs> ShowWorkflowRequestEventDialog;

        private void OnShowWorkflowRequestDialog(WorkflowRequestViewModelEventArgs args)
        {
            ShowWorkflowRequestEventDialog?.Invoke(this, args);
        }
        //  ==============================   

        //  ==============================
        //  ShowAppConfigurationDialog event & helper
        public event EventHandler<ShowAppConfigurationDialogEventArgs> ShowAppConfigurationDialog;

        private void OnShowAppConfigurationDialog(ShowAppConfigurationDialogEventArgs args)
        {
            ShowAppConfigurationDialog?.Invoke(this, args);
        }
        //  ==============================   

        private void ViewConfiguration()
        {
            var wfItem = SelectedItem.WorkflowItem;
            if (wfItem != null)
            {
                var schApp = _scheduledSignApps.FirstOrDefault(x => x.UniqueId == SelectedItem.ScheduledAppUniqueId);
                if (schApp != null)
                {
                    // Read-only and with no working copy, so a cancelled view reverts nothing. A
                    // non-cancel result still copies the clone's configuration into the channel.
                    Channel localClone = _cloneChannel;
                    ShowSignAppConfigurationDialog(schApp, null, localClone, true);
                }
            }
        }

        //  ==============================
        //  Closing event & helper
        public event EventHandler Closing;

        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }
        //  ==============================

        private void FindAsync()
        {
            try
            {
                // Runs on a background thread; the Results changes below are marshalled to the UI
                // thread.
                StatusText = "Searching for app configurations...";

                ChannelAppConfigurationViewModel currentSelection = SelectedItem;
                if (currentSelection != null)
                {
                    // Clearing the selection first makes the later restore count as a change in
                    // the SelectedItem setter, even though the id is the same.
                    SelectedItem = null;
                }

                // The clear is queued on the dispatcher ahead of the adds, so they run in that
                // order.
                DispatcherHelper.CheckBeginInvokeOnUI(() => _results.Clear());

                Playlist pl = Playlist.Assemble(_cloneChannel);
                // _scheduledSignApps is cleared first, so a repeated search lists only the apps
                // found in this run.
                _scheduledSignApps.Clear();
                pl.IterateScheduledContent(OnFindScheduledApp);

                // Maps each app name to a pair of (total apps with that name, numbered so far),
                // used to number duplicates.
                var nameCounts = _scheduledSignApps.GroupBy((ScheduledSignApp k) => k.Name).ToDictionary((IGrouping<string, ScheduledSignApp> g) => g.Key, (IGrouping<string, ScheduledSignApp> g) => new Tuple<int, int>(g.Count(), 0));
                foreach (ScheduledSignApp scheduledSignApp in _scheduledSignApps)
                {
                    ChannelSignAppConfiguration config;
                    if (!_cloneChannel.ScheduledAppConfigurations.TryGetValue(scheduledSignApp.UniqueId, out config))
                    {
                        config = new ChannelSignAppConfiguration();
                        // Apps without a stored configuration get an empty one on the clone, so
                        // later indexer lookups by id succeed.
                        _cloneChannel.SetScheduledAppConfiguration(scheduledSignApp.UniqueId, config, true);
                    }
                    // A Machine gets the label Player and any other channel gets Channel, for
                    // example "Clock (Channel: Main)".
                    config.Name = string.Format("{0} ({1}: {2})", scheduledSignApp.Name, _cloneChannel is Machine ? "Player" : "Channel", _cloneChannel.Name);
                    var tuple = nameCounts[scheduledSignApp.Name];

                    var itemName = !string.IsNullOrWhiteSpace(config.DisplayName) ? config.DisplayName : scheduledSignApp.Name;
                    // When names repeat, the rows are numbered in enumeration order and
                    // DisplayName is ignored. For example, two apps named Clock become "Clock 1"
                    // and "Clock 2".
                    if (tuple.Item1 > 1)
                    {
                        var count = tuple.Item2 + 1;
                        nameCounts[scheduledSignApp.Name] = new Tuple<int, int>(tuple.Item1, count);
                        itemName = $"{scheduledSignApp.Name} {count}";
                    }

                    AddWorkflowItem(new ChannelAppConfigurationViewModel(config, itemName, scheduledSignApp.UniqueId));
                }

                if (currentSelection != null)
                {
                    // Queued after the adds, so the new row with the previously selected id is
                    // already in Results when the lookup runs. If that app is gone, the selection
                    // stays null.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => SelectedItem = _results.FirstOrDefault(x => x.ScheduledAppUniqueId == currentSelection.ScheduledAppUniqueId));
                }

                StatusText = string.Empty;
            }
            catch (Exception e)
            {
                // Any failure ends the search with this status and a logged error; rows added so
                // far remain.
                StatusText = "Unexpected exception encountered - see application log file for details.";
                global::Logging.Logger.Error("Unexpected exception in FindAsync.", e);
            }
        }
        
        private void AddWorkflowItem(ChannelAppConfigurationViewModel workflowItemViewModel)
        {
            if (workflowItemViewModel != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => _results.Add(workflowItemViewModel));
            }
        }

        //  ==============================
        //  WorkflowItemChanged event & helper
        public event EventHandler<WorkflowItemEventArgs> WorkflowItemChanged;

        private void OnWorkflowItemChanged(IWorkflowItem wfItem)
        {
            WorkflowItemChanged?.Invoke(this, new WorkflowItemEventArgs(wfItem));
        }
        //  ==============================


        private void OnFindScheduledApp(ScheduledContent schItem, out bool keepGoing)
        {
            // Always true, so every scheduled item in the playlist is visited.
            keepGoing = true;

            ScheduledSignApp schApp = schItem as ScheduledSignApp;
            // Items that are not sign apps, or whose app is not configurable, are skipped and get
            // no permission entry.
            if (schApp != null && schApp.App.IsConfigurable)
            {
                _scheduledSignApps.Add(schApp);

                // Administrators bypass the per-app schedule permission check.
                bool canConfigure = _dataHelper.IsAdministrator || DataModel.Security.PermissionsManager.CanScheduleApp(
                    _dataHelper.User,
                    schApp.App,
                    schApp.Parent,
                    _dataHelper);
                _scheduledSignAppPermissions[schApp.UniqueId] = canConfigure;
            }
        }
    }
}
