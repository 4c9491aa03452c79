/*
 * Replaces the hot spots on the profiles matching the Profile parameter with the HotSpots array
 * taken from the command's attribute data.
 */
using System;
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetHotSpotsExecutor : CommandGeneralExecutor
  {
    public SetHotSpotsExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      string profileName;
      TryGetParameterValue("Profile", out profileName);
      // A null match is logged and ignored. Missing HotSpots data throws ArgumentException. In
      // both cases no profile is changed.
      var profiles = MatchProfile(profileName);
      if (profiles == null)
      {
        Logging.Logger.Error("PlayerCommandSetHotSpots: no profile matching name \"" + profileName + "\". Ignoring.");
        return;
      }
      PlayerHotSpotSequence[] hotSpots;
      if (!TryGetAttributeData("HotSpots", out hotSpots)) throw new ArgumentException("Data did not contain HotSpots.");

      foreach (var kvp in profiles) kvp.Value.Settings.HotSpots = hotSpots;
    }
  }
}
