/*
 * Applies a caller's change to the device settings that MainTask owns, then reconfigures whatever
 * depends on them. Execute runs the update action on the shared settings object. The settings'
 * dirty flags decide the conditional steps: log level, display settings and cancelling a remote
 * deploy. The memory monitor, player restarter, proxy and device-management configuration are
 * re-run unconditionally. Share handling and a web app refresh come last.
 */
namespace ZALVATRO.ContentPlayerTasks
{
    using System;

    internal class DeviceSettingsUpdate
    {
        /// <summary>
        /// DeviceSettings and DeploymentManager are read through MainTask on every access rather
        /// than cached here.
        /// </summary>
        private readonly MainTask _mainTask;
        private ContentManager.DataModel.DeviceSettings DeviceSettings => this._mainTask.DeviceSettings;
        private ServiceDeploymentManager DeploymentManager => this._mainTask.DeploymentManager;

        public bool WantRemoveShare { get; set; }

        public DeviceSettingsUpdate(MainTask mainTask)
        {
            this._mainTask = mainTask ?? throw new ArgumentNullException("ServiceMessageEventArgs");
        }

        public void Execute(Action<ContentManager.DataModel.DeviceSettings> updateAction)
        {
            updateAction.Invoke(this.DeviceSettings);

            if (this.DeviceSettings.IsDirty(nameof(ContentManager.DataModel.DeviceSettings.LogLevel)))
            {
                this._mainTask.ConfigureLogLevel();
            }

            // A display failure is logged and swallowed so the remaining reconfiguration still
            // runs.
            try
            {
                this._mainTask.UpdateDisplaySettings(
                    this.DeviceSettings.IsDirty(nameof(ContentManager.DataModel.DeviceSettings.VolumeLevel)),
                    this.DeviceSettings.IsDirty(nameof(ContentManager.DataModel.DeviceSettings.MonitorVideoInput)));
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error updating display settings during device settings save.", ex);
            }

            // Captured before ConfigureProxy runs. When either proxy setting changed, a busy
            // remote deploy is cancelled below.
            bool needToCancelRemoteDeploy = this.DeviceSettings.IsDirty(nameof(ContentManager.DataModel.DeviceSettings.ProxyConnectionProperties))
                || this.DeviceSettings.IsDirty(nameof(ContentManager.DataModel.DeviceSettings.ProxyBypassList));

            this._mainTask.ConfigureProcessMemoryMonitor();
            this._mainTask.ConfigurePlayerRestarter();
            this._mainTask.ConfigureProxy();
            this._mainTask.ConfigureDeviceManagementSettings();

            // Cancellation happens only after the proxy has been reconfigured, and only when a
            // deployment manager exists and reports a remote deploy in progress.
            if (needToCancelRemoteDeploy && this.DeploymentManager is not null && this.DeploymentManager.IsRemoteDeployBusy)
            {
                Logging.Logger.Warn("Device settings update caused cancellation of remote deployment check.");
                this.DeploymentManager.CancelRemoteDeploy();
            }

            // Removing the share takes priority. Otherwise the share is ensured only when the
            // settings mark it as managed.
            if (this.WantRemoveShare)
            {
                ZalvaTro.ContentPlayerShared.PermissionsManager.RemoveCurrentSignageShare();
            }
            else
            {
                if (this.DeviceSettings.IsShareManaged)
                {
                    ZalvaTro.ContentPlayerShared.PermissionsManager.EnsureContentPlayerShareExistsAsync();
                }
            }

            this._mainTask.RefreshWebAppBasedOnSettings();
        }
    }
}
