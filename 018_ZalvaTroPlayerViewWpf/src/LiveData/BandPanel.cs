/*
 * Canvas that holds a band's label elements and owns their cleanup. AddLabel puts a controller's
 * label into Children. Disposal recovers the controllers from the children, disposes each one, and
 * then disposes the band view model attached to the panel. ReleaseBandPanel applies the same
 * cleanup to any Panel and uses Dispose when the panel is itself disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
  /// <summary>
  /// Serves as the container for the visual tree of a <see cref="WpfBand"/>.
  /// </summary>
  internal class BandPanel : Canvas, IDisposable
  {
    public BandPanel()
    { }

    public void AddLabel(LiveDataLabelController labelController)
    { Children.Add(labelController.Label); }

    #region Dispose

    public bool IsDisposed { get; private set; }

    ~BandPanel()
    { Dispose(false); }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if(IsDisposed)
      { return; }

      if(disposing)
      {
        DisposeLabels(this);

        DisposeBandViewModel(this);
      }

      IsDisposed = true;
    }

    /// <summary>
    /// A disposable panel goes through Dispose, so its IsDisposed guard makes a repeated release a
    /// no-op; any other panel gets the same label and view model cleanup directly.
    /// </summary>
    public static void ReleaseBandPanel(Panel container)
    {
      if(container is IDisposable disposable)
      { disposable.Dispose(); }
      else
      {
        DisposeLabels(container);

        DisposeBandViewModel(container);
      }
    }

    static private void DisposeBandViewModel(Panel panel)
    {
      // Panels with no band view model attached are skipped by the null-conditional call.
      WpfLabelViewModel.GetBandViewModel(panel)?.Dispose();
    }

    static private void DisposeLabels(Panel panel)
    {
      foreach(var labelController in LabelControllers(panel))
      { labelController.Dispose(); }
    }

    static public IEnumerable<LiveDataLabelController> LabelControllers(Panel panel)
    {
      // Children that are not FrameworkElements, or have no controller attached, are skipped; the
      // query is lazy and runs only as it is enumerated.
      return panel.Children
        .OfType<FrameworkElement>()
        .Select(element => LiveDataLabelController.GetLiveDataLabelController(element))
        .Where(labelController => labelController != null);
    }

    #endregion Dispose
  }
}
