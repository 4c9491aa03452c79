/*
 * Switches the monitor's video input over RS-232. The command's VideoInput, given as a value or a
 * name, is resolved through MonitorVideoInputInfo first.
 */
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetMonitorVideoInputExecutor : Rs232CommandExecutor<PlayerCommandSetMonitorInput>
  {
    public SetMonitorVideoInputExecutor(MainTask mainTask, PlayerCommandSetMonitorInput command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DisplayControl.SetMonitorVideoInput(Request, MonitorVideoInputInfo.InputFromValueOrName(TypedCommand.VideoInput));
    }
  }
}
