/*
 * Contract for views that take part in gestures: start and progress return whether to capture,
 * while cancel and complete only notify.
 */
using ZalvaTro.PlayerViewWpf.Gestures;
using ZalvaTro.Contracts.Gestures;

namespace ZalvaTro.PlayerViewWpf
{
  public interface IPlayerView
  {
    GestureStartedResult HandleGestureStarted( IGestureStartInfo info );
    GestureProgressResult HandleGestureProgress( GestureProgressEventArgs e );
    void HandleGestureCanceled( GestureCanceledEventArgs e );
    void HandleGestureCompleted( GestureCompletedEventArgs e );
  }
}
