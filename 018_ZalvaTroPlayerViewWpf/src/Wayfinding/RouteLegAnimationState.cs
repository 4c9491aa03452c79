/*
 * States of one route leg animation, which can also be paused.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum RouteLegAnimationState
  {
    None,
    Running,
    Paused,
    Completed,
    Stopped
  }
}
