
/*
 * Sets the display volume over RS-232 to the command's VolumeLevel through the display control.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetVolumeExecutor : Rs232CommandExecutor<ContentManager.DataModel.PlayerCommandSetVolume>
  {
    public SetVolumeExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetVolume command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DisplayControl.SetVolume(Request, TypedCommand.VolumeLevel);
    }
  }
}
