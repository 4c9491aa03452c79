/*
 * Outcome of a pan-zoom command: success, failure or floor mismatch.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum PanZoomCommandHandlerResult
  {
    Success,
    Failure,
    FloorMismatch
  }
}
