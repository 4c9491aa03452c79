/*
 * Refreshes status by asking the main task to update display information. No data from the command
 * is used.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class RefreshStatusExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandRefreshStatus>
  {
    public RefreshStatusExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandRefreshStatus command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      MainTask.UpdateDisplayInfo();
    }
  }
}
