/*
 * Contract for stepping through an animated image's frames, reading the current frame and counting
 * plays against a maximum.
 */
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Controls
{
  public interface IAnimatedFrameHandler
  {
    int FrameWidth { get; }
    int FrameHeight { get; }
    int MaxPlayCount { get; set; }
    int CurrPlayCount { get; }
    bool IsComplete { get; }

    bool TryGetCurrentFrame( out ImageSource image );
    bool AdvanceFrame();
  }
}
