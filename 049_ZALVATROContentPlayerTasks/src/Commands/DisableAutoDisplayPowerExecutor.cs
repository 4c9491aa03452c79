/*
 * Turns off automatic display power management by clearing its flag in the device settings.
 * EnableAutoDisplayPowerExecutor sets the flag again.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisableAutoDisplayPowerExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandDisableAutoDisplayPower>
  {
    public DisableAutoDisplayPowerExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandDisableAutoDisplayPower command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.IsDisplayPowerManaged = false;
    }
  }
}
