namespace ZALVATRO.ContentPlayerTasks.Commands {
    /// <summary>
    /// Enabled is required. If it is missing or invalid, the command fails before the interval is
    /// changed.
    /// </summary>
    internal class ConfigureLogScreenshotExecutor : CommandGeneralExecutor {
        public ConfigureLogScreenshotExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            bool enabled = BooleanParameterValue("Enabled");

            if (ParameterExists("Interval")) {
                System.TimeSpan interval = TimeSpanParameterValue("Interval");
                DeviceSettings.ScreenshotInterval = interval;
            }

            // We set the enabled flag 2nd, since when enabling the upload
            // we will need to know what the interval is.
            DeviceSettings.IsScreenshotLogged = enabled;
        }
    }
}
