/*
 * Re-enables automatic reboots by setting WantReboot in the device settings. The reboot time
 * itself comes from SetAutoRebootTimeExecutor.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class EnableAutoRebootExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandEnableAutoReboot>
  {
    public EnableAutoRebootExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandEnableAutoReboot command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.WantReboot = true;
    }
  }
}
