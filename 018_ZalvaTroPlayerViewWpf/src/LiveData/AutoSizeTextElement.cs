/*
 * Wraps a formatted text component in a framework element whose size follows the text. Measuring
 * passes straight through to the component. Arranging gives the component its desired size except
 * along stretched axes. Rendering draws the component directly into this element's drawing
 * context. Dispose(true) clears the effect data binding and disposes the component.
 */
using System;
using System.Windows;
using System.Windows.Media;

using ContentManager.DataModel;

using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
  /// <summary>
  /// Hosts a <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> in a
  /// <c>FrameworkElement</c> that sizes itself to the text's desired size.
  /// </summary>
  internal class AutoSizeTextElement : FrameworkElement, IDisposable
  {
    public ZalvaTro.PlayerViewWpf.Controls.TextComponent TextComponent { get; private set; }

    #region Construction / destruction

    public AutoSizeTextElement()
    {
      // The component is not added as a visual child here; it is drawn by OnRender below.
      TextComponent = new ZalvaTro.PlayerViewWpf.Controls.FormattedTextComponent()
      {
        Owner = this,
      };
    }

    #endregion Construction / destruction

    public double FadeOpacity
    {
      // Opacity is set on the component, so fading affects the drawn text rather than this
      // element.
      get => TextComponent.Opacity;
      set => TextComponent.Opacity = value;
    }

    protected override Size MeasureOverride(Size constraint)
    {
      // This element requests exactly what the text requests under the same constraint: text
      // measuring 120x30 inside a 500x400 constraint makes this element ask for 120x30.
      TextComponent.Measure(constraint);
      return TextComponent.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      // Honor alignment settings: auto sized band cannot handle Stretched text.
      var textSize = TextComponent.DesiredSize;
      // Example: desired 120x30 and finalSize 500x30 with horizontal Stretch arranges the text at
      // 500x30; any other horizontal alignment keeps it 120 wide.
      if (this.TextComponent.HorizontalAlignment == HorizontalAlignment.Stretch) textSize.Width = finalSize.Width;
      if (this.TextComponent.VerticalAlignment == VerticalAlignment.Stretch) textSize.Height = finalSize.Height;

      TextComponent.Arrange(textSize);
      return finalSize;
    }

    protected override void OnRender(DrawingContext dc)
    {
      // ApplyAlignment reports whether it pushed onto dc, and Pop runs only in that case, so the
      // drawing context's push/pop stack stays balanced.
      bool didApplyAlignment = TextComponent.ApplyAlignment(dc);
      TextComponent.Render(dc);
      if(didApplyAlignment)
      { dc.Pop(); }
    }

    #region Dispose

    public bool IsDisposed { get; private set; }

    ~AutoSizeTextElement()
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
        // The effect data binding is cleared before the component it drives is disposed.
        WpfTextFormatViewModel.ClearEffectDataBinding(this);

        TextComponent.Dispose();
      }

      IsDisposed = true;
    }

    #endregion Dispose
  }
}
