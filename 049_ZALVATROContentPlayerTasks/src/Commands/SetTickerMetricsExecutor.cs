/*
 * Sets the command's ticker speed on every profile in TargetProfiles. When TargetProfiles is null
 * or empty, it logs an error containing MatchFailedText and writes nothing.
 */
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetTickerMetricsExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetTickerMetrics>
  {
    public SetTickerMetricsExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetTickerMetrics command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      var profiles = TargetProfiles;
      if (profiles != null && profiles.Any())
      {
        foreach (var kvp in profiles) kvp.Value.Settings.TickerSpeed = Command.Speed;
      }
      else Logging.Logger.Error("PlayerCommandSetTickerMetrics: " + MatchFailedText + ". Ignoring.");
    }
  }
}
