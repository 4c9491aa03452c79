/*
 * Sets whether logs are sent from the required Enabled boolean; a missing or non-boolean value
 * fails the command without changing anything.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigureUploadLogsExecutor : CommandGeneralExecutor {
		public ConfigureUploadLogsExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
		protected override void ExecuteInternal() {
			DeviceSettings.WantSendLogs = BooleanParameterValue("Enabled");
		}
	}
}
