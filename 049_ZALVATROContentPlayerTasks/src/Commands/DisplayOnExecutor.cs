
/*
 * Switches the display on through the display control, using the RS-232 request that
 * Rs232CommandExecutor builds from the command's display fields.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisplayOnExecutor : Rs232CommandExecutor<ContentManager.DataModel.PlayerCommandDisplayOn>
  {
    public DisplayOnExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandDisplayOn command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DisplayControl.SetPower(Request, true);
    }
  }
}
