/*
 * Forwards the whole command to the main task's listeners through SendCommandToListenersAsync,
 * without awaiting it. The command reports itself asynchronous through IsAsync.
 */
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SendCommandToPlayerExecutor : CommandExecutor<PlayerCommand>
  {
    public SendCommandToPlayerExecutor(MainTask mainTask, PlayerCommand command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      MainTask.SendCommandToListenersAsync(Command);
    }
  }
}
