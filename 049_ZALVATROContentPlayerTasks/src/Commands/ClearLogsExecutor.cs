/*
 * Handles the ClearLogs command by passing directly to the main task's log clearing, without
 * reading any parameters.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ClearLogsExecutor : CommandGeneralExecutor {
        public ClearLogsExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }
        protected override void ExecuteInternal() {
            MainTask.ClearLogs();
        }
    }
}
