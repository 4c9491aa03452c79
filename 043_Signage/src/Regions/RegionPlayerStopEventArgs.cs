/*
 * Carries the stopping region player with the content-set stop arguments and works out whether the
 * stop ends a sequence region.
 */
using Signage.ContentSets;

namespace Signage.Regions
{
  public class RegionPlayerStopEventArgs:System.EventArgs
  {
    public readonly RegionPlayer RegionPlayer;
    public readonly ContentSetPlayerStopEventArgs SetArgs;

    public RegionPlayerStopEventArgs(RegionPlayer regionPlayer, ContentSetPlayerStopEventArgs setArgs)
    {
      RegionPlayer = regionPlayer;
      SetArgs = setArgs;
    }

    public bool IsSequenceRegionStopping
    {
      get
      {
        // SetArgs must be non-null. The PlayerArgs null check comes first, so Reason is read only
        // when PlayerArgs is present.
        return SetArgs.PlayerArgs != null
               && SetArgs.PlayerArgs.Reason != Contents.ContentPlayerStopReason.SpecificPlayRequested 
               && RegionPlayer.IsSequencePlayer 
               && RegionPlayer.AtLastCandidate;
      }
    }

  }
}
