/*
 * Sets the device's screenshot upload flag from the required Enabled boolean; a missing or invalid
 * value throws before the setting changes.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ConfigureUploadScreenshotExecutor : CommandGeneralExecutor {
		public ConfigureUploadScreenshotExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
		protected override void ExecuteInternal() {
            bool enable = BooleanParameterValue("Enabled");

            DeviceSettings.WantSendScreenshot = enable;
		}
	}
}
