/*
 * Playback states of a media component; Unknown is the default value.
 */
namespace ZalvaTro.PlayerViewWpf.Controls
{
  internal enum MediaComponentState
  {
    Unknown,
    Play,
    Pause,
    Stop
  }
}
