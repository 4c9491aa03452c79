/*
 * Lifecycle of a route animation, including waits before the first cycle and between cycles.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum RouteAnimationState
  {
    None,
    BeforeFirstCycle,
    Running,
    BetweenCycles,
    Completed,
    Stopped
  }
}
