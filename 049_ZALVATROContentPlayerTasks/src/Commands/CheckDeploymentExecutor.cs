/*
 * Runs the CheckDeployment command for the channel named by TargetChannelId. When that channel's
 * deployment settings are remote, the deployment manager checks the channel and alerts on change.
 * A non-remote channel only gets a log line when the device has a Cloud channel ID, and otherwise
 * the command fails with ArgumentException.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class CheckDeploymentExecutor : CommandGeneralExecutor {
        public CheckDeploymentExecutor(
            MainTask mainTask,
            ContentManager.DataModel.PlayerCommandGeneral command)
            : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            // Refresh is optional and defaults to false, but a value that is present and not a
            // boolean throws and fails the command.
            bool forceFolderEvaluation = ParameterExists("Refresh")
                && BooleanParameterValue("Refresh");
            string channelId = TargetChannelId;

            ContentManager.DataModel.DeploymentSettings settings = DeploymentSettingsForCommand;
            ContentManager.DataModel.DeviceSettings deviceSettings = MainTask.DeviceSettings;

            if (settings == null) {
                throw new System.ArgumentException(
                    $"{CommandName}: no deployent settings for channel \"{channelId}\"."
                );
            }

            if (!settings.IsRemote && string.IsNullOrEmpty(deviceSettings.ZalvatroCloudChannelId)) {
                throw new System.ArgumentException(
                    $"{CommandName}: channel \"{channelId}\" does not pull deployments or use Cloud deployments."
                );
            }

            if (settings.IsRemote) {
                bool alertOnChange = true;
                DeploymentManager.CheckDeployment(channelId, forceFolderEvaluation, alertOnChange);
            } else {
                Logging.Logger.Info("CheckDeployment command is not applicable for players using Cloud deployments.");
            }
        }
    }
}
