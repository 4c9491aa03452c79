/*
 * Enables the clipping workaround, optionally only on hardware that the main task reports as
 * problematic. The CheckHardware parameter decides this. When it parses as true, the flag is set
 * only if IsRunningOnProblematicHardware holds. When it is missing, false or unparsable, the flag
 * is set without condition.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class EnableClippingWorkaroundExecutor : CommandGeneralExecutor
  {
    private const string CommandName = nameof(EnableClippingWorkaroundExecutor);
    private const string CheckHardwareParameterName = "CheckHardware";
    private const bool CheckHardwareParameterDefaultValue = false;

    public EnableClippingWorkaroundExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      if (ShouldExecute) MainTask.DeviceSettings.IsClippingWorkaroundEnabled = true;
    }

    private bool ShouldExecute => !WantCheckHardware || MainTask.IsRunningOnProblematicHardware;

    private bool WantCheckHardware
    {
      get
      {
        string checkHardware;
        if (TryGetParameterValue("CheckHardware", out checkHardware))
        {
          bool wantCheck;
          // Example: CheckHardware "yes" fails bool.TryParse, logs a warning and reads as false,
          // so the workaround is enabled anywhere.
          if (bool.TryParse(checkHardware, out wantCheck)) return wantCheck;

          Logging.Logger.Warn($"{CommandName}: invalid {CheckHardwareParameterName} value \"{checkHardware}\". Defaulting to {CheckHardwareParameterDefaultValue}");
          return false;
        }
        return false;
      }
    }
  }
}
