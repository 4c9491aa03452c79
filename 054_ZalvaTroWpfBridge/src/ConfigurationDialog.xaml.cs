/*
 * Hosts the player configuration window and connects a ContentPlayerCore to the device, profile,
 * channel selection and channel configuration controls. The view models ask for work by sending
 * MVVM Light Messenger messages, and the handlers here do it: service commands, file dialogs, disk
 * cache deletion and channel export. Saving takes two messages. BeforeSaveMessage shows a status
 * window and fills the shared save state from the service, then SaveMessage sends that state
 * asynchronously, and the completion comes back on the UI thread. Core events are subscribed in
 * Window_Loaded and removed in OnClosed. Callbacks from other threads re-post themselves through
 * Dispatcher.BeginInvoke before they touch any view model.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using ZalvaTro.WpfBridge.Controls;
using ZalvaTro.WpfBridge.Dialogs;
using static Logging;
using ZalvaTro.PlayerManagerLink;
using ZALVATRO.PlayerSoftwareUpdate;
using ZALVATRO.PlayerCache;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;

namespace ZalvaTro.WpfBridge
{
    /// <summary>Interaction logic for ConfigurationDialog.xaml</summary>
    public partial class ConfigurationDialog
    {
        #region Fields

        /// <summary>
        /// Tracks the player service named by ContentPlayerServiceMessageSender.ServiceName. Its
        /// status and toggle work runs on thread-pool tasks, so its three events are handled by
        /// methods that re-dispatch to the UI thread.
        /// </summary>
        private readonly PlayerServiceModel _serviceModel;
        /// <summary>
        /// Set only by the constructor that takes a core. After the parameterless constructor it is
        /// null, and every handler that uses the core depends on the other constructor having run.
        /// </summary>
        private readonly ContentPlayerCore _core;
        /// <summary>
        /// Pairs of description and pattern for the export save dialog. The first pair covers both
        /// .ds and .zip, matching the dialog's DefaultExt of .ds.
        /// </summary>
        private const string SignFileFilter = "Signs (*.ds;*.zip)|*.ds;*.zip|Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";
        /// <summary>
        /// Created lazily by the first save and reused while open. CloseStatusWindow sets it back
        /// to null because a WPF window that has been closed cannot be shown again.
        /// </summary>
        private StatusWindow _statusWindow;


        #endregion

        #region Constructors

        /// <summary>
        /// Only loads the XAML. The child controls and their view models used by the other
        /// constructor exist once this has run.
        /// </summary>
        public ConfigurationDialog() { InitializeComponent(); }

        /// <summary>
        /// Chains to this() so the named child controls exist before their view models are wired
        /// and read below.
        /// </summary>
        public ConfigurationDialog(ContentPlayerCore core) : this()
        {
            _core = core ?? throw new ArgumentNullException(nameof(core));

            // The profile view model gets the same channel selection view model as the channel
            // list, so the two share one set of channels.
            _profileConfigurationControl.ViewModel = new ProfileConfigurationViewModel(
                _core.ProfileSettings.ProfileName,
                false,
                _channelSelectionControl.ViewModel
            );

            // The dialog view model aggregates the three child view models. IsOnPlayerMachine is
            // the negation of the core's IsTopMostWindow flag.
            var vm = new ConfigurationDialogViewModel(_deviceConfigurationControl.ViewModel,
                                                      _profileConfigurationControl.ViewModel,
                                                      _channelSelectionControl.ViewModel)
            {
                IsOnPlayerMachine = !_core.IsTopMostWindow
            };
            // The same instance is exposed through the property and used as the binding
            // DataContext, so code and XAML act on one view model.
            ViewModel  = vm;
            DataContext = vm;

            // The activator is handed to the About view. OnClosed calls ClearLicenseActivator on
            // the core when the dialog goes away.
            _aboutControl.ViewModel.LicenseActivator = core.LicenseActivator;
            _aboutControl.ViewModel.SetLicenseState(core.LicenseState);

            // Keeps the channel configuration panel pointed at the selected channel. The handler
            // is removed again in OnClosed.
            _channelSelectionControl.ViewModel.PropertyChanged += ChannelSelectionViewModel_PropertyChanged;
            // The service model's three events each have a handler that marshals to the UI thread
            // before it writes to the view model.
            _serviceModel = new(ContentPlayerServiceMessageSender.ServiceName);
            _serviceModel.StatusChanged += ServiceModel_StatusChanged;
            _serviceModel.ToggleServiceError += ServiceModel_ToggleServiceError;
            _serviceModel.IsTogglingServiceChanged += ServiceModel_IsTogglingServiceChanged;

            // Each message type the view models send is routed to one handler here. OnClosed
            // removes every registration at once with Messenger.Default.Unregister(this).
            Messenger.Default.Register<MessageInfo>(this, MvvmToWpf.HandleErrorMessage);
            Messenger.Default.Register<MessageCustomConfigurationDialog>(this, MvvmToWpf.HandleCustomMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.CloseMessage>(this, HandleCloseMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.StartTaskManagerMessage>(this, HandleStartTaskManagerMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.UpdateServiceStatusMessage>(this, HandleUpdateServiceStatusMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.ToggleServiceRunningMessage>(this, HandleToggleServiceRunningMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.BeforeSaveMessage>(this, HandleBeforeSaveMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.SaveMessage>(this, HandleSaveMessage);
            Messenger.Default.Register<ConfigurationDialogViewModel.SaveErrorMessage>(this, HandleSaveErrorMessage);
            Messenger.Default.Register<DeviceConfigurationViewModel.CheckForSoftwareUpdateMessage>(this, HandleCheckForSoftwareUpdateMessage);
            Messenger.Default.Register<DeviceConfigurationViewModel.SaveUpdaterCommandLineArgumentsMessage>(this, HandleSaveUpdaterCommandLineArgumentsMessage);
            Messenger.Default.Register<ChannelSelectionViewModel.ExportChannelMessage>(this, HandleExportChannelMessage);
            Messenger.Default.Register<DeviceConfigurationViewModel.SendLogsMessage>(this, HandleSendLogsMessage);
            Messenger.Default.Register<DeviceConfigurationViewModel.SendLogsToCloudMessage>(this, HandleSendLogsToCloudMessage);
            Messenger.Default.Register<DeviceConfigurationViewModel.SendStatusMessage>(this, HandleSendStatusMessage);
            Messenger.Default.Register<DeviceConfigurationViewModel.RefreshUnsupportedContentMessage>(this, HandleRefreshUnsupportedContentMessage);
            Messenger.Default.Register<ChannelConfigurationViewModel.UpdateSubscriptionMessage>(this, HandleUpdateSubscriptionMessage);
            Messenger.Default.Register<ChannelConfigurationViewModel.UpdateChannelMessage>(this, HandleUpdateChannelMessage);
            Messenger.Default.Register<ChannelConfigurationViewModel.UpdateCloudChannelMessage>(this, HandleUpdateCloudChannelMessage);
            Messenger.Default.Register<ChannelConfigurationViewModel.PurgeContentMessage>(this, HandlePurgeContentMessage);
            Messenger.Default.Register<ChannelConfigurationViewModel.ClearDiskCacheMessage>(this, HandleClearDiskCacheMessage);
            Messenger.Default.Register<ProfileConfigurationViewModel.ShowNumericKeypadMessage>(this, HandleShowNumericKeypadMessage);

            // Version will now be listed under Configuration.
            Title = $"Configuration - {ContentPlayerConstants.ContentPlayerAppName} Version {Forms.ApplicationVersion}";

            // Fills the shared channel list from the core's configurations before the profile view
            // model reads its settings, since that view model was built over the same channel
            // selection view model.
            UpdateAvailableChannels();

            // Loads the device view model from the core's current settings and status. The
            // following lines set its flags and license state.
            _deviceConfigurationControl.ViewModel.Read(_core.DeviceSettings, _core.DeviceStatus);
            _deviceConfigurationControl.ViewModel.IsOnPlayerMachine = true;
            _deviceConfigurationControl.ViewModel.LicenseState = _core.LicenseState;
            _profileConfigurationControl.ViewModel.Read(_core.ProfileSettings);
            _profileConfigurationControl.ViewModel.IsRunning = _core.ProfileStatus.IsRunning;
            _channelConfigurationControl.ViewModel.SetLicenseState(_core.LicenseState);

            // Runs after every Read so that the values just loaded do not count as user edits. The
            // dirty checks used by the Apply... gates start from this clean state.
            ViewModel.MarkClean();
        }

        /// <summary>
        /// First step of a save. It shows the status window, then loads the service's current
        /// settings into msg.State, which HandleSaveMessage later sends. On any failure it sets
        /// state.Error and returns with the status window still open. CloseStatusWindow, called
        /// from HandleSaveErrorMessage, HandleSaveComplete or OnClosing, closes it.
        /// </summary>
        private void HandleBeforeSaveMessage(ConfigurationDialogViewModel.BeforeSaveMessage msg)
        {
            // Reuses a window left open by an earlier save instead of stacking a second one.
            if (_statusWindow == null)
            {
                _statusWindow = new()
                {
                    Caption = "Saving Content Player configuration...",
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Topmost = true
                };
            }

            _statusWindow.Show();

            // The same state object travels from this message to the SaveMessage, so anything
            // filled here is what gets saved.
            var state = msg.State;
            // A synchronous call on the UI thread. A null response is treated as a failed
            // retrieval.
            var resp = _core.RetrieveAllSettingsAndStatuses();

            if (resp == null)
            {
                state.Error = "Failed to retrieve settings from service.";
                return;
            }

            if (resp.DeviceSettings == null)
            {
                state.Error = "Service did not provide device settings.";
                return;
            }

            // Requires at least one profile whose key passes IsDefaultProfile. The First call
            // below depends on this check and would throw without it.
            if (resp.PlayerProfiles == null || !resp.PlayerProfiles.Any(kvp => Paths.IsDefaultProfile(kvp.Key)))
            {
                state.Error = "Service did not provide default player profile.";
                return;
            }

            if (resp.DeploymentConfigurations == null)
            {
                state.Error = "Service did not provide deployment configurations.";
                return;
            }

            // Loads the service's device and default profile settings into the state through
            // Assign. Only the first profile whose key is a default profile is used.
            state.DeviceSettings.Assign(resp.DeviceSettings);
            // Default profile name is constant.
            state.ProfileSettings.Assign(resp.PlayerProfiles.First(kvp => Paths.IsDefaultProfile(kvp.Key)).Value.Settings);

            // Deployment settings are keyed by ChannelId. If two configurations share an id, the
            // indexer lets the later one overwrite the earlier one rather than throwing as Add
            // would.
            foreach (var config in resp.DeploymentConfigurations)
            {
                state.Deployments[config.ChannelId] = config.Settings;
            }
        }

        /// <summary>
        /// Second step of a save. It packs the prepared state into a single request. Only one
        /// profile is sent, under a fixed key, matching the single default profile loaded in
        /// HandleBeforeSaveMessage. Deployments are flattened from the dictionary into key/value
        /// pairs.
        /// </summary>
        private void HandleSaveMessage(ConfigurationDialogViewModel.SaveMessage msg)
        {
            var state = msg.State;
            var saveSettings = new ServiceRequestSaveSettings
            {
                WantRemoveShare = state.WantRemoveShare,
                DeviceSettings = state.DeviceSettings,
                ProfileSettings = new[]
                {
                    // Profile name is default constant.
                    new SerializableKeyValuePair<string, ProfileSettings>("(default)", state.ProfileSettings),
                },
                DeploymentSettings = SerializableKeyValuePair.FromDict(state.Deployments).ToArray(),
            };

            // The save completes through a callback. HandleSaveComplete checks the thread it is
            // called on and re-posts itself if needed, so the callback may arrive from any thread.
            _core.SaveSettingsAsync(saveSettings, error => HandleSaveComplete(msg, error));
        }

        /// <summary>
        /// Finishes a save on the UI thread. It closes the status window first, then reports the
        /// error, or null, back to the view model through msg.Complete.
        /// </summary>
        private void HandleSaveComplete(ConfigurationDialogViewModel.SaveMessage msg, string error)
        {
            if (!Dispatcher.CheckAccess())
            {
                // The cast picks a concrete delegate type so BeginInvoke can take the method group
                // together with its two arguments.
                Dispatcher.BeginInvoke((Action<ConfigurationDialogViewModel.SaveMessage, string>)HandleSaveComplete, msg, error);
                return;
            }

            CloseStatusWindow();
            msg.Complete(error);
        }

        /// <summary>
        /// Closes the status window before the modal error box so the topmost status window does
        /// not sit over it.
        /// </summary>
        private void HandleSaveErrorMessage(ConfigurationDialogViewModel.SaveErrorMessage msg)
        {
            CloseStatusWindow();
            MessageBox.Show("Error while saving configuration:\n\n" + msg.State.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public ConfigurationDialogViewModel ViewModel { get; }

        /// <summary>
        /// Builds one channel view model per core configuration. It links subscription sources and
        /// disk cache counts before handing the list to the selection view model.
        /// </summary>
        private void UpdateAvailableChannels()
        {
            var channels = _core.AllConfigurations.Select(config => CreateChannel(config, _core.DeviceSettings)).ToList();

            SetCacheAndSubscriptionSource(channels);

            _channelSelectionControl.ViewModel.SetChannels(channels);
        }

        /// <summary>
        /// The check runs through the view model's device dirty gate, which decides whether and
        /// when the action runs relative to unsaved device edits.
        /// </summary>
        private void HandleCheckForSoftwareUpdateMessage(DeviceConfigurationViewModel.CheckForSoftwareUpdateMessage msg)
        {
            ViewModel.ApplyIfDeviceConfigurationIsDirty(() => _core.CheckForSoftwareUpdate());
        }

        /// <summary>
        /// Static because it only touches the file system. Any exception, from directory creation
        /// or from the write, is logged and not shown to the user.
        /// </summary>
        private static void HandleSaveUpdaterCommandLineArgumentsMessage(DeviceConfigurationViewModel.SaveUpdaterCommandLineArgumentsMessage msg)
        {
            try
            {
                if (!Directory.Exists(Paths.InstallerDataPath))
                    Directory.CreateDirectory(Paths.InstallerDataPath);

                // WriteAllText replaces any existing file, so only the latest arguments are kept.
                File.WriteAllText(Paths.InstallerCommandLinePath, msg.CommandLineArguments);
            }
            catch (Exception exc)
            {
                Logger.Error($"PlayerCommandSendInstallerParameters: failed to write parameters to file: {exc.Message}.");
            }
        }

        /// <summary>
        /// Sets a "Sending logs..." status before sending the command. The service's later
        /// "LogUpload" message, handled in HandleServiceMessage, replaces that text.
        /// </summary>
        private void HandleSendLogsMessage(DeviceConfigurationViewModel.SendLogsMessage msg)
        {
            ViewModel.ApplyIfDeviceConfigurationIsDirty(() =>
            {
                _deviceConfigurationControl.ViewModel.SetSendLogsStatus("Sending logs...", true);
                _core.SendCommandToService(new PlayerCommandSendLogs());
            });
        }

        private void HandleSendLogsToCloudMessage(DeviceConfigurationViewModel.SendLogsToCloudMessage msg)
        {
            ViewModel.ApplyIfDeviceConfigurationIsDirty(() =>
            {
                _deviceConfigurationControl.ViewModel.SetSendLogsToCloudStatus("Sending logs...", true);
                // The cloud log and status uploads are generic player commands made by name with
                // the default internal time-to-live. Their progress comes back as
                // "LogUploadToCloud" and "StatusUpload" service messages.
                _core.SendCommandToService(PlayerCommand.CreatePlayerCommand("SendLogsToCloud", PlayerCommandMetadata.DefaultInternalTimeToLive, false));
            });
        }

        private void HandleSendStatusMessage(DeviceConfigurationViewModel.SendStatusMessage msg)
        {
            ViewModel.ApplyIfDeviceConfigurationIsDirty(() =>
            {
                _deviceConfigurationControl.ViewModel.SetSendStatusStatus("Sending status...", true);
                _core.SendCommandToService(PlayerCommand.CreatePlayerCommand("UploadStatus", PlayerCommandMetadata.DefaultInternalTimeToLive, false));
            });
        }

        /// <summary>
        /// Asks the core for content it reports as unsupported and shows the result. An exception
        /// shows an error box; a null or empty result shows an "all supported" note; otherwise each
        /// reported type name is resolved to a type in Content's assembly and described by its
        /// media type.
        /// </summary>
        private void HandleRefreshUnsupportedContentMessage(DeviceConfigurationViewModel.RefreshUnsupportedContentMessage msg)
        {
            IEnumerable<SignageStatusUnsupportedContent> unsupported;

            try
            {
                unsupported = _core.SendUnsupportedContent();
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Error refreshing unsupported content:\n\n{exc.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (unsupported == null || !unsupported.Any())
            {
                MessageBox.Show("No unsupported content was detected on this computer.", ContentPlayerConstants.ContentPlayerAppName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                var contentAssembly = Assembly.GetAssembly(typeof(Content));
                // Builds the namespace prefix of Content, including the trailing dot. For a type
                // string "A.B.Content", LastIndexOf(".") is 3 and Substring(0, 4) gives "A.B.", so
                // a ContentType of "Video" becomes "A.B.Video". With no dot the result is -1 + 1 =
                // 0, which gives an empty prefix.
                var typePrefix = typeof(Content).ToString().Substring(0, typeof(Content).ToString().LastIndexOf(".") + 1);
                // Names that do not resolve to a type are dropped, so the list can be shorter than
                // the reported set, or empty under the header. The query is lazy and only runs
                // inside string.Join.
                var mediaTypes = unsupported
                                     .Select(uc => contentAssembly.GetType(typePrefix + uc.ContentType))
                                     .Where(t => t != null)
                                     .Select(ContentDescriptor.MediaType);

                MessageBox.Show("The following unsupported content was detected on this computer:\n\n" + string.Join("\n", mediaTypes), ContentPlayerConstants.ContentPlayerAppName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void HandlePurgeContentMessage(ChannelConfigurationViewModel.PurgeContentMessage msg)
        {
            _core.PurgeCache(msg.ChannelId);
        }

        /// <summary>
        /// Deletes a channel's cached files, but only when the dialog runs stand-alone and the user
        /// confirms. msg.Complete receives true only after the deletion; cancelling or running
        /// non-stand-alone reports false.
        /// </summary>
        private void HandleClearDiskCacheMessage(ChannelConfigurationViewModel.ClearDiskCacheMessage msg)
        {
            bool complete;

            if (ViewModel.IsStandalone)
            {
                if (MessageBox.Show("This will permanently delete all cached content files.", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    DownloadService.DeleteFiles(Paths.LocalContentCachePath(msg.ChannelId));
                    complete = true;
                }
                else
                {
                    complete = false;
                }
            }
            else
            {
                MessageBox.Show("The disk cache can only be cleared when the player is not running and this dialog has been opened as a stand-alone window.", "Clear Disk Cache Error", MessageBoxButton.OK, MessageBoxImage.Error);
                complete = false;
            }

            msg.Complete(complete);
        }

        /// <summary>
        /// Exports a channel to a user-chosen file. If the user cancels the save dialog, the
        /// message completes with a null error, the same value a successful export reports.
        /// </summary>
        private void HandleExportChannelMessage(ChannelSelectionViewModel.ExportChannelMessage msg)
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = ".ds",
                Filter = SignFileFilter,
                FilterIndex = 0,
                OverwritePrompt = true,
                Title = $"Save {msg.ChannelId}",
            })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Run on different thread so status window can
                    // keep drawing and updating.
                    new Thread(arg =>
                    {
                        // The file name and channel id come through the thread argument rather
                        // than from the dialog. The using block disposes the dialog right after
                        // Start returns, while the thread is still running.
                        var ps = (string[])arg;
                        string error = null;

                        try
                        {
                            using (var exporter = new ChannelExporter())
                            {
                                // Writes the file chosen by the user from the channel's local
                                // folder. Export exceptions are logged and their message becomes
                                // the error reported back.
                                exporter.CreateDsFile(ps[0], Paths.LocalChannelPath(ps[1]), new ContentPlayerShared.FileEncryptor());
                            }
                        }
                        catch(Exception exc)
                        {
                            Logger.Error("Error saving sign.", exc);
                            error = exc.Message;
                        }

                        // Runs on the worker thread. HandleExportChannelComplete marshals the
                        // completion to the UI thread. Because IsBackground is false, the process
                        // stays alive until the export ends.
                        HandleExportChannelComplete(msg, error);
                    }) { Name = "ExportChannel", IsBackground = false}.Start(new [] { dialog.FileName, msg.ChannelId });
                }
                else
                {
                    msg.Complete(null);
                }
            }
        }

        private void HandleExportChannelComplete(ChannelSelectionViewModel.ExportChannelMessage msg, string error)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action<ChannelSelectionViewModel.ExportChannelMessage, string>)HandleExportChannelComplete, msg, error);
                return;
            }

            msg.Complete(error);
        }

        /// <summary>
        /// Marks the subscription's channel as updating, or as refreshing when WantRefresh is set.
        /// If FindChannel returns null, only the message is skipped and the deployment update is
        /// still started.
        /// </summary>
        private void HandleUpdateSubscriptionMessage(ChannelConfigurationViewModel.UpdateSubscriptionMessage msg)
        {
            _channelSelectionControl.ViewModel.FindChannel(msg.Subscription.Id)
                                             ?.SetDeploymentMessage(DateTime.Now,
                                                                    msg.WantRefresh ? "Refreshing" : "Updating",
                                                                    false);
            _core.UpdateDeploymentAsync(msg.Subscription.Id, msg.WantRefresh);
        }

        /// <summary>
        /// Goes through the channel dirty gate for this channel's id before the message and the
        /// update. The cloud variant below passes only WantRefresh to the core, with no channel id.
        /// </summary>
        private void HandleUpdateChannelMessage(ChannelConfigurationViewModel.UpdateChannelMessage msg)
        {
            ViewModel.ApplyIfChannelConfigurationIsDirty(msg.Channel.Id, () =>
            {
                msg.Channel.SetDeploymentMessage(DateTime.Now, msg.WantRefresh ? "Refreshing" : "Updating", false);
                _core.UpdateDeploymentAsync(msg.Channel.Id, msg.WantRefresh);
            });
        }

        private void HandleUpdateCloudChannelMessage(ChannelConfigurationViewModel.UpdateCloudChannelMessage msg)
        {
            ViewModel.ApplyIfChannelConfigurationIsDirty(msg.Channel.Id, () =>
            {
                msg.Channel.SetDeploymentMessage(DateTime.Now, msg.WantRefresh ? "Refreshing" : "Updating", false);
                _core.UpdateCloudDeploymentAsync(msg.WantRefresh);
            });
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            ViewModel.Cancel();
        }

        /// <summary>
        /// Closes any open status window so it does not outlive the dialog, whatever way the dialog
        /// is closed.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            CloseStatusWindow();
            base.OnClosing(e);
        }

        /// <summary>
        /// Safe to call repeatedly, because the null check makes extra calls do nothing. Resetting
        /// the field makes the next save create a fresh window.
        /// </summary>
        private void CloseStatusWindow()
        {
            if (_statusWindow != null)
            {
                _statusWindow.Close();
                _statusWindow = null;
            }
        }

        /// <summary>
        /// Undoes the wiring in reverse of setup. It removes the core events added in Window_Loaded
        /// and the selection handler, drops every Messenger registration, clears the license
        /// activator and cleans up each child control and the dialog view model. Without the
        /// unsubscribes the core would keep calling into the closed dialog.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _core.DeploymentConfigurationsChanged -= Program_DeploymentConfigurationsChanged;
            _core.DeploymentProgress -= Program_DeploymentProgress;
            _core.ServiceMessage -= Program_ServiceMessage;
            _core.SoftwareUpdateProgress -= Program_SoftwareUpdateProgress;
            _channelSelectionControl.ViewModel.PropertyChanged -= ChannelSelectionViewModel_PropertyChanged;

            Messenger.Default.Unregister(this);
            _core.ClearLicenseActivator();
            _deviceConfigurationControl.Cleanup();
            _profileConfigurationControl.Cleanup();
            _channelSelectionControl.Cleanup();
            _channelConfigurationControl.Cleanup();
            ViewModel.Cleanup();
            base.OnClosed(e);
        }

        /// <summary>
        /// Public hook that asks the device control to refresh its installer command-line text.
        /// </summary>
        public void PopulateUpdateInstallerCommandLineArguments()
        {
            _deviceConfigurationControl.UpdateCommandLineArgumentsText();
        }

        #region Event handlers

        private void Program_DeploymentConfigurationsChanged(object sender, EventArgs e)
        {
            HandleDeploymentConfigurationsChanged();
        }

        /// <summary>
        /// Builds a channel view model from its settings and then its status. The default channel
        /// also reads the device settings, when those are non-null. The last-check message and the
        /// subscription list are added last.
        /// </summary>
        private static ChannelConfigurationViewModel CreateChannel(DeploymentConfiguration config, DeviceSettings deviceSettings)
        {
            var channelVm = new ChannelConfigurationViewModel(config.ChannelId, false);
            channelVm.Read(config.Settings);
            channelVm.Read(config.Status);

            if (channelVm.IsDefaultChannel && deviceSettings != null)
            {
                channelVm.Read(deviceSettings);
            }

            SetDeploymentMessage(channelVm);
            SetChannelSubscriptions(channelVm, config.Data);

            return channelVm;
        }

        /// <summary>
        /// DateTime.MinValue means no remote check has been recorded, so no message is set in that
        /// case.
        /// </summary>
        private static void SetDeploymentMessage(ChannelConfigurationViewModel channelVm)
        {
            var lastCheckTime = channelVm.RemoteDeploymentLastCheckTime;

            if (lastCheckTime != DateTime.MinValue)
            {
                channelVm.SetDeploymentMessage(lastCheckTime, "Last checked data.", false);
            }
        }

        /// <summary>
        /// Appends a view model for each subscription in the deployment data. It never clears the
        /// collection, so callers that refresh must clear it first. Null subscriptions add nothing.
        /// </summary>
        private static void SetChannelSubscriptions(ChannelConfigurationViewModel channelVm, DeploymentData deployData)
        {
            var subscriptions = DeploymentConfigurationManager.Subscriptions(deployData);

            if (subscriptions == null)
            {
                return;
            }

            foreach (var sub in subscriptions)
            {
                var subVm = new SubscriptionViewModel();
                subVm.Read(sub);
                channelVm.Subscriptions.Add(subVm);
            }
        }

        /// <summary>
        /// Points each subscription at the channel whose id matches by AreChannelIdsEqual, or at
        /// null when none matches. It then sets every channel's disk cache count from the files in
        /// its local cache folder. For example, two channels with three subscriptions between them
        /// give three lookups and two folder scans.
        /// </summary>
        private static void SetCacheAndSubscriptionSource(IEnumerable<ChannelConfigurationViewModel> channels)
        {
            foreach (var sub in channels.SelectMany(c => c.Subscriptions))
            {
                sub.SourceChannel = channels.FirstOrDefault(c => Paths.AreChannelIdsEqual(c.Id, sub.Id));
            }

            foreach (var cvm in channels)
            {
                cvm.SetDiskCacheStatus(DownloadService.DiskFiles(Paths.LocalContentCachePath(cvm.Id)).Count());
            }
        }

        /// <summary>
        /// Refreshes the channel list after the core reports new configurations. The default
        /// channel's subscriptions are rebuilt in place. Channels already listed keep their view
        /// models, and only non-default configurations with no matching id get new ones. Any
        /// exception is logged, and the list may then be left part-way updated.
        /// </summary>
        private void HandleDeploymentConfigurationsChanged()
        {
            // Window.CheckAccess checks the same dispatcher as Dispatcher.CheckAccess used
            // elsewhere.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)HandleDeploymentConfigurationsChanged);
                return;
            }

            try
            {
                var deployConfig = _core.AllConfigurations.FirstOrDefault(dc => Paths.IsDefaultChannel(dc.ChannelId));
                var defaultChannelVm = _channelSelectionControl.ViewModel.Channels.FirstOrDefault(c => c.IsDefaultChannel);

                // Both the core's default configuration and its view model must exist. Otherwise
                // it logs and leaves the list unchanged.
                if (deployConfig == null || defaultChannelVm == null)
                {
                    Logger.Error("Default channel does not exist.");
                    return;
                }

                SetDeploymentMessage(defaultChannelVm);
                defaultChannelVm.Subscriptions.Clear();
                SetChannelSubscriptions(defaultChannelVm, deployConfig.Data);

                // Copies the current channels so that SetChannels can swap in a whole new
                // collection instead of changing the bound one item by item.
                var channels = new List<ChannelConfigurationViewModel>(_channelSelectionControl.ViewModel.Channels);

                foreach (var config in _core.AllConfigurations)
                {
                    if (!Paths.IsDefaultChannel(config.ChannelId) && !_channelSelectionControl.ViewModel.Channels.Any(c => Paths.AreChannelIdsEqual(config.ChannelId, c.Id)))
                    {
                        channels.Add(CreateChannel(config, _core.DeviceSettings));
                    }
                }

                SetCacheAndSubscriptionSource(channels);

                // Reset selected channel after replacing entire collection of channels.
                var wasSelected = _profileConfigurationControl.ViewModel.SelectedChannel;

                // SetChannels resets the profile's channel selection, so the value saved just
                // above is written back afterwards.
                _channelSelectionControl.ViewModel.SetChannels(channels);
                _profileConfigurationControl.ViewModel.SelectedChannel = wasSelected;
            }
            catch(Exception exc)
            {
                Logger.Error("ConfigurationDialog HandleDeploymentConfigurationsChanged exception.", exc);
            }
        }

        private void Program_DeploymentProgress(object sender, DeploymentProgressEventArgs e)
        {
            HandleDeploymentProgress(e);
        }

        /// <summary>
        /// Shows deployment progress on the matching channel. Ids with no listed channel are
        /// ignored.
        /// </summary>
        private void HandleDeploymentProgress(DeploymentProgressEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action<DeploymentProgressEventArgs>)HandleDeploymentProgress, e);
                return;
            }

            _channelSelectionControl.ViewModel.FindChannel(e.ChannelId)?.SetDeploymentMessage(e.Time, e.Message, false);
        }

        private void Program_ServiceMessage(object sender, FieldEventArgs<PlayerRequestServiceMessage> e)
        {
            HandleServiceMessage(e.Value);
        }

        /// <summary>
        /// Routes service messages by MessageType: deployment text goes to its channel, and the
        /// three upload types update the device status lines. Any other type is ignored.
        /// </summary>
        private void HandleServiceMessage(PlayerRequestServiceMessage message)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action<PlayerRequestServiceMessage>)HandleServiceMessage, message);
                return;
            }

            switch (message.MessageType)
            {
                case "Deployment":
                    ChannelConfigurationViewModel channelVm = _channelSelectionControl.ViewModel.FindChannel(message.Attributes["ChannelId"]);

                    if (channelVm != null)
                    {
                        var text = message.Text;

                        // Appends the local time of day when a parseable TimeoutUntil attribute is
                        // present. TryParse gives Local kind for strings with an offset or Z, and
                        // Unspecified kind otherwise, which ToLocalTime treats as UTC. A message
                        // "Updating" could then read "Updating (Timeout until 3:05:09 PM)".
                        if (message.Attributes.TryGetValue("TimeoutUntil", out string t) && DateTime.TryParse(t, out DateTime tt))
                        {
                            text = $"{text} (Timeout until {tt.ToLocalTime():h:mm:ss tt})";
                        }

                        channelVm.SetDeploymentMessage(DateTime.Now, text, message.IsError);
                    }
                    break;

                case "LogUpload":
                    _deviceConfigurationControl.ViewModel.SetSendLogsStatus(message.Text, true);
                    break;

                case "LogUploadToCloud":
                    _deviceConfigurationControl.ViewModel.SetSendLogsToCloudStatus(message.Text, true);
                    break;

                case "StatusUpload":
                    _deviceConfigurationControl.ViewModel.SetSendStatusStatus(message.Text, true);
                    break;
            }
        }

        private void Program_SoftwareUpdateProgress(object sender, SoftwareUpdateStatusEventArgs e)
        {
            HandleSoftwareUpdateProgress(e);
        }

        /// <summary>
        /// Shows software update progress text. When a check completes and the dialog is not
        /// stand-alone, it cancels the dialog so it closes.
        /// </summary>
        private void HandleSoftwareUpdateProgress(SoftwareUpdateStatusEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action<SoftwareUpdateStatusEventArgs>)HandleSoftwareUpdateProgress, e);
                return;
            }

            _deviceConfigurationControl.ViewModel.SetSoftwareUpdateCheckStatus(e.Message, true);

            if (e.State == SoftwareUpdateState.CheckCompleted && !ViewModel.IsStandalone)
            {
                ViewModel.Cancel(); // close dialog
            }
        }

        /// <summary>
        /// Static. It starts the task manager through the shell. Failures are only logged at Info
        /// level and the user sees nothing.
        /// </summary>
        private static void HandleStartTaskManagerMessage(ConfigurationDialogViewModel.StartTaskManagerMessage msg)
        {
            try
            {
                Process.Start(new ProcessStartInfo("taskmgr.exe") { UseShellExecute = true });
            }
            catch (Exception exc)
            {
                Logger.Info("Cannot start task manager.", exc);
            }
        }

        /// <summary>
        /// A stand-alone dialog closes itself. Otherwise setting DialogResult closes a window
        /// opened with ShowDialog and hands the result to the caller.
        /// </summary>
        private void HandleCloseMessage(ConfigurationDialogViewModel.CloseMessage msg)
        {
            if (ViewModel.IsStandalone)
            {
                Close();
            }
            else
            {
                DialogResult = msg.DialogResult;
            }
        }


        #endregion


        #endregion

        #region Event Handlers

        /// <summary>
        /// Subscribes to the core here, paired with the unsubscribes in OnClosed. The rebroadcast
        /// comes after the subscriptions so the dialog receives the current deployment progress
        /// instead of missing it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateServiceStatus();
            _core.DeploymentConfigurationsChanged += Program_DeploymentConfigurationsChanged;
            _core.DeploymentProgress += Program_DeploymentProgress;
            _core.ServiceMessage += Program_ServiceMessage;
            _core.SoftwareUpdateProgress += Program_SoftwareUpdateProgress;
            _core.RebroadcastDeploymentProgressAsync();
        }

        private void ServiceRefreshStatusHyperlink_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateServiceStatus();
        }

        private void ErrorHyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ViewModel.ErrorDetails))
            {
                MessageBox.Show(ViewModel.ErrorDetails, "Configuration", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void ServiceModel_StatusChanged(object sender, EventArgs e)
        {
            HandleServiceModelStatusChanged();
        }

        /// <summary>
        /// Each flag includes the ones before it. A service that exists and runs but cannot be
        /// controlled gives IsServiceInstalled true, CanControlService false and IsServiceRunning
        /// false.
        /// </summary>
        private void HandleServiceModelStatusChanged()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)HandleServiceModelStatusChanged);
                return;
            }

            ViewModel.IsServiceInstalled     = _serviceModel.ServiceExists;
            ViewModel.CanControlService      = _serviceModel.ServiceExists && _serviceModel.CanControlService;
            ViewModel.IsServiceRunning       = _serviceModel.ServiceExists && _serviceModel.CanControlService && _serviceModel.IsServiceRunning;
        }

        private void ServiceModel_IsTogglingServiceChanged(object sender, EventArgs e)
        {
            HandleServiceModelIsTogglingServiceChanged();
        }

        private void HandleServiceModelIsTogglingServiceChanged()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)HandleServiceModelIsTogglingServiceChanged);
                return;
            }

            ViewModel.IsServiceToggling = _serviceModel.IsTogglingService;
        }

        private void ServiceModel_ToggleServiceError(object sender, FieldEventArgs<string> e)
        {
            HandleServiceModelToggleServiceError(e.Value);
        }

        /// <summary>
        /// Shows the toggle error through the view model's error message and details, which
        /// ErrorHyperlink_Click can display.
        /// </summary>
        private void HandleServiceModelToggleServiceError(string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action<string>)HandleServiceModelToggleServiceError, message);
                return;
            }

            ViewModel.SetErrorMessage("The service reported an error",
                "An error occurred communicating with the Content Player Service:" + Environment.NewLine + message + Environment.NewLine +
                "Restart Content Player and try again. If this problem persists, contact Contoso Signage support.");
        }

        /// <summary>
        /// Status queries and toggling run on thread-pool tasks so service calls do not block the
        /// UI. Their results come back through the service model's events.
        /// </summary>
        private void HandleUpdateServiceStatusMessage(ConfigurationDialogViewModel.UpdateServiceStatusMessage msg)
        {
            Task.Factory.StartNew(_serviceModel.UpdateStatus);
        }

        private void HandleToggleServiceRunningMessage(ConfigurationDialogViewModel.ToggleServiceRunningMessage msg)
        {
            Task.Factory.StartNew(_serviceModel.ToggleServiceRunning);
        }

        /// <summary>
        /// The channel configuration panel's view model follows the selected channel, including a
        /// null selection.
        /// </summary>
        private void ChannelSelectionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This is here because DataTemplate cannot
            // handle a null SelectedChannel.
            if (e.PropertyName == nameof(ChannelSelectionViewModel.SelectedChannel))
            {
                _channelConfigurationControl.ViewModel = _channelSelectionControl.ViewModel.SelectedChannel;
            }
        }

        #endregion Methods

        /// <summary>
        /// Shows a modal keypad owned by this window; the owner is needed for CenterOwner.
        /// DidSubmit is true only when ShowDialog returns true, and the typed text is copied only
        /// then, so a false or null result leaves TextFromKeypad unchanged.
        /// </summary>
        private void HandleShowNumericKeypadMessage(ProfileConfigurationViewModel.ShowNumericKeypadMessage msg)
        {
            var keypadWindow = new Dialogs.NumericKeypadDialog()
            {
                ShowInTaskbar              = false,
                Topmost                    = true,
                ResizeMode                 = ResizeMode.NoResize,
                Owner                      = this,
                WindowStartupLocation      = WindowStartupLocation.CenterOwner
            };

            NumericKeypadDialogViewModel nkdvm = keypadWindow.ViewModel;
            nkdvm.Caption = msg.Caption;
            nkdvm.Timeout = msg.Timeout;

            msg.DidSubmit = (keypadWindow.ShowDialog() == true);

            if (msg.DidSubmit)
            {
                msg.TextFromKeypad = nkdvm.UserInput;
            }
        }
    }
}
