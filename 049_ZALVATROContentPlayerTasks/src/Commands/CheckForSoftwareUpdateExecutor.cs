/*
 * Runs the typed check-for-update command by passing straight to the main task's software update
 * check, without reading any parameters.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class CheckForSoftwareUpdateExecutor
        : CommandExecutor<ContentManager.DataModel.PlayerCommandCheckForUpdate> {
        public CheckForSoftwareUpdateExecutor(
            MainTask mainTask,
            ContentManager.DataModel.PlayerCommandCheckForUpdate command
        ) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            MainTask.CheckForSoftwareUpdate();
        }
    }
}
