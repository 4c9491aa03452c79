/*
 * Pairs the region player that is transitioning out with the set-level transition-out arguments.
 */
using Signage.ContentSets;

namespace Signage.Regions
{
  public class RegionPlayerTransitionOutEventArgs
  {
    public readonly RegionPlayer RegionPlayer;
    public readonly ContentSetPlayerTransitionOutEventArgs SetArgs;

    public RegionPlayerTransitionOutEventArgs(RegionPlayer regionPlayer, ContentSetPlayerTransitionOutEventArgs setArgs)
    {
      RegionPlayer = regionPlayer;
      SetArgs = setArgs;
    }


    public bool IsSequenceRegionStopping
    {
      get
      {
        // Unlike the stop case, this ignores the set arguments and depends only on the player
        // being a sequence at its last candidate.
        return RegionPlayer.IsSequencePlayer
               && RegionPlayer.AtLastCandidate;
      }
    }
  }
}
