/*
 * Stops automatic reboots by clearing WantReboot in the device settings. EnableAutoRebootExecutor
 * sets it again, and SetAutoRebootTimeExecutor sets the time.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisableAutoRebootExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandDisableAutoReboot>
  {
    public DisableAutoRebootExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandDisableAutoReboot command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.WantReboot = false;
    }
  }
}
