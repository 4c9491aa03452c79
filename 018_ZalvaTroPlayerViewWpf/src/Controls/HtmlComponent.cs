/*
 * Holds a text string for derived components. Null is stored as empty, and a real change calls
 * HandleTextChanged, which by default invalidates the owner's measure and visual; an opacity
 * change requests a redraw.
 */
using System.Windows;
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Controls;

internal abstract class HtmlComponent : ElementComponent
{
    private string _text = string.Empty;

    public string Text
    {
        get
        {
            return _text;
        }
        set
        {
            if (value == null)
            {
                value = string.Empty;
            }

            if (_text != value)
            {
                _text = value;
                HandleTextChanged();
            }
        }
    }

    protected virtual void HandleTextChanged()
    {
        InvalidateMeasure();
        InvalidateVisual();
    }

    protected override void HandleOpacityChanged()
    {
        InvalidateVisual();
    }
}
