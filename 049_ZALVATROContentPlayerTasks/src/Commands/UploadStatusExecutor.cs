/*
 * Starts a status upload through the main task with true as its argument, and reports itself
 * asynchronous through IsAsync.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class UploadStatusExecutor : CommandGeneralExecutor
  {
    public UploadStatusExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      MainTask.UploadStatusAsync(true);
    }
  }
}
