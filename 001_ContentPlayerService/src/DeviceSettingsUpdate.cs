/*
 * Applies a caller's change to the service's shared device settings, then reconfigures the parts
 * of the service that those settings feed. Execute runs the update action on the live settings
 * object and reads which properties now report dirty to decide the extra work. That work covers
 * reconfiguring the log level, updating display volume and input, and cancelling a busy remote
 * deployment when proxy or data-directory settings change. It also moves the deployment folder.
 * The memory monitor, restarter, proxy and device management configuration run on every call,
 * whatever changed.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using static Logging;

namespace ContentPlayerService
{
    internal class DeviceSettingsUpdate
    {
        private readonly ServiceMain _service;

        private DeviceSettings DeviceSettings
        {
            get { return _service.DeviceSettings; }
        }

        private ServiceDeploymentManager DeploymentManager
        {
            get { return _service.DeploymentManager; }
        }

        /// <summary>
        /// When set, Execute removes the signage share, and this takes priority over IsShareManaged
        /// ensuring that the share exists.
        /// </summary>
        public bool WantRemoveShare { get; set; }

        public DeviceSettingsUpdate(ServiceMain service)
        {
            if (service == null)
                throw new ArgumentNullException("ServiceMessageEventArgs");
            _service = service;
        }

        /// <summary>
        /// The action receives the live settings object, so the dirty checks below see its changes;
        /// a null action throws before anything is reconfigured.
        /// </summary>
        public void Execute(Action<DeviceSettings> updateAction)
        {
            // update settings
            updateAction(DeviceSettings);

            // log level may have changed
            if (DeviceSettings.IsDirty("LogLevel"))
                _service.ConfigureLogLevel();

            // try update display settings
            try
            {
                // A failure here is only logged, so the remaining configuration steps still run.
                _service.UpdateDisplaySettings(
                    DeviceSettings.IsDirty("VolumeLevel"),
                    DeviceSettings.IsDirty("MonitorVideoInput"));
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "Error updating display settings during device settings save.", ex);
            }

            // look for data direcotry change
            var wasPlayerDataDirChanged = DeviceSettings.IsDirty("PlayerDataDirectory");

            // look for any connection settings change
            var wasConnectionSettingsChanged = DeviceSettings.IsDirty("ProxyConnectionProperties") ||
                                               DeviceSettings.IsDirty("ProxyBypassList");

            // process these changes
            _service.ConfigureProcessMemoryMonitor();
            _service.ConfigurePlayerRestarter();
            _service.ConfigureProxy();
            _service.ConfigureDeviceManagementSettings();
            // A busy remote deployment is cancelled when its proxy or data directory may have
            // changed under it; a null deployment manager skips this step.
            if ((wasConnectionSettingsChanged || wasPlayerDataDirChanged) &&
                DeploymentManager != null &&
                DeploymentManager.IsRemoteDeployBusy)
            {
                Logger.Warn("Device settings update caused cancellation of remote deployment check.");
                DeploymentManager.CancelRemoteDeploy();
            }
            // The service switches to the new directory before the path is written to the
            // registry.
            if (wasPlayerDataDirChanged)
            {
                // applies to Service _and_ Player (and builds Service-specific paths)
                _service.ChangeCustomDeploymentFolder(DeviceSettings.PlayerDataDirectory);
                // applies to Service _and_ Player 
                RegistryTweaks.WriteCustomDeploymentPath(DeviceSettings.PlayerDataDirectory);
            }

            // update share permissions
            if (WantRemoveShare)
                PermissionsManager.RemoveCurrentSignageShare();
            else if (DeviceSettings.IsShareManaged)
                PermissionsManager.EnsureContentPlayerShareExistsAsync();

            // refresh web services since web config may have changed
            _service.RefreshServiceHostBasedOnSettings();
        }
    }
}
