/*
 * Applies a memory-watch command: the optional Enabled and Threshold parameters update the device
 * settings. The process memory monitor is then reconfigured, so the new values are picked up even
 * when neither parameter is present.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class ConfigureWatchMemoryUsageExecutor : CommandGeneralExecutor
  {
    public ConfigureWatchMemoryUsageExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      if (ParameterExists("Enabled")) DeviceSettings.WatchMemoryUsage = BooleanParameterValue("Enabled");
      if (ParameterExists("Threshold"))
      {
        double mb = DoubleParameterValue("Threshold");
        // Threshold is given in megabytes, so 1.5 becomes 1572864 bytes.
        DeviceSettings.MemoryUsageThresholdBytes = (ulong)(mb * 1024 * 1024);
      }
      MainTask.ConfigureProcessMemoryMonitor();
    }
  }
}
