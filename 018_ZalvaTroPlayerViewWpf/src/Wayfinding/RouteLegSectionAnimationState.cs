/*
 * States of one route leg section animation; Stopped is the default value.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum RouteLegSectionAnimationState
  {
    Stopped,
    Completed,
    Running,
    Paused
  }
}
