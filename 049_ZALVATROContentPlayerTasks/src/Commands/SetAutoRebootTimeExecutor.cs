/*
 * Copies the command's reboot time into the device settings. Whether reboots happen at all is set
 * by the enable and disable reboot commands.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetAutoRebootTimeExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetAutoRebootTime>
  {
    public SetAutoRebootTimeExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetAutoRebootTime command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.RebootTime = Command.RebootTime;
    }
  }
}
