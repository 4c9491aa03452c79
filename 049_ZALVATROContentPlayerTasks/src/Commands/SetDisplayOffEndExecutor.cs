/*
 * Sets the display power-on time from the command's end time, and whether the display is
 * auto-adjusted when it powers on.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetDisplayOffEndExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetDisplayOffEnd>
  {
    public SetDisplayOffEndExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetDisplayOffEnd command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.DisplayPowerOnTime = Command.EndTime;
      DeviceSettings.IsDisplayAdjustedOnPowerOn = Command.AutoAdjustOnPowerOn;
    }
  }
}
