/*
 * Result of handling a gesture start: do nothing, or capture the gesture.
 */
namespace ZalvaTro.PlayerViewWpf
{
  public enum GestureStartedResult
  {
    None,
    Capture
  }
}
