
/*
 * Switches the display off through the display control, using the RS-232 request that
 * Rs232CommandExecutor builds from the command.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisplayOffExecutor : Rs232CommandExecutor<ContentManager.DataModel.PlayerCommandDisplayOff>
  {
    public DisplayOffExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandDisplayOff command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DisplayControl.SetPower(Request, false);
    }
  }
}
