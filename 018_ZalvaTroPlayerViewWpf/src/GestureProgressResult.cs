/*
 * Result of handling gesture progress: do nothing, or capture the gesture.
 */
namespace ZalvaTro.PlayerViewWpf
{
  public enum GestureProgressResult
  {
    None,
    Capture
  }
}
