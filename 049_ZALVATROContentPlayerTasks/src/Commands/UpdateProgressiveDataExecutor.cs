/*
 * Passes the command's progressive jackpot data straight to the main task's UpdateProgressiveData.
 * Nothing is checked or changed here.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class UpdateProgressiveDataExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandUpdateProgressiveData>
  {
    public UpdateProgressiveDataExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandUpdateProgressiveData command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      MainTask.UpdateProgressiveData(Command.ProgressiveJackpots);
    }
  }
}
