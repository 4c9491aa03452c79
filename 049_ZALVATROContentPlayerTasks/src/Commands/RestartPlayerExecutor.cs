/*
 * Requests a player restart from the main task and reports itself asynchronous. The Reason
 * parameter is optional; when missing or empty it becomes "Initiated from command". The close
 * reason is always PlayerClosedForInstaller.
 */
using ZalvaTro.ContentPlayerShared;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class RestartPlayerExecutor : CommandGeneralExecutor
  {
    public RestartPlayerExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      string reason;
      TryGetParameterValue("Reason", out reason);
      if (string.IsNullOrEmpty(reason)) reason = "Initiated from command";
      MainTask.SendPlayerRestartRequest(reason, PlayerCloseReason.PlayerClosedForInstaller);
    }
  }
}
