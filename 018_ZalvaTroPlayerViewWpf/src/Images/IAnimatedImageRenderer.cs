/*
 * Contract for animated image renderers that start, stop and pause playback and draw into a given
 * rectangle.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Images
{
  public interface IAnimatedImageRenderer
  {
    bool IsPlaying { get; }

    void Start();

    void Stop();

    void Pause();

    void Render( DrawingContext dc, Rect rect );
  }
}
