/*
 * Chooses the X or the Y part of a coordinate.
 */
namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
  internal enum CoordinateComponent
  {
    X,
    Y
  }
}
