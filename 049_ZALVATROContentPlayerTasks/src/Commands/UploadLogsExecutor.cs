/*
 * Starts a log upload through the main task with true as its argument, and reports itself
 * asynchronous through IsAsync.
 */
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class UploadLogsExecutor : CommandExecutor<PlayerCommandSendLogs>
  {
    public UploadLogsExecutor(MainTask mainTask, PlayerCommandSendLogs command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      MainTask.UploadLogsAsync(true);
    }
  }
}
