/*
 * Sets the display power-off time from the command's start time. SetDisplayOffEndExecutor sets the
 * matching power-on time.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetDisplayOffStartExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetDisplayOffStart>
  {
    public SetDisplayOffStartExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetDisplayOffStart command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.DisplayPowerOffTime = Command.StartTime;
    }
  }
}
