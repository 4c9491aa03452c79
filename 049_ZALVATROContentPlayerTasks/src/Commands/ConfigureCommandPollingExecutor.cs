/*
 * Turns command polling on or off in the target channel's deployment settings, and first sets the
 * polling interval if one is given. A bad Enabled value, Interval value or channel throws before
 * any setting is assigned.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigureCommandPollingExecutor : CommandGeneralExecutor {
        public ConfigureCommandPollingExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            bool enabled = BooleanParameterValue("Enabled");
            ContentManager.DataModel.DeploymentSettings settings = DeploymentSettingsForCommand;

            if (ParameterExists("Interval")) {
                System.TimeSpan interval = TimeSpanParameterValue("Interval");
                settings.CommandPollingInterval = interval;
            }

            settings.IsCommandPollingEnabled = enabled;
        }
    }
}
