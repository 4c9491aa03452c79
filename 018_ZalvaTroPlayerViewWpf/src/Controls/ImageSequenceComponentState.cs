/*
 * States of an image sequence component: loading, stopped, paused or playing.
 */
namespace ZalvaTro.PlayerViewWpf.Controls
{
  internal enum ImageSequenceComponentState
  {
    Load,
    Stop,
    Pause,
    Play
  }
}
