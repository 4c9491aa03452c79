/*
 * Zoom direction: in or out.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum ZoomOperation
  {
    ZoomIn,
    ZoomOut
  }
}
