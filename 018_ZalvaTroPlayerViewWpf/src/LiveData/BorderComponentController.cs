/*
 * Keeps a BorderComponent's brush, thickness and corner radius in step with the text format view
 * model. All three are refreshed when the view model is replaced, and only the matching one when a
 * single frame property changes.
 */
using System;
using System.Windows;

using ContentManager.DataModel;
using ContentManager.Util;

using ZalvaTro.PlayerViewWpf.Controls;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
  internal class BorderComponentController : LiveDataLabelContentController
  {
    public BorderComponentController(BorderComponent border)
    {
      _border = border;
    }

    protected override void HandleTextFormatViewModelChanged()
    {
      UpdateBorderBrush();
      UpdateBorderThickness();
      UpdateCornerRadius();
    }

    private void UpdateBorderBrush()
    {
      // Each update does nothing without a view model, so the border keeps its previous value.
      var border = TextFormatViewModel;
      if(border != null)
      { _border.BorderBrush = border.FrameBorder; }
    }

    private void UpdateBorderThickness()
    {
      var border = TextFormatViewModel;
      if(border != null)
      { _border.BorderThickness = border.FrameBorderThickness; }
    }

    private void UpdateCornerRadius()
    {
      var border = TextFormatViewModel;
      // The single radius value rounds all four corners equally.
      if(border != null)
      { _border.CornerRadius = new CornerRadius(border.FrameCornerRadius); }
    }

    protected override void HandleTextFormatViewModelPropertyChanged(String propertyName)
    {
      // Property names other than the three frame properties are ignored.
      switch(propertyName)
      {
        case nameof(WpfTextFormatViewModel.FrameBorder):
          UpdateBorderBrush();
          break;

        case nameof(WpfTextFormatViewModel.FrameBorderThickness):
          UpdateBorderThickness();
          break;

        case nameof(WpfTextFormatViewModel.FrameCornerRadius):
          UpdateCornerRadius();
          break;
      }
    }

    readonly private BorderComponent _border;
  }
}
