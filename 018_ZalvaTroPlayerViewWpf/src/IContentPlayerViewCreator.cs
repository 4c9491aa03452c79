/*
 * Factory that builds a content player view for a given region view.
 */
namespace ZalvaTro.PlayerViewWpf
{
  public interface IContentPlayerViewCreator
  {
    ContentPlayerView CreatePlayerView( RegionPlayerView regionView );
  }
}
