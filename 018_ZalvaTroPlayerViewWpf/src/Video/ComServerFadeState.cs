/*
 * Phases of a COM server fade: loading, playing and ended.
 */
namespace ZalvaTro.PlayerViewWpf.Video
{
  internal enum ComServerFadeState
  {
    Loading,
    Playing,
    Ended,
  }
}
