/*
 * Starts deployments, sign exports and app publishing for locations, channels, machines and cloud
 * apps, and guards each one with the same checks. Each public entry point first calls CheckBusy
 * and then CheckDeploy. It then confirms with DeploymentDataBuilder.CanDeploy that there is
 * scheduled content, collects choices through the dialog dispatcher, writes them into one shared
 * DeploymentOptions instance, and hands off to a deployment dialog. Export sends file-based work
 * to a temporary or chosen folder. A static in-progress flag allows one deployment at a time; it
 * is set just before a deployment dialog opens and cleared only by NotifyDeploymentCompleted.
 */
using ZalvaTro.Contracts;
using ZalvaTro.Deploy.Apps;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.Wpf.Apps;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IDataLookupHelper = ContentManager.DataModel.IDataLookupHelper;

namespace ContentManager.UI.Deployment
{
    /// <summary>
    /// Encapsulates the act of initiating a deployment.
    /// </summary>
    public class DeploymentController : IDeploymentController
    {
        #region Member Variables

        /// <summary>
        /// Made once per controller instance and passed with every deployment dialog this instance
        /// opens, so all of its deployments share the same id.
        /// </summary>
        private readonly string _deploymentId = Guid.NewGuid().ToString();
        private readonly IDataProviderHelper _dataHelper;
        private readonly IDeploymentDialogDispatcher _dialogDispatcher;
        /// <summary>
        /// Built once in the constructor and then changed by each operation (manifest, export path,
        /// cloud folder, callbacks), so values left by one call stay unless a later call overwrites
        /// or clears them.
        /// </summary>
        private readonly ZalvaTro.Deploy.DeploymentOptions _options;

        /// <summary>
        /// Static, so the one-at-a-time rule holds across every controller instance in the process,
        /// not just this one.
        /// </summary>
        static bool _deploymentInProgress;
        /// <summary>
        /// Standard file-dialog filter made of display-text and pattern pairs: .dsapp files first,
        /// then all files.
        /// </summary>
        private const string AppFileFilter = "Apps (*.dsapp)|*.dsapp|All Files (*.*)|*.*";

        #endregion

        #region Constructors

        /// <summary>
        /// The options factory gets the helper and its connection info, the token container, SSO
        /// settings, a WPF image-size provider and the web-sign flag; all of them end up only in
        /// _options.
        /// </summary>
        public DeploymentController(IDataProviderHelper dataHelper, IDeploymentDialogDispatcher dialogDispatcher, ZalvaTro.Base.IAccessTokenContainer tokenContainer, ISsoSettings ssoSettings, bool canHaveWebSigns)
        {
            _dataHelper = dataHelper;
            _dialogDispatcher = dialogDispatcher;
            _options = ViewModels.Deployment.DeploymentOptionsFactory.Create(dataHelper, dataHelper.ConnectionInfo, tokenContainer, ssoSettings, new Apps.WpfImageDimensionsProvider(), canHaveWebSigns);
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns false and shows one error when the user may not deploy or when the stored
        /// players changed since loading. The staleness check runs only if the permission check
        /// passed, so the user never sees two dialogs.
        /// </summary>
        public bool CheckDeploy(ILevel level)
        {
            var valid = true;

            // Administrators skip PermissionsManager entirely; anyone else needs CanDeploy to
            // allow this level.
            if (!_dataHelper.IsAdministrator && !PermissionsManager.CanDeploy(_dataHelper.User, level, _dataHelper))
            {
                _dialogDispatcher.ShowErrorMessage("You don't have sufficient permissions to deploy, export, or publish.", "Permissions");
                valid = false;
            }

            // A location can cover several players, so its message is worded in the plural.
            string playerText = level is Location ? "At least one player" : "The player";
            if (valid && StorageHasUpdatedPlayers(level, _dataHelper))
            {
                _dialogDispatcher.ShowErrorMessage($"{playerText} is out of date relative to the database. Please refresh to load the latest changes and try again.", "Out of Date Player(s)");
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Deploys a machine to a folder the user picks instead of its configured target. Busy and
        /// permission checks run before anything is cloned or any folder is created.
        /// </summary>
        public void DeployToDisk(Machine machine, bool showAdvancedOptions)
        {
            if (!CheckBusy())
            {
                return;
            }

            if (!CheckDeploy(machine))
            {
                return;
            }

            // The custom type and path below are set on this clone, and only the clone is
            // deployed, so the deployment settings of the passed machine are not changed here.
            var machine_ = (Machine)machine.Clone();

            var canDeploy = ZalvaTro.Deploy.DeploymentDataBuilder.CanDeploy(machine_, true);
            if (canDeploy)
            {
                // export destination (new location)
                if (_dialogDispatcher.ShowFolderBrowserDialog("Select folder to store deployment files.", true, string.Empty, out var path))
                {
                    machine_.DeploymentType = MachineDeploymentType.Custom;
                    // The files go into a fixed subfolder of the choice; picking D:\Exports gives
                    // D:\Exports\iDSDeployment.
                    machine_.CustomDeploymentPath = Path.Combine(path, "iDSDeployment");

                    // ensure directories exist
                    IO.EnsureDirectoryExists(DataModel.Deployment.SignagePath(machine_));
                    // All four deployment folders are derived from the custom path set above, so
                    // they must be created after it is assigned and before the dialog starts
                    // writing.
                    IO.EnsureDirectoryExists(DataModel.Deployment.ContentPath(machine_));
                    IO.EnsureDirectoryExists(DataModel.Deployment.NewDeploymentPath(machine_));
                    IO.EnsureDirectoryExists(DataModel.Deployment.NewDeploymentContentPath(machine_));

                    ShowDeploymentDialog(machine_, showAdvancedOptions);
                }
            }
            else
            {
                _dialogDispatcher.ShowErrorMessage("This " + ChannelOrMachineText(machine) + " has no scheduled content to deploy.", "Error");
            }
        }

        /// <summary>
        /// Looks the target up again by UniqueId so a level deleted since the UI loaded it is
        /// caught. A disabled machine or channel also counts as missing and gets the same "no
        /// longer exists" message. A level of any other type does nothing and shows no error.
        /// </summary>
        public void Deploy(ILevel level, bool showAdvancedOptions)
        {
            var success = true;

            // A location needs only to exist; it has no Enabled check here.
            if (level is Location)
            {
                // make sure the location was not deleted
                var location = _dataHelper.FindLocation(level.UniqueId);
                if (location == null)
                {
                    success = false;
                }
                else
                {
                    DeployToLocation(location, showAdvancedOptions);
                }
            }
            else if (level is Machine)
            {
                // make sure machine wasn't deleted
                var machine = _dataHelper.FindMachine(level.UniqueId);
                if (machine is {Enabled: true})
                {
                    DeployToChannel(machine, showAdvancedOptions);
                }
                else
                {
                    success = false;
                }
            }
            else if (level is Channel)
            {
                // make sure channel wasn't deleted
                var channel = _dataHelper.FindChannel(level.UniqueId);
                if (channel is {Enabled: true})
                {
                    DeployToChannel(channel, showAdvancedOptions);
                }
                else
                {
                    success = false;
                }
            }

            if (!success)
            {
                _dialogDispatcher.ShowErrorMessage("The deployment target \"" + level.Name + "\" no longer exists.", "Deployment Target Not Found");
            }
        }

        #endregion

        #region Private

        private void DeployToLocation(Location location, bool showAdvancedOptions)
        {
            if (!CheckBusy())
            {
                return;
            }

            if (!CheckDeploy(location))
            {
                return;
            }

            ShowDeploymentDialog(location, showAdvancedOptions);
        }

        private void DeployToChannel(Channel machineOrChannel, bool showAdvancedOptions)
        {
            if (!CheckBusy())
            {
                return;
            }

            if (!CheckDeploy(machineOrChannel))
            {
                return;
            }

            DeployChannel(machineOrChannel, showAdvancedOptions);
        }

        /// <summary>
        /// Writes a deployment into a new random folder under the system temp path, then opens a
        /// deployment dialog with outputFilePath as the export target. With no dataHelper the
        /// multi-target dialog runs on this controller's helper; with one, the single-target dialog
        /// runs on that helper.
        /// </summary>
        private void Export(Machine machine, string outputFilePath, IDataProviderHelper dataHelper = null)
        {
            // Deploy to a temporary folder.
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);

            // The original deployment type is kept so the dialog still receives it, because the
            // machine itself is switched to Custom for the temp folder and stays that way.
            var mdt = machine.DeploymentType;
            machine.DeploymentType = MachineDeploymentType.Custom;
            machine.CustomDeploymentPath = tempPath;

            // ensure directories exist
            IO.EnsureDirectoryExists(DataModel.Deployment.SignagePath(machine));
            IO.EnsureDirectoryExists(DataModel.Deployment.ContentPath(machine));
            IO.EnsureDirectoryExists(DataModel.Deployment.NewDeploymentPath(machine));
            IO.EnsureDirectoryExists(DataModel.Deployment.NewDeploymentContentPath(machine));
            // Unlike DeployToDisk, an extra "Additional Files" folder is created inside the
            // new-deployment path.
            IO.EnsureDirectoryExists(Path.Combine(DataModel.Deployment.NewDeploymentPath(machine), "Additional Files"));

            _options.ExportFilePath = outputFilePath;

            // Set before the dialog opens; only NotifyDeploymentCompleted clears it again.
            _deploymentInProgress = true;
            if(dataHelper == null)
            {
                _dialogDispatcher.ShowDeploymentDialog(_dataHelper, machine, _options, _deploymentId, new[] { mdt }, this);
            }
            else
            {
                _dialogDispatcher.ShowSingleDeploymentDialog(dataHelper, machine, _options, _deploymentId, mdt, this);
            }
        }

        /// <summary>
        /// A Channel that is not a Machine reads as "Takeover", a cloud-app Machine as "Cloud App",
        /// and any other Machine as "Channel".
        /// </summary>
        private static string ChannelOrMachineText(Channel channelOrMachine) => !(channelOrMachine is Machine machine) ? "Takeover" : machine.IsCloudApp ? "Cloud App" : "Channel";

        /// <summary>
        /// Exports a channel or cloud app as a .ds sign file. Export errors are logged and shown to
        /// the user, and the method does not rethrow them.
        /// </summary>
        public void ExportSign(Channel channel, string signFileFilter)
        {
            if (!CheckBusy())
            {
                return;
            }

            if (!CheckDeploy(channel))
            {
                return;
            }

            // A cloud app is deployed through its Clone result cast to Machine; a plain channel is
            // wrapped in a new Machine.
            var machine = channel is CloudApp cloudApp ? cloudApp.Clone() as Machine : new Machine(channel);
            var canDeploy = ZalvaTro.Deploy.DeploymentDataBuilder.CanDeploy(machine, true);
            if (canDeploy)
            {
                // The channel name is reduced to a valid file name; if nothing is left after
                // trimming, "Sign" is used, so "  " becomes "Sign.ds".
                var fileName = IO.DetermineValidFileName(null, channel.Name).Trim();
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Sign";
                }

                fileName += ".ds"; // because SaveFile() will think "Sign.v1.7 - March 2013 Platform Release" contains an extension
                if (_dialogDispatcher.SaveFile(signFileFilter, ".ds", "Export Sign", fileName, out var outPath))
                {
                    try
                    {
                        Export(machine, outPath);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Error exporting sign.", ex);
                        _dialogDispatcher.ShowErrorMessage("The sign could not be exported.", "Error Exporting Sign");
                    }
                }
            }
            else
            {
                _dialogDispatcher.ShowErrorMessage("This " + ChannelOrMachineText(channel) + " has no scheduled content.", "Error");
            }
        }

        /// <summary>
        /// Publishes a channel as a .dsapp app: the publish dialog fills a fresh manifest, the user
        /// picks the output file, the manifest is completed from the machine, and Export runs the
        /// deployment.
        /// </summary>
        public void PublishApp(Channel channel)
        {
            // deploy then publish manifest
            // we can't publish until we have a list of the player's file dependencies

            if (!CheckBusy())
            {
                return;
            }

            if (!CheckDeploy(channel))
            {
                return;
            }

            var machine = new Machine(channel);
            // The manifest is cleared first because _options is shared, so a manifest left by an
            // earlier publish is not reused if this one stops early.
            _options.AppManifest = null;

            var canDeploy = ZalvaTro.Deploy.DeploymentDataBuilder.CanDeploy(machine, true);
            if (canDeploy)
            {
                ZalvaTro.Download.Context.IPlayerContext ctx = new ZalvaTro.Download.Context.BasicContext(channel, _dataHelper);
                if (_dialogDispatcher.ShowPublishAppDialog(ctx, out var vm))
                {
                    _options.AppManifest = new SignAppManifest();
                    vm.Write(_options.AppManifest);
                    // The publish time is stamped in UTC after the view model writes, so the
                    // dialog's values cannot replace it.
                    _options.AppManifest.PublishDate = DateTime.UtcNow;
                }
                else
                {
                    return; // canceled
                }

                // The manifest name becomes the suggested file name, with characters that are not
                // allowed replaced by "-".
                var appName = IO.CleanFileName(_options.AppManifest.Name, "-");
                if (_dialogDispatcher.SaveFile(AppFileFilter, ".dsapp", "Publish App", appName, out var outPath))
                {
                    try
                    {
                        // Order matters: variables that are manifest parameters are removed from
                        // the machine before resources and the remaining variables are written
                        // into the manifest, and all of this is done before Export deploys the
                        // machine.
                        AppDeploymentUtils.RemoveVariablesThatAreParameters(machine, _options.AppManifest.MetaParameters);
                        AppDeploymentUtils.SetAppManifestResources(machine, _dataHelper.Settings, _options.AppManifest);
                        AppDeploymentUtils.SetAppManifestVariables(machine, _options.AppManifest);
                        Export(machine, outPath);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Error publishing app.", ex);
                        _dialogDispatcher.ShowErrorMessage("The app could not be published.", "Error Publishing App");
                    }
                }
            }
            else
            {
                _dialogDispatcher.ShowErrorMessage("This " + ChannelOrMachineText(channel) + " has no scheduled content.", "Error");
            }
        }

        /// <summary>
        /// Publishes a machine to the cloud library. It does nothing, with no message, unless the
        /// settings mark a cloud database; null settings count as not cloud.
        /// </summary>
        public void PublishCloudApp(Machine machineToPublish)
        {
            // deploy then publish manifest
            // we can't publish until we have a list of the player's file dependencies

            if (_dataHelper.Settings?.IsZalvatroCloudDatabase != true)
            {
                return;
            }

            if (!CheckBusy())
            {
                return;
            }

            if (!CheckDeploy(machineToPublish))
            {
                return;
            }

            var builder = new ZalvaTro.Deploy.DeploymentDataBuilder(_dataHelper);
            // Deployment data is built from a new Machine wrapping the target, and the machine
            // found in that data is checked and exported. The dialog's values are written back to
            // machineToPublish itself.
            var dep = builder.Create(new Machine(machineToPublish), false);
            var machine = dep.FindMachine();
            _options.AppManifest = null;

            if (ZalvaTro.Deploy.DeploymentDataBuilder.CanDeploy(machine, true))
            {
                ZalvaTro.Download.Context.IPlayerContext ctx = new ZalvaTro.Download.Context.BasicContext(machine, dep);
                if (_dialogDispatcher.ShowPublishCloudAppDialog(ctx, _dataHelper, _options.AccessTokenContainer, machine, out var vm))
                {
                    vm.Write(machineToPublish);
                    _options.AppManifest = new SignAppManifest();
                    vm.Write(_options.AppManifest);
                    _options.AppManifest.PublishDate = DateTime.UtcNow;
                    // The target folder comes from the dialog's chosen folder; this line expects a
                    // folder to be selected.
                    _options.CloudFolderId = vm.SelectedFolder.ItemId;

                    // A replace id is set only when replacing; otherwise it is cleared in the
                    // shared options.
                    if (vm.Replace)
                        _options.CloudLibraryReplaceId = vm.ReplaceId;
                    else
                        _options.CloudLibraryReplaceId = default;
                }
                else
                {
                    return; // Cancelled.
                }

                try
                {
                    AppDeploymentUtils.SetAppManifestResources(machine, _dataHelper.Settings, _options.AppManifest);

                    var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dsapp");
                    // The temp .dsapp path is only an export target. Passing a wrapper over the
                    // built deployment data sends Export to the single-target dialog, which works
                    // on that data instead of the live helper.
                    Export(machine, tempFile, new DataProviderLookupHelperWrapper(dep));
                }
                catch(Exception ex)
                {
                    Logging.Logger.Error("Error publishing Cloud App.", ex);
                    _dialogDispatcher.ShowErrorMessage("The Cloud App could not be published.", "Error Publishing Cloud App");
                }
            }
            else
            {
                _dialogDispatcher.ShowErrorMessage("This " + ChannelOrMachineText(machineToPublish) + " has no scheduled content.", "Error");
            }
        }

        /// <summary>
        /// Shows the configurable cloud-app dialog and, if the user chooses to publish, exports to
        /// a file or to a cloud folder. Returns false when not on a cloud database, when busy, when
        /// checks fail, when there is no content or when the dialog is cancelled. Returns true once
        /// the dialog is accepted, even if nothing is published or the export throws.
        /// </summary>
        public async Task<bool> PublishConfigurableCloudApp(CloudApp cloudApp, PendingChangeManager pcm)
        {
            if (_dataHelper.Settings?.IsZalvatroCloudDatabase != true)
            {
                return false;
            }

            if (!CheckBusy())
            {
                return false;
            }

            if (!CheckDeploy(cloudApp))
            {
                return false;
            }

            var builder = new ZalvaTro.Deploy.DeploymentDataBuilder(_dataHelper);
            var dep = builder.Create(new Machine(cloudApp), false);
            var machine = dep.FindMachine();
            _options.AppManifest = null;

            if (ZalvaTro.Deploy.DeploymentDataBuilder.CanDeploy(machine, true))
            {
                ZalvaTro.Download.Context.IPlayerContext ctx = new ZalvaTro.Download.Context.BasicContext(machine, dep);
                if(_dialogDispatcher.ShowPublishConfigurableCloudAppDialog(ctx, _dataHelper, _options.AccessTokenContainer, cloudApp, out var viewModel))
                {
                    // Update the cloud app with the values from the dialog.
                    viewModel.Write(cloudApp);

                    // Sanity check to ensure that up to date info is saved to the database..
                    await pcm.SerializeDataAsync(null);

                    // Past this point the dialog values are already saved; publishing fields and
                    // callbacks are set only when the user asked to publish.
                    if (viewModel.IsPublishing)
                    {
                        _options.AppManifest = new SignAppManifest();
                        viewModel.Write(_options.AppManifest);
                        _options.AppManifest.PublishDate = DateTime.UtcNow;
                        _options.CloudAppJson = viewModel.Json;
                        _options.CloudAppJsonSchema = viewModel.JsonSchema;
                        _options.CloudAppThumbnailPath = viewModel.ThumbnailUrl;

                        if (viewModel.IsPublishToFile)
                        {
                            _options.CloudAppFilePath = viewModel.ExportFilePath;
                            // Publishing to a file clears the folder id so a folder left from an
                            // earlier cloud publish is not used.
                            _options.CloudFolderId = null;
                        }
                        else
                        {
                            // Export to an zip in a temp folder which will then be uploaded to the cloud library.
                            _options.CloudAppFilePath = Path.Combine(Path.GetTempPath(), IO.CleanFileName(_options.AppManifest.Name, "-") + ".zip");
                            _options.CloudFolderId = viewModel.SelectedFolder.ItemId;
                        }

                        // Runs after a successful publish. It looks the app up again by UniqueId,
                        // records where it went, which version and which JSON state was published,
                        // adds an audit event and saves through the dispatcher.
                        _options.CloudAppCallback = () =>
                        {
                            // Now this cloudApp has been successfully published to the other cloud system,
                            // use the new version number to update the cloudApp object in the db with the new version number.
                            var machine = (CloudApp) _dataHelper.FindMachine(cloudApp.UniqueId);
                            // The target is the export file path for file publishing, otherwise
                            // the cloud folder id, or null if no folder is set.
                            machine.PublishTarget = viewModel.IsPublishToFile ? viewModel.ExportFilePath : viewModel.SelectedFolder?.ItemId;
                            machine.PublishVersion = machine.Version;
                            machine.PublishState = _options.CloudAppJson;

                            _dataHelper.AddAppPublishAuditEvent(new CloudAppPublishAuditEvent
                            {
                                AppId = machine.UniqueId,
                                Version = machine.Version,
                                VersionType = viewModel.IsMinorUpdate == true ? PublishType.Minor : PublishType.Major,
                                Comments = viewModel.VersionComments,
                                Location = machine.PublishTarget,
                                UserId = _dataHelper.User?.UniqueId ?? Guid.Empty,
                                WhenUtc = DateTime.UtcNow
                            });

                            // Save the changes.
                            _dialogDispatcher.Invoke(async () => await pcm.SerializeDataAsync(null));
                        };

                        // Runs if publishing fails. The app already carries the new version
                        // number, so it is set back to PreviousVersion and saved, and the next
                        // publish reuses the same number.
                        _options.CloudAppErrorCallback = () =>
                        {
                            // On error the cloudApp already has the new version number so use the previous version number
                            // so it can be re-published with the correct updates.
                            var machine = (CloudApp) _dataHelper.FindMachine(cloudApp.UniqueId);
                            machine.Version = viewModel.PreviousVersion;

                            // Save the changes.
                            _dialogDispatcher.Invoke(async () => await pcm.SerializeDataAsync(null));
                        };

                        try
                        {
                            // As in PublishApp, parameter variables are removed before resources
                            // are written into the manifest. Variables are not written into the
                            // manifest here.
                            AppDeploymentUtils.RemoveVariablesThatAreParameters(machine, _options.AppManifest.MetaParameters);
                            AppDeploymentUtils.SetAppManifestResources(machine, _dataHelper.Settings, _options.AppManifest);

                            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dsapp");
                            Export(machine, tempFile, new DataProviderLookupHelperWrapper(dep));
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Error("Error publishing Cloud Appmaker.", ex);
                            _dialogDispatcher.ShowErrorMessage("The Cloud Appmaker could not be published.", "Error Publishing Cloud Appmaker");
                        }
                    }

                    return true;
                }
            }
            else
            {
                _dialogDispatcher.ShowErrorMessage("This " + ChannelOrMachineText(cloudApp) + " has no scheduled content.", "Error");
            }

            return false;
        }

        #endregion

        #region Deployment

        /// <summary>
        /// Ends the busy state set by Export and ShowDeploymentDialog. The exporter is disposed and
        /// set to null, so a second call neither disposes it twice nor fails.
        /// </summary>
        public void NotifyDeploymentCompleted()
        {
            _deploymentInProgress = false;

            if (_options.ChannelExporter != null)
            {
                _options.ChannelExporter.Dispose();
                _options.ChannelExporter = null;
            }
        }

        /// <summary>
        /// Shows the one-at-a-time error and returns false while the static flag is set. It only
        /// reads the flag and never sets it.
        /// </summary>
        private bool CheckBusy()
        {
            var success = !_deploymentInProgress;
            if (!success)
            {
                _dialogDispatcher.ShowErrorMessage("You can only run one deployment at a time.", "Error");
            }

            return success;
        }

        /// <summary>
        /// Opens the deployment dialog only if the channel has scheduled content, otherwise it
        /// shows an error with the wording from ChannelOrMachineText.
        /// </summary>
        private void DeployChannel(Channel channel, bool showAdvancedOptions)
        {
            // check machines exist channel(s)
            var canDeploy = ZalvaTro.Deploy.DeploymentDataBuilder.CanDeploy(channel, true);
            if (canDeploy)
            {
                ShowDeploymentDialog(channel, showAdvancedOptions);
            }
            else
            {
                _dialogDispatcher.ShowErrorMessage("This " + ChannelOrMachineText(channel) + " has no scheduled content to deploy.", "Error");
            }
        }

        /// <summary>
        /// With advanced options requested, the advanced dialog runs first, and a null result is
        /// taken as a cancel that starts nothing. Without them, the shared options are used as they
        /// are.
        /// </summary>
        private void ShowDeploymentDialog(ILevel levelToDeploy, bool showAdvancedOptions)
        {
            ZalvaTro.Deploy.DeploymentOptions advancedOptions = null;
            if (showAdvancedOptions)
            {
                advancedOptions = _dialogDispatcher.ShowDeploymentAdvancedDialog();
            }

            // Non-short-circuit OR: the dialog opens when advanced options were not requested, or
            // when they were and the advanced dialog returned options.
            if (!showAdvancedOptions | advancedOptions != null)
            {
                if (advancedOptions != null)
                {
                    _options.InterruptionBehavior = advancedOptions.InterruptionBehavior;
                    _options.PlayContentImmediately = advancedOptions.PlayContentImmediately;
                    // Only these three advanced settings are copied into the shared options; the
                    // rest of the returned options are ignored.
                    _options.PlayContentWhen = Sanitize(advancedOptions.PlayContentWhen);
                }

                _deploymentInProgress = true;
                // No deployment types are passed, unlike the Export path.
                _dialogDispatcher.ShowDeploymentDialog(_dataHelper, levelToDeploy, _options, _deploymentId, null, this);
            }
        }

        /// <summary>
        /// Keeps the date and the hour and minute, dropping seconds and sub-second parts, so
        /// 14:37:52.8 becomes 14:37:00. The DateTime constructor also gives the result Unspecified
        /// kind.
        /// </summary>
        private static DateTime Sanitize(DateTime when) => new DateTime(when.Year, when.Month, when.Day, when.Hour, when.Minute, 0); // remove seconds

        /// <summary>
        /// True when storage reports updates for any player id collected under the level. For a
        /// level that is neither a location nor a channel the id list is empty.
        /// </summary>
        private static bool StorageHasUpdatedPlayers(ILevel level, IDataProviderHelper dataHelper)
        {
            var uniqueIds = GetPlayerUniqueIds(level);
            return dataHelper.StorageHasUpdates(uniqueIds);
        }

        /// <summary>
        /// Recurses through nested locations collecting only enabled machines and channels. For a
        /// Channel (a Machine is one) its id is returned whether or not it is enabled. Any other level returns an
        /// empty list, and the same id can appear twice if it is reachable twice.
        /// </summary>
        private static List<Guid> GetPlayerUniqueIds(ILevel level)
        {
            var uniqueIds = new List<Guid>();

            if (level is Location location)
            {
                foreach (var machine in location.Machines)
                {
                    if (machine.Enabled)
                    {
                        uniqueIds.Add(machine.UniqueId);
                    }
                }

                foreach (var channel in location.Channels)
                {
                    if (channel.Enabled)
                    {
                        uniqueIds.Add(channel.UniqueId);
                    }
                }

                // Nested locations add their ids after this location's own machines and channels,
                // so the list follows the tree depth-first.
                foreach (var loc in location.Locations)
                {
                    uniqueIds.AddRange(GetPlayerUniqueIds(loc));
                }
            }
            else if (level is Channel channel)
            {
                uniqueIds.Add(channel.UniqueId);
            }

            return uniqueIds;
        }

        #endregion // Deployment
    }
}
