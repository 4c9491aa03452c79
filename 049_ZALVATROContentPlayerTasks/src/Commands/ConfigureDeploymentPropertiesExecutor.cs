/*
 * Sets the target channel's deployment polling interval when an Interval parameter is present.
 * Without one, the command changes nothing and does not look up the channel.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigureDeploymentPropertiesExecutor : CommandGeneralExecutor {
        public ConfigureDeploymentPropertiesExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            if (TryGetParameterValue("Interval", out string text)) {
                DeploymentSettingsForCommand.PollingInterval = TimeSpanParameterValue("Interval");
            }
        }
    }
}
