/*
 * Starts a log upload to the cloud through the main task and reports itself asynchronous. The call
 * is not awaited here.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SendLogsToCloudExecutor : CommandGeneralExecutor
  {
    public SendLogsToCloudExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      MainTask.UploadLogsToCloudAsync();
    }
  }
}
