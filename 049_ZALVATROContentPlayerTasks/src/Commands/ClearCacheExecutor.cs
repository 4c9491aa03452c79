/*
 * Turns the ClearCache command into a clear-cache request sent to the player's listeners, carrying
 * an optional RestartPlayer flag. IsAsync reports true, and the returned request is not awaited
 * here.
 */
using ZalvaTro.ContentPlayerShared.IPC;

namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class ClearCacheExecutor : CommandGeneralExecutor {

        public ClearCacheExecutor(
            MainTask mainTask,
            ContentManager.DataModel.PlayerCommandGeneral command
        ) : base(mainTask, command) {
        }

        public override bool IsAsync { get { return true; } }

        protected override void ExecuteInternal() {
            bool restartPlayer = false;

            if (ParameterExists("RestartPlayer")) {
                // A RestartPlayer value that is not a boolean falls back to false instead of
                // failing the command.
                restartPlayer = BooleanParameterValue("RestartPlayer", defaultValue: false);
            }

            MainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(
              new PlayerRequestClearCache { RestartPlayer = restartPlayer }
            );
        }
    }
}
