/*
 * Copies the command's update check time into CheckForSoftwareUpdateTime. The enable and disable
 * check commands decide whether the check runs.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetCheckForSoftareUpdateTimeExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetCheckForUpdateTime>
  {
    public SetCheckForSoftareUpdateTimeExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetCheckForUpdateTime command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.CheckForSoftwareUpdateTime = Command.CheckForUpdateTime;
    }
  }
}
