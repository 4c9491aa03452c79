/*
 * Turns off the software update check by clearing WantCheckForSoftwareUpdate. The matching enable
 * executor sets it again, and SetCheckForSoftareUpdateTimeExecutor sets the time.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisableCheckForSoftwareUpdateExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandDisableCheckForUpdate>
  {
    public DisableCheckForSoftwareUpdateExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandDisableCheckForUpdate command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.WantCheckForSoftwareUpdate = false;
    }
  }
}
