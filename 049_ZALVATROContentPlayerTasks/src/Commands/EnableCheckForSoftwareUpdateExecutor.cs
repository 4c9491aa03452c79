/*
 * Re-enables the software update check by setting WantCheckForSoftwareUpdate. The check time comes
 * from SetCheckForSoftareUpdateTimeExecutor.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class EnableCheckForSoftwareUpdateExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandEnableCheckForUpdate>
  {
    public EnableCheckForSoftwareUpdateExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandEnableCheckForUpdate command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.WantCheckForSoftwareUpdate = true;
    }
  }
}
