using System;
using System.Windows;
using System.Windows.Threading;

namespace ZalvaTro.PlayerViewWpf
{
  /// <summary>
  /// Settings and the one-time run of the workarounds for GPU drivers that leave stale or clipped
  /// video on screen: views skip clipping when IsClippingDisabled, and when IsResizeEnabled the
  /// main window is resized by one pixel and back once, at the moment RunTrigger names.
  /// </summary>
  public static class GpuIssueWorkaround
  {
    public static bool IsClippingDisabled { get; set; }

    public static bool IsResizeEnabled { get; set; }

    public static GpuIssueWorkaroundRunTrigger RunTrigger { get; set; }

    public static bool HasRun { get; private set; }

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
      var width = window.Width;
      window.Width = (double.IsNaN(width) ? window.ActualWidth : width) + 1;
      window.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() => window.Width = width));
    }
  }
}
