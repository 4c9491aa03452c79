/*
 * Reboots the machine through the main task with the player-requested reboot close reason. The
 * command reports itself asynchronous through IsAsync.
 */
using ZalvaTro.ContentPlayerShared;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class RebootExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandReboot>
  {
    public RebootExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandReboot command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      MainTask.RestartMachine(PlayerCloseReason.MachineRebootRequestedByPlayer);
    }
  }
}
