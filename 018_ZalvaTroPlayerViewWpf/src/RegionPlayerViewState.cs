/*
 * Whether a region player view has started or ended.
 */
namespace ZalvaTro.PlayerViewWpf
{
  public enum RegionPlayerViewState
  {
    Started,
    Ended
  }
}
