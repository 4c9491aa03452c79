/*
 * Clears the resize workaround flag in the main task's device settings without condition. The
 * stored ResizeWorkaroundRule is not touched.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisableResizeWorkaroundExecutor : CommandGeneralExecutor
  {
    public DisableResizeWorkaroundExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      MainTask.DeviceSettings.IsResizeWorkaroundEnabled = false;
    }
  }
}
