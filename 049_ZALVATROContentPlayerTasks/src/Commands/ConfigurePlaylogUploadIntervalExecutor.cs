/*
 * Optionally replaces the log-sending time windows, then sets whether logs are sent from the
 * required Enabled flag. A missing or invalid Enabled throws only after any new windows were
 * stored.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigurePlaylogUploadIntervalExecutor : CommandGeneralExecutor {
		public ConfigurePlaylogUploadIntervalExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

		protected override void ExecuteInternal() {
			if (ParameterExists("TimeWindows")) {
				ContentManager.DataModel.TimeWindow[] timeWindows = TimeWindowListParameterValue("TimeWindows");

				DeviceSettings.SendLogsTimeWindows = timeWindows;
			}

			DeviceSettings.WantSendLogs = BooleanParameterValue("Enabled");
		}
	}
}
