/*
 * Asks the main task to delete persisted variables. A failure is only logged with the returned
 * message, so the command does not throw for it.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DeletePersistentVariablesExecutor : CommandGeneralExecutor
  {
    public DeletePersistentVariablesExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      string message;
      if (!MainTask.DeletePersistedVariables(out message)) Logging.Logger.Error("DeletePersistentVariables: Failed to delete persistent variables: " + message + ".");
    }
  }
}
