/*
 * Zoom and pan operation states: disabled, active or enabled.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum ZoomAndPanOperationState
  {
    Disabled,
    Active,
    Enabled
  }
}
