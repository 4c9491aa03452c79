/*
 * One timestamped X/Y point, held as a mutable value type.
 */
namespace ZalvaTro.PlayerViewWpf.Gestures
{
  internal struct Sample
  {
    public long TimeStamp;
    public double X;
    public double Y;
  }
}
