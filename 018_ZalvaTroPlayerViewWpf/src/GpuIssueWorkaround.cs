using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ZalvaTro.PlayerViewWpf
{
  /// <summary>
  /// Settings and the one-time run of the workarounds for GPU drivers that leave stale or clipped
  /// video on screen: views skip clipping when IsClippingDisabled, and when IsResizeEnabled the
  /// main window is resized by one pixel and back once, at the moment RunTrigger names.
  /// A full-screen player on several monitors is pseudo-maximized instead of maximized: the main
  /// window stays Normal and is placed over its whole screen (WantPseudoMaximization, then
  /// ManuallyPseudoMaximize).
  /// </summary>
  public static class GpuIssueWorkaround
  {
    public static bool IsClippingDisabled { get; set; }

    public static bool IsResizeEnabled { get; set; }

    public static GpuIssueWorkaroundRunTrigger RunTrigger { get; set; }

    public static bool HasRun { get; private set; }

    /// <summary>
    /// True from Run's resize until the window is back at its width; the window's size and state
    /// handlers let those changes pass.
    /// </summary>
    public static bool IsRunning { get; private set; }

    /// <summary>
    /// Set at startup when the player is to fill its screen without being maximized.
    /// </summary>
    public static bool WantPseudoMaximization { get; set; }

    public static bool HasAppliedPseudoMaximization { get; private set; }

    /// <summary>
    /// Grows the main window by one pixel and restores it on the next dispatcher pass, which makes
    /// the driver rebuild its surfaces. Runs once; without a main window nothing happens.
    /// </summary>
    public static void Run()
    {
      var window = Application.Current?.MainWindow;
      if (HasRun || window == null)
        return;

      HasRun = true;
      IsRunning = true;
      var width = window.Width;
      window.Width = (double.IsNaN(width) ? window.ActualWidth : width) + 1;
      window.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
      {
        window.Width = width;
        IsRunning = false;
      }));
    }

    /// <summary>
    /// Places the main window, borderless and Normal, over the whole screen it is on. Without a
    /// main window nothing happens.
    /// </summary>
    public static void ManuallyPseudoMaximize()
    {
      var window = Application.Current?.MainWindow;
      if (window == null)
        return;

      var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle).Bounds;
      var fromDevice = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
      var topLeft = fromDevice.Transform(new Point(screen.Left, screen.Top));
      var bottomRight = fromDevice.Transform(new Point(screen.Right, screen.Bottom));

      window.WindowState = WindowState.Normal;
      window.WindowStyle = WindowStyle.None;
      window.ResizeMode = ResizeMode.NoResize;
      window.Left = topLeft.X;
      window.Top = topLeft.Y;
      window.Width = bottomRight.X - topLeft.X;
      window.Height = bottomRight.Y - topLeft.Y;
      HasAppliedPseudoMaximization = true;
    }
  }
}
