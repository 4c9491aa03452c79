using System;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;

namespace ZalvaTro.PlayerViewWpf.Controls;

/// <summary>A <see cref="ZalvaTro.PlayerViewWpf.Controls.ElementComponent"/> that represents a typed, modifiable text object on the player surface.</summary>
/// <threadsafety static="true" instance="false"/>
internal abstract class TextComponent : ElementComponent
{
    private Double? _leading = null;
    private TextSizeBehavior _sizeBehavior;
    private TextAlignment _textAlignment;

    /// <summary>Creates a new <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>.</summary>
    public TextComponent()
    {
        // The default empty decorations collection is frozen so it can be shared and read on any
        // thread. A replacement set through the property is not frozen here.
        _textDecorations.Freeze();
    }

    /// <summary>Invalidates the text. This will cause a measure and arrange pass to be done the next time layout occurs.</summary>
    protected virtual void InvalidateText()
    {
        InvalidateMeasure();
        InvalidateVisual();
    }

    protected override void HandleOpacityChanged()
    {
        this.InvalidateVisual();
    }

    private FontFamily _fontFamily = SystemFonts.MessageFontFamily;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.Media.FontFamily"/>.</returns>
    public FontFamily FontFamily
    {
        get { return _fontFamily; }
        set
        {
            // Font family, foreground and decorations are compared by reference, so an equal but
            // distinct instance still triggers an update and relayout.
            if (!ReferenceEquals(_fontFamily, value))
            {
                _fontFamily = value;
                UpdateFontFamily();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.Media.FontFamily"/>.</summary>
    protected virtual void UpdateFontFamily()
    {
    }

    private Double _fontSize = SystemFonts.MessageFontSize;
    // ReSharper disable once InconsistentlySynchronizedField
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.Controls.TextBox.FontSize"/>.</returns>
    public Double FontSize
    {
        get { return _fontSize; }
        set
        {
            // The previous size goes to UpdateFontSize. No measure is invalidated here, so derived
            // classes must relayout themselves.
            if (_fontSize != value)
            {
                Double oldFontSize = _fontSize;
                _fontSize = value;
                UpdateFontSize(oldFontSize);
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.ElementComponent"/>'s <see cref="System.Windows.Controls.TextBox.FontSize"/>.</summary>
    protected virtual void UpdateFontSize(Double oldFontSize)
    {
    }

    private FontStyle _fontStyle = SystemFonts.MessageFontStyle;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.Controls.TextBox.FontStyle"/>.</returns>
    public FontStyle FontStyle
    {
        get { return _fontStyle; }
        set
        {
            if (_fontStyle != value)
            {
                _fontStyle = value;
                UpdateFontStyle();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.Controls.TextBox.FontStyle"/>.</summary>
    protected virtual void UpdateFontStyle()
    {
    }

    private FontWeight _fontWeight = SystemFonts.MessageFontWeight;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.Controls.TextBox.FontWeight"/>.</returns>
    public FontWeight FontWeight
    {
        get { return _fontWeight; }
        set
        {
            if (_fontWeight != value)
            {
                _fontWeight = value;
                UpdateFontWeight();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.Controls.TextBox.FontWeight"/>.</summary>
    protected virtual void UpdateFontWeight()
    {
    }

    private FontStretch _fontStretch = FontStretches.Normal;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.Controls.TextBox.FontStretch"/>.</returns>
    public FontStretch FontStretch
    {
        get { return _fontStretch; }
        set
        {
            if (_fontStretch != value)
            {
                _fontStretch = value;
                UpdateFontStretch();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.Controls.TextBox.FontStretch"/>.</summary>
    protected virtual void UpdateFontStretch()
    {
    }

    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.DependencyProperty"/> Leading property.</returns>
    public Double? Leading
    {
        get { return _leading; }
        set
        {
            if (_leading != value)
            {
                _leading = value;
                UpdateLeading();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s line leading.</summary>
    protected virtual void UpdateLeading()
    {
    }

    // Note: This property does not control any text size behavior in the WpfTextComponent. It's provided for
    // derived classes that wrap another control type (e.g. WpfLabelPlayerView.WpfLabelUserControl), which is why it's provided as virtual.
    /// <returns>A <see cref="ContentManager.DataModel.TextSizeBehavior"/> that specifies how the text is to behave in the text element's available visual space.</returns>
    public TextSizeBehavior SizeBehavior
    {
        get { return _sizeBehavior; }
        set
        {
            // Only the hook is called, with no invalidation, because this base class applies no
            // size behaviour itself.
            if (_sizeBehavior != value)
            {
                _sizeBehavior = value;
                HandleSizeBehaviorChanged();
            }
        }
    }

    /// <summary>Called when the <see cref="SizeBehavior"/> is changed.</summary>
    protected virtual void HandleSizeBehaviorChanged()
    {
    }

    /// <summary>
    /// Lower bound in points for font sizes; changing it re-measures.
    /// </summary>
    private Double _minFontSize = 5;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents the value of <see cref="System.Windows.Controls.TextBox.FontSize"/>.</returns>
    public Double MinFontSize
    {
        get { return _minFontSize; }
        set
        {
            if (_minFontSize != value)
            {
                _minFontSize = value;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    private Brush _foreground = Brushes.Black;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents value of <see cref="System.Windows.Media.Brush"/>.</returns>
    public Brush Foreground
    {
        get { return _foreground; }
        set
        {
            if (!ReferenceEquals(_foreground, value))
            {
                _foreground = value;
                UpdateForeground();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.Media.Brush"/>.</summary>
    protected virtual void UpdateForeground()
    {
    }

    private String _text = String.Empty;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents value of <see cref="System.Windows.Media.Brush"/>.</returns>
    public String Text
    {
        get { return _text; }
        set
        {
            // Null is normalised to empty, so Text is never null and setting null over empty text
            // is a no-op.
            if (value == null)
            {
                value = String.Empty;
            }
            if (_text != value)
            {
                _text = value;
                // Text changes go through the overridable InvalidateText, unlike the other
                // properties, which invalidate directly.
                InvalidateText();
            }
        }
    }

    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents a value of <see cref="System.Windows.TextAlignment"/>.</returns>
    public TextAlignment TextAlignment
    {
        get { return _textAlignment; }
        set
        {
            if (_textAlignment != value)
            {
                _textAlignment = value;
                UpdateTextAlignment();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.TextAlignment"/>.</summary>
    protected virtual void UpdateTextAlignment()
    {
    }

    /// <summary>Called when the vertical alignment property is changed, and triggers a measure.</summary>
    protected override void HandleVerticalAlignmentChanged()
    {
        // Vertical alignment changes only redraw without re-measuring, since they move text inside
        // the existing size.
        this.InvalidateVisual();
    }

    private TextDecorationCollection _textDecorations = new();
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents a value of <see cref="System.Windows.Documents.TextDecorationCollection"/>..</returns>
    public TextDecorationCollection TextDecorations
    {
        get { return _textDecorations; }
        set
        {
            if (!ReferenceEquals(_textDecorations, value))
            {
                _textDecorations = value;
                UpdateTextDecorations();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates this <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.Documents.TextDecorationCollection"/>.</summary>
    protected virtual void UpdateTextDecorations()
    {
    }

    private TextTrimming _textTrimming = TextTrimming.CharacterEllipsis;
    /// <returns>A <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/> that represents a value of <see cref="System.Windows.TextTrimming"/>.</returns>
    public TextTrimming TextTrimming
    {
        get { return _textTrimming; }
        set
        {
            if (_textTrimming != value)
            {
                _textTrimming = value;
                UpdateTextTrimming();
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    /// <summary>Updates the derived <see cref="ZalvaTro.PlayerViewWpf.Controls.TextComponent"/>'s <see cref="System.Windows.TextTrimming"/>.</summary>
    protected virtual void UpdateTextTrimming()
    {
    }
}
