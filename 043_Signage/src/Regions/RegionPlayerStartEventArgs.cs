/*
 * Carries the starting region player together with the content-set start arguments that accompany
 * its start.
 */
using Signage.ContentSets;

namespace Signage.Regions
{
  public class RegionPlayerStartEventArgs:System.EventArgs
  {
    public readonly RegionPlayer RegionPlayer;
    public readonly ContentSetPlayerStartEventArgs SetArgs;

    public RegionPlayerStartEventArgs(RegionPlayer regionPlayer, ContentSetPlayerStartEventArgs setArgs)
    {
      RegionPlayer = regionPlayer;
      SetArgs = setArgs;
    }
  }
}
