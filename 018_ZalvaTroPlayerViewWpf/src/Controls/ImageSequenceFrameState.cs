/*
 * Load progress of one image sequence frame: idle, loading or loaded.
 */
namespace ZalvaTro.PlayerViewWpf.Controls
{
  internal enum ImageSequenceFrameState
  {
    Idle,
    Loading,
    Loaded
  }
}
