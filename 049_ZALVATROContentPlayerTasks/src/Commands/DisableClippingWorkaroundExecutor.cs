/*
 * Clears the clipping workaround flag in the main task's device settings without condition, unlike
 * the enable command, which can depend on a hardware check.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class DisableClippingWorkaroundExecutor : CommandGeneralExecutor
  {
    public DisableClippingWorkaroundExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      MainTask.DeviceSettings.IsClippingWorkaroundEnabled = false;
    }
  }
}
