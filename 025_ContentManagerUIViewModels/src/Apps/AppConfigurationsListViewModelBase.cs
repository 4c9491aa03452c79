/*
 * Lists the configurable sign apps scheduled on a channel and opens their configuration and
 * approval dialogs. It keeps the channel as loaded plus a cloned working copy. Searches, dialogs
 * and new configurations all operate on the clone, and HandleAppConfigurationChanged copies one
 * app's configuration back into the original. Find runs the search on a background task: it
 * assembles the clone's playlist, collects each configurable scheduled app with its permission,
 * and gives duplicate names a number. It then adds the result rows on the UI thread. Dialogs are
 * requested through events that the view must handle synchronously, setting the result on the
 * event arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using static Logging;

namespace ContentManager.UI.ViewModels.Apps
{
    public abstract class AppConfigurationsListViewModelBase : MvvmViewModelBase
    {
        private const string StatusTextPropertyName = "StatusText";
        private const string SelectedItemPropertyName = "SelectedItem";

        private readonly Size _previewSize;
        private readonly IDataProviderHelper _dataHelper;

        private string _statusText = string.Empty;

        /// <summary>
        /// The channel as loaded from the data provider. It is replaced only by
        /// RefreshFromDataProvider and changed by HandleAppConfigurationChanged.
        /// </summary>
        private Channel _channel;
        /// <summary>
        /// Working copy that receives unsaved edits and any configurations created for the UI
        /// during a search.
        /// </summary>
        private Channel _cloneChannel;

        private readonly ObservableCollection<ChannelAppConfigurationViewModel> _results =
            [];

        /// <summary>
        /// Filled by CollectScheduledApp during each search and cleared at the start of the next
        /// one.
        /// </summary>
        private readonly HashSet<ScheduledSignApp> _scheduledSignApps = [];
        /// <summary>
        /// Keyed by scheduled app id. An id that is missing here counts as not configurable.
        /// </summary>
        private readonly Dictionary<Guid, bool> _scheduledSignAppPermissions = [];

        private ChannelAppConfigurationViewModel? _selectedItem;

        private IRelayCommand? _viewCommand;
        private IRelayCommand? _closeCommand;

        protected AppConfigurationsListViewModelBase(IDataProviderHelper dataHelper, Channel channel, Size previewSize)
        {
            _dataHelper = dataHelper;
            _channel = channel;
            _cloneChannel = (Channel)channel.Clone();

            _previewSize = previewSize;
        }

        public event EventHandler<WorkflowRequestViewModelEventArgs>? ShowWorkflowRequestEventDialog;

        private void OnShowWorkflowRequestDialog(WorkflowRequestViewModelEventArgs args)
        {
            ShowWorkflowRequestEventDialog?.Invoke(this, args);
        }

        public event EventHandler<ShowAppConfigurationDialogEventArgs>? ShowAppConfigurationDialog;

        private void OnShowAppConfigurationDialog(ShowAppConfigurationDialogEventArgs args)
        {
            ShowAppConfigurationDialog?.Invoke(this, args);
        }

        public event EventHandler? Closing;

        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<WorkflowItemEventArgs>? WorkflowItemChanged;

        private void OnWorkflowItemChanged(IWorkflowItem wfItem)
        {
            this.WorkflowItemChanged?.Invoke(this, new WorkflowItemEventArgs(wfItem));
        }

        public IContentCreator? ContentCreator { get; set; }

        public IUserSettings? UserSettings { get; set; }

        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value, StatusTextPropertyName);
        }

        public ObservableCollection<ChannelAppConfigurationViewModel> Results => _results;

        public IDataProviderHelper DataHelper => _dataHelper;

        public ChannelAppConfigurationViewModel? SelectedItem
        {
            get => _selectedItem;
            // Assigns only when the null state changes or the ScheduledAppUniqueId differs.
            // Setting a different row object with the same id is ignored and raises no
            // notification. The null-forgiving access is reached only when both values are
            // non-null.
            set
            {
                if ((value == null && _selectedItem != null)
                    || (value != null && _selectedItem == null)
                    || (value != null && value.ScheduledAppUniqueId != _selectedItem!.ScheduledAppUniqueId))
                {
                    _selectedItem = value;
                    OnPropertyChanged(SelectedItemPropertyName);
                    OnSelectedItemChanged();
                }
            }
        }

        /// <summary>
        /// Hook for subclasses. It runs after the property-changed notification.
        /// </summary>
        protected virtual void OnSelectedItemChanged()
        {
            // do nothing here
        }

        public IRelayCommand ViewCommand
        {
            get
            {
                // Created on first access. Its enabled state comes from the subclass's
                // CanViewConfiguration.
                _viewCommand ??= new RelayCommand(ViewConfiguration, CanViewConfiguration);
                return _viewCommand;
            }
        }

        protected abstract bool CanViewConfiguration();

        public IRelayCommand CloseCommand
        {
            get
            {
                _closeCommand ??= new RelayCommand(OnClosing);
                return _closeCommand;
            }
        }

        public void Find()
        {
            // Fire-and-forget: the method returns before the search ends, and FindAsync reports
            // its outcome through StatusText.
            _ = Task.Factory.StartNew(() => FindAsync());
        }

        /// <summary>
        /// Reloads the channel by id and re-clones it, so any unsaved changes in the working copy
        /// are discarded before the new search.
        /// </summary>
        public void RefreshFromDataProvider()
        {
            _channel = DataHelper.FindChannel(_channel.UniqueId);
            _cloneChannel = (Channel)_channel.Clone();
            Find();
        }

        /// <summary>
        /// Copies the working copy's configuration for this app into the original channel. It then
        /// refreshes the matching row's status and display name. The indexer assumes the id already
        /// has a configuration in the clone. The row's WorkflowItem is assumed to be non-null.
        /// </summary>
        public void HandleAppConfigurationChanged(Guid schAppId, bool notify = true)
        {
            ChannelAppConfigurationViewModel? scheduledAppVm = _results.FirstOrDefault(x => x.ScheduledAppUniqueId == schAppId);

            ChannelSignAppConfiguration workingCopyConfig = _cloneChannel.ScheduledAppConfigurations[schAppId];

            _channel.SetScheduledAppConfiguration(schAppId, workingCopyConfig);

            if (scheduledAppVm != null)
            {
                scheduledAppVm.WorkflowStatus = scheduledAppVm.WorkflowItem!.WorkflowStatus;
                scheduledAppVm.DisplayName = workingCopyConfig.DisplayName;

                if (notify)
                {
                    OnWorkflowItemChanged(scheduledAppVm.WorkflowItem);
                }
            }
        }

        protected Channel CloneChannel => _cloneChannel;

        protected Size PreviewSize => _previewSize;

        protected void ShowSignAppConfigurationDialog(ScheduledSignApp schApp, ChannelSignAppConfiguration? workingCopy,
                Channel channel, bool isReadOnly)
        {
            // The event is raised synchronously, so ConfigurationDialogResult holds whatever the
            // handler set by the time the next line runs.
            ShowAppConfigurationDialogEventArgs args = new(channel, schApp, isReadOnly);

            OnShowAppConfigurationDialog(args);

            if (args.ConfigurationDialogResult != ConfigurationDialogResult.Cancel)   // Cancel or null
            {
                // Passes notify as false, so no WorkflowItemChanged event is raised on this path.
                HandleAppConfigurationChanged(schApp.UniqueId, false);

                if (args.ConfigurationDialogResult == ConfigurationDialogResult.RequestApproval)
                {
                    RequestApproval();
                }
            }
            else if (workingCopy != null) // we cancelled
            {
                // Only a cancelled dialog with a working copy is reverted. ViewConfiguration
                // passes null, so a read-only view never reverts anything.
                _dataHelper.RevertToApproved(workingCopy);
            }
        }

        /// <summary>
        /// Returns false for any id not recorded by the last search.
        /// </summary>
        protected bool CanConfigureScheduledApp(Guid schAppId)
        {
            if (!_scheduledSignAppPermissions.TryGetValue(schAppId, out bool canConfig))
            {
                canConfig = false;
            }

            return canConfig;
        }

        protected ScheduledSignApp? ScheduledAppForId(Guid schAppId)
        {
            return _scheduledSignApps.FirstOrDefault(x => x.UniqueId == schAppId);
        }

        /// <summary>
        /// Assumes SelectedItem is set. The dialog is requested only when the selected row has a
        /// workflow item.
        /// </summary>
        protected void RequestApproval()
        {
            if (SelectedItem!.WorkflowItem != null)
            {
                var workflowRequestVm = new WorkflowRequestViewModel(DataHelper, SelectedItem.WorkflowItem, _previewSize);
                OnShowWorkflowRequestDialog(new WorkflowRequestViewModelEventArgs(workflowRequestVm));
            }
        }

        /// <summary>
        /// Opens the selected app's configuration read-only against the working copy. Nothing
        /// happens if the app is absent from the last search results.
        /// </summary>
        private void ViewConfiguration()
        {
            if (SelectedItem!.WorkflowItem != null)
            {
                ScheduledSignApp? schAppToConfigure = _scheduledSignApps.FirstOrDefault(x => x.UniqueId == SelectedItem.ScheduledAppUniqueId);

                if (schAppToConfigure != null)
                {
                    Channel localCopy = _cloneChannel;

                    ShowSignAppConfigurationDialog(schAppToConfigure, null, localCopy, true);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. Collection changes and the re-selection are dispatched to the
        /// UI thread, while StatusText is set directly. The previous selection is cleared first and
        /// restored by id at the end. Any exception sets an error status and is logged, and the
        /// list may be left partly filled.
        /// </summary>
        private void FindAsync()
        {
            try
            {
                StatusText = "Searching for app configurations...";

                ChannelAppConfigurationViewModel? currentSelection = SelectedItem;

                if (currentSelection != null)
                {
                    SelectedItem = null;
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Queued to the UI thread before the adds below, so the old rows are removed
                    // before the new ones appear.
                    _results.Clear();
                });

                // Assembled from the clone so that unsaved edits in the working copy are reflected
                // in the list.
                Playlist resolvedPlaylist = Playlist.Assemble(_cloneChannel);

                // Clears the set and permission map first, so only apps from this search are
                // listed.
                _scheduledSignApps.Clear();
                _scheduledSignAppPermissions.Clear();
                resolvedPlaylist.IterateScheduledContent(CollectScheduledApp);

                // Build a lookup of unique name->(count,1)
                // We'll replace names if there is a duplicate
                // The tuple(count,n) has count for the total number of occurrences of name,
                //  and n will be inc'd for each replacement (2...n).
                Dictionary<string, Tuple<int, int>> uniqueNames = _scheduledSignApps.GroupBy(k => k.Name).ToDictionary(g => g.Key, g => new Tuple<int, int>(g.Count(), 0));

                // Add the view model items
                foreach (var schApp in _scheduledSignApps)
                {
                    // In the absence of a config, crete a dummy, in memory config for the UI [it gets saved with the channel if user commits changes]
                    if (!_cloneChannel.ScheduledAppConfigurations.TryGetValue(schApp.UniqueId, out ChannelSignAppConfiguration? appConfig))
                    {
                        appConfig = new ChannelSignAppConfiguration();
                        // The placeholder is stored only in the clone, not in the original
                        // channel.
                        _cloneChannel.SetScheduledAppConfiguration(schApp.UniqueId, appConfig);
                    }

                    // Rewritten on every search. For example, app "Clock" on a Machine named
                    // "Lobby" becomes "Clock (Channel: Lobby)". On any other channel type the word
                    // is "Takeover".
                    appConfig.Name = $"{schApp.Name} ({(_cloneChannel is Machine ? "Channel" : "Takeover")}: {_cloneChannel.Name})";

                    // Determine if we need to adjust the name: blue, red, blue, red => blue, red, blue 2, red 2, etc
                    Tuple<int, int> t = uniqueNames[schApp.Name];

                    // A non-blank display name from the configuration is preferred. It is replaced
                    // below whenever the app name is shared.
                    string? preferredName = !string.IsNullOrWhiteSpace(appConfig.DisplayName) ? appConfig.DisplayName : schApp.Name;

                    if (t.Item1 > 1)    // more than one with this name...
                    {
                        // Numbering follows the set's enumeration order and starts at 1. With two
                        // apps named "Clock", the counters go from (2,0) to (2,1) and then (2,2),
                        // giving "Clock 1" and "Clock 2". Any saved display name is ignored for
                        // those apps.
                        int m = t.Item2 + 1;

                        uniqueNames[schApp.Name] = new Tuple<int, int>(t.Item1, m);

                        preferredName = $"{schApp.Name} {m}";
                    }

                    AddWorkflowItem(new ChannelAppConfigurationViewModel(appConfig, preferredName, schApp.UniqueId));
                }

                if (currentSelection != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        SelectedItem = _results.FirstOrDefault(x=>x.ScheduledAppUniqueId == currentSelection.ScheduledAppUniqueId);
                    });
                }

                StatusText = string.Empty;
            }
            catch (Exception e1)
            {
                StatusText = "Unexpected exception encountered - see application log file for details.";

                Logger.Error("Unexpected exception in FindAsync.", e1);
            }
        }

        /// <summary>
        /// A null row is ignored. The add is queued to the UI thread because Results is bound by
        /// the view.
        /// </summary>
        private void AddWorkflowItem(ChannelAppConfigurationViewModel workflowItemViewModel)
        {
            if (workflowItemViewModel != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _results.Add(workflowItemViewModel);
                });
            }
        }

        /// <summary>
        /// Called by the playlist for each scheduled item. Only scheduled sign apps whose app is
        /// configurable are recorded. Administrators can always configure; other users need
        /// PermissionsManager.CanScheduleApp for the app and its parent. keepGoing is always true,
        /// so the whole playlist is visited.
        /// </summary>
        private void CollectScheduledApp(ScheduledContent schItem, out bool keepGoing)
        {
            if (schItem is ScheduledSignApp schApp && schApp.App.IsConfigurable)
            {
                _scheduledSignApps.Add(schApp);

                bool canConfigure = DataHelper.IsAdministrator
                    || PermissionsManager.CanScheduleApp(DataHelper.User, schApp.App, schApp.Parent, DataHelper);

                _scheduledSignAppPermissions[schApp.UniqueId] = canConfigure;
            }

            keepGoing = true;
        }
    }
}
