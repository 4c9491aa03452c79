/*
 * Installs a hot spot that opens the configuration dialog on each targeted profile. The command's
 * rectangles are converted into one PlayerHotSpotSequence whose script calls
 * Player.ShowConfigurationDialog(). For each profile, existing configuration-dialog hot spots are
 * dropped. The remaining hot spots are checked against the new one and overlaps are warned about,
 * then the new sequence is appended.
 */
using System.Linq;

using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetConfigurationHotSpotExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetConfigurationHotSpot>
  {
    public SetConfigurationHotSpotExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetConfigurationHotSpot command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      var profiles = TargetProfiles;
      if (profiles == null || !profiles.Any())
      {
        Logging.Logger.Error("PlayerCommandSetConfigurationHotSpot: " + MatchFailedText + ". Ignoring.");
        return;
      }
      // A null or empty rectangle list is only warned about, and every profile's hot spots stay
      // unchanged.
      if (Command.HotSpots == null || Command.HotSpots.Length == 0)
      {
        Logging.Logger.Warn("PlayerCommandSetConfigurationHotSpot: no rectangles given.");
        return;
      }
      var hotSpot = new PlayerHotSpotSequence
        {
          Spots = Command.HotSpots.Select(r => PlayerHotSpotRectangle.ConvertOld(r)).ToArray(),
          Script = "Player.ShowConfigurationDialog();"
        };
      foreach (var kvp in profiles)
      {
        var settings = kvp.Value.Settings;
        if (settings.HotSpots == null)
        {
          settings.HotSpots = new[] { hotSpot };
        }
        else
        {
          // This is a lazy query over the current array. It is enumerated by the overlap loop and
          // again by Union, before HotSpots is replaced.
          var oldHotSpots = settings.HotSpots.Where(hs => !SignageStatus.IsConfigurationDialogHotSpot(hs));
          foreach (var oldHotSpot in oldHotSpots)
          {
            bool overlapsOldHotSpot = oldHotSpot.Contains(hotSpot.Spots);
            bool newHotSpotOverlapsThis = hotSpot.Contains(oldHotSpot.Spots);
            // As the messages state, Contains true in both directions is treated as an exact
            // match. Either direction alone is an overlap, and neither direction logs nothing.
            if (overlapsOldHotSpot && newHotSpotOverlapsThis) Logging.Logger.Warn("Sequence of new hot spot " + hotSpot + " exactly matches sequence of existing hot spot " + oldHotSpot + ". Correct behavior is not guaranteed.");
            else if (overlapsOldHotSpot) Logging.Logger.Warn("Sequence of old hot spot " + oldHotSpot + " overlaps sequence of new hot spot " + hotSpot + ". Correct behavior is not guaranteed.");
            else if (newHotSpotOverlapsThis) Logging.Logger.Warn("Sequence of new hot spot " + hotSpot + " overlaps sequence of old hot spot " + oldHotSpot + ". Correct behavior is not guaranteed.");
          }
          settings.HotSpots = oldHotSpots.Union(new[] { hotSpot }).ToArray();
        }
      }
    }
  }
}
