/*
 * Adapts a text format's plain settings (family name, text values, GDI colours, alignment) into
 * WPF values that elements bind to. Each WPF property is computed lazily from its source property
 * and cached. OnPropertyChanged maps a source change to an invalidation that clears the cache and
 * raises notification under the derived name, so bindings read it again. The Set*Bindings methods
 * attach a TextBlock or frame element to these properties, and an attached EffectData property
 * turns effect data into a WPF Effect on its target.
 */
using System.ComponentModel;
using ZalvaTro.UtilWpf.ViewModels.Effects;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ZalvaTro.PlayerViewWpf;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.DataModel;
using Signage;
using UtilWpf.ViewModels;
using Effect = System.Windows.Media.Effects.Effect;

/// <summary>
/// CreateInstance returns this type, so instances the base creates also carry the WPF properties.
/// </summary>
public class WpfTextFormatViewModel : TextFormatViewModel
{
    /// <summary>
    /// These names are raised in change notification and used as binding paths, so they must match
    /// the property names below.
    /// </summary>
    public const string FontFamilyPropertyName = "FontFamily";
    private FontFamily _fontFamily;

    public const string FontStretchPropertyName = "FontStretch";
    private FontStretch? _fontStretch;

    public const string ForegroundPropertyName = "Foreground";
    private Brush _foreground;

    public const string StrokePropertyName = "Stroke";
    private Brush _stroke;

    public const string HorizontalAlignmentPropertyName = "HorizontalAlignment";

    public const string TextAlignmentPropertyName = "TextAlignment";

    public const string FontStylePropertyName = "FontStyle";
    private FontStyle? _fontStyle;

    public const string VerticalAlignmentPropertyName = "VerticalAlignment";

    public const string FontWeightPropertyName = "FontWeight";
    private FontWeight? _fontWeight;

    public const string TextDecorationsPropertyName = "TextDecorations";
    private TextDecorationCollection _textDecorations;
    /// <summary>
    /// A flag rather than a null check, so a null result is cached like any other.
    /// </summary>
    private bool _isTextDecorationsDirty = true;

    public const string FrameBackgroundPropertyName = "FrameBackground";
    private Brush _frameBackground;
    /// <summary>
    /// Flag-based because BrushFromGdiColor returns null for a transparent colour, and that null
    /// must count as computed.
    /// </summary>
    private bool _isFrameBackgroundDirty = true;

    public const string FrameBorderPropertyName = "FrameBorder";
    private Brush _frameBorder;
    private bool _isFrameBorderDirty = true;
    /// <summary>
    /// Computed together with _frameBorder in EnsureFrameBorderComputed.
    /// </summary>
    private Thickness _frameBorderThickness = new (0);

    public const string FrameBorderThicknessPropertyName = "FrameBorderThickness";

    public const string FrameCornerRadiusPropertyName = "FrameCornerRadius";

    public WpfTextFormatViewModel() {}

    /// <summary>
    /// The family name is qualified through the player context before any FontFamily is built from
    /// it.
    /// </summary>
    public WpfTextFormatViewModel(TextFormat tf, Download.Context.IPlayerContext context)
        : base(tf)
    {
        FontFamilyName = FontUtil.QualifyFamilyName(FontFamilyName, context);
    }

    /// <summary>
    /// Each source change clears its derived cache and notifies before base notification runs.
    /// Alignment feeds both horizontal and vertical alignment; FrameType only changes the corner
    /// radius.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(Alignment):
                InvalidateHorizontalAlignment();
                InvalidateVerticalAlignment();
                break;
            case nameof(FontFamilyName):
                InvalidateFontFamily();
                break;
            case nameof(FontStretchText):
                InvalidateFontStretch();
                break;
            case nameof(FontStyleText):
                InvalidateFontStyle();
                break;
            case nameof(FontWeightText):
                InvalidateFontWeight();
                break;
            case nameof(TextDecorationsText):
                InvalidateTextDecorations();
                break;
            case nameof(ForegroundColor):
                InvalidateForeground();
                break;
            case nameof(FrameBackgroundColor):
                InvalidateFrameBackground();
                break;
            case nameof(FrameBorderColor):
                InvalidateFrameBorder();
                break;
            case nameof(FrameType):
                InvalidateFrameCornerRadius();
                break;
            case nameof(StrokeColor):
                InvalidateStroke();
                break;
        }

        base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Notifies only when a FontFamily was cached; if none was built, nothing has read a stale
    /// value.
    /// </summary>
    private void InvalidateFontFamily()
    {
        if (_fontFamily != null)
        {
            _fontFamily = null;
            RaisePropertyChanged(FontFamilyPropertyName);
        }
    }

    public FontFamily FontFamily =>
        _fontFamily ??= new FontFamily(FontFamilyName);

    private void InvalidateFontStretch()
    {
        _fontStretch = null;
        RaisePropertyChanged(FontStretchPropertyName);
    }

    /// <summary>
    /// FontUtil converts the stored text; the result is reused until FontStretchText changes.
    /// </summary>
    public FontStretch FontStretch =>
        _fontStretch ??= FontUtil.FontStretchFromText(FontStretchText);

    private void InvalidateForeground()
    {
        _foreground = null;
        RaisePropertyChanged(ForegroundPropertyName);
    }

    /// <summary>
    /// Each read after invalidation builds a new brush, so bound elements receive a new instance
    /// rather than a changed one.
    /// </summary>
    public Brush Foreground =>
        _foreground ??= new SolidColorBrush(ColorUtil.Convert(ForegroundColor));

    private void InvalidateStroke()
    {
        _stroke = null;
        RaisePropertyChanged(StrokePropertyName);
    }

    public Brush Stroke =>
        _stroke ??= new SolidColorBrush(ColorUtil.Convert(StrokeColor));

    /// <summary>
    /// TextAlignment is raised too because it is derived from HorizontalAlignment.
    /// </summary>
    private void InvalidateHorizontalAlignment()
    {
        RaisePropertyChanged(HorizontalAlignmentPropertyName);
        RaisePropertyChanged(TextAlignmentPropertyName);
    }

    public HorizontalAlignment HorizontalAlignment =>
        UtilWpf.Presentation.ContentAlignmentToHorizontalAlignment(Alignment);

    /// <summary>
    /// Example: Right maps to TextAlignment.Right, while Stretch or any other value becomes
    /// Justify.
    /// </summary>
    public TextAlignment TextAlignment => HorizontalAlignment switch
    {
        HorizontalAlignment.Center => TextAlignment.Center,
        HorizontalAlignment.Left => TextAlignment.Left,
        HorizontalAlignment.Right => TextAlignment.Right,
        _ => TextAlignment.Justify
    };

    private void InvalidateFontStyle()
    {
        _fontStyle = null;
        RaisePropertyChanged(FontStylePropertyName);
    }

    public FontStyle FontStyle =>
        _fontStyle ??= FontUtil.FontStyleFromText(FontStyleText);

    private void InvalidateVerticalAlignment() =>
        RaisePropertyChanged(VerticalAlignmentPropertyName);

    public VerticalAlignment VerticalAlignment =>
        UtilWpf.Presentation.ContentAlignmentToVerticalAlignment(Alignment);

    private void InvalidateFontWeight()
    {
        _fontWeight = null;
        RaisePropertyChanged(FontWeightPropertyName);
    }

    public FontWeight FontWeight =>
        _fontWeight ??= FontUtil.FontWeightFromText(FontWeightText);

    private void InvalidateTextDecorations()
    {
        _textDecorations = null;
        _isTextDecorationsDirty = true;
        RaisePropertyChanged(TextDecorationsPropertyName);
    }

    public TextDecorationCollection TextDecorations
    {
        get
        {
            // Computed from TextDecorationsText on the first read after invalidation and reused
            // until the next one.
            if (_isTextDecorationsDirty)
            {
                _textDecorations = FontUtil.TextDecorationsFromText(TextDecorationsText);
                _isTextDecorationsDirty = false;
            }
            return _textDecorations;
        }
    }

    private void InvalidateFrameBackground()
    {
        _isFrameBackgroundDirty = true;
        _frameBackground = null;
        RaisePropertyChanged(FrameBackgroundPropertyName);
    }

    public Brush FrameBackground
    {
        get
        {
            if (_isFrameBackgroundDirty)
            {
                _frameBackground = BrushFromGdiColor(FrameBackgroundColor);
                _isFrameBackgroundDirty = false;
            }
            return _frameBackground;
        }
    }

    /// <summary>
    /// Thickness is derived from the same colour, so its notification is raised along with the
    /// brush's.
    /// </summary>
    private void InvalidateFrameBorder()
    {
        _isFrameBorderDirty = true;
        _frameBorder = null;
        RaisePropertyChanged(FrameBorderPropertyName);
        RaisePropertyChanged(FrameBorderThicknessPropertyName);
    }

    public Brush FrameBorder
    {
        get
        {
            EnsureFrameBorderComputed();
            return _frameBorder;
        }
    }

    /// <summary>
    /// Brush and thickness are computed together: a visible colour gives a brush and thickness 1,
    /// and a fully transparent one gives null and 0. Both getters call this, so whichever is read
    /// first fills both.
    /// </summary>
    private void EnsureFrameBorderComputed()
    {
        if (_isFrameBorderDirty)
        {
            _frameBorder = BrushFromGdiColor(FrameBorderColor);
            double frameBorderWidth = _frameBorder != null ? 1 : 0;
            _frameBorderThickness = new Thickness(frameBorderWidth);
            _isFrameBorderDirty = false;
        }
    }

    /// <summary>
    /// WPF colour alpha is a byte, so A &lt; 1 means alpha 0; that colour yields null instead of a
    /// brush.
    /// </summary>
    private static Brush BrushFromGdiColor(global::System.Drawing.Color gdiColor)
    {
        var color = ColorUtil.Convert(gdiColor);
        return color.A < 1 ? null : new SolidColorBrush(color);
    }

    public Thickness FrameBorderThickness
    {
        get
        {
            EnsureFrameBorderComputed();
            return _frameBorderThickness;
        }
    }

    private void InvalidateFrameCornerRadius() =>
        RaisePropertyChanged(FrameCornerRadiusPropertyName);

    /// <summary>
    /// Ellipse and Circle frames get double.MaxValue, an unbounded radius; every other frame type
    /// gets 0.
    /// </summary>
    public double FrameCornerRadius => FrameType switch
    {
        TextFormatFrameType.Ellipse or TextFormatFrameType.Circle => double.MaxValue,
        _ => 0
    };

    protected override TextFormatViewModel CreateInstance() => new WpfTextFormatViewModel();

    /// <summary>
    /// For Circle and Square frames, MinWidth becomes the larger of ActualWidth and ActualHeight
    /// and MinHeight mirrors MinWidth, so the element is at least square. Example: 120×80 gives 120
    /// for both. For other frame types the converter returns UnsetValue and the default minimum
    /// applies.
    /// </summary>
    public void SetFrameBindings(FrameworkElement element)
    {
        var multiBindingFrameMinLength = new MultiBinding
        {
            Converter = FrameTypeToDimensionLengthConverter.Instance,
        };
        multiBindingFrameMinLength.Bindings.Add(new Binding(nameof(FrameType))
        {
            Source = this,
        });
        multiBindingFrameMinLength.Bindings.Add(new Binding(nameof(element.ActualWidth))
        {
            RelativeSource = RelativeSource.Self,
        });
        multiBindingFrameMinLength.Bindings.Add(new Binding(nameof(element.ActualHeight))
        {
            RelativeSource = RelativeSource.Self,
        });
        BindingOperations.SetBinding(element, FrameworkElement.MinWidthProperty,
            multiBindingFrameMinLength);
        BindingOperations.SetBinding(element, FrameworkElement.MinHeightProperty,
            new Binding(nameof(element.MinWidth))
            {
                RelativeSource = RelativeSource.Self,
            });
    }

    /// <summary>
    /// Each typography property is bound by name to this view model. Leading is then applied once
    /// from the TextBlock's FontSize at that moment and is not updated later.
    /// </summary>
    public void SetTextBlockTextBindings(TextBlock textBlock)
    {
        BindElementProperty(textBlock, TextBlock.FontFamilyProperty, FontFamilyPropertyName);
        BindElementProperty(textBlock, TextBlock.ForegroundProperty, ForegroundPropertyName);
        BindElementProperty(textBlock, TextBlock.TextAlignmentProperty, TextAlignmentPropertyName);
        BindElementProperty(textBlock, TextBlock.FontSizeProperty, nameof(FontSize));
        BindElementProperty(textBlock, TextBlock.FontStretchProperty, FontStretchPropertyName);
        BindElementProperty(textBlock, TextBlock.FontStyleProperty, FontStylePropertyName);
        BindElementProperty(textBlock, TextBlock.FontWeightProperty, FontWeightPropertyName);
        BindElementProperty(textBlock, TextBlock.TextDecorationsProperty, TextDecorationsPropertyName);
        SetEffectDataBinding(textBlock);
        SetTextBlockLeading(textBlock);
    }

    /// <summary>
    /// Line height is FontSize plus Leading and is set only when positive. Example: FontSize 20 and
    /// Leading -4 give LineHeight 16 with BlockLineHeight stacking; Leading -25 gives -5 and the
    /// defaults stay. A null Leading changes nothing.
    /// </summary>
    private void SetTextBlockLeading(TextBlock textBlock)
    {
        if (Leading is not { } leading) return;

        var effectiveLineHeight = textBlock.FontSize + leading;
        if (effectiveLineHeight > 0)
        {
            textBlock.LineHeight = effectiveLineHeight;
            textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        }
    }

    private void BindElementProperty(UIElement element, DependencyProperty property, string propertyName)
    {
        BindingOperations.SetBinding(element, property, new Binding(propertyName)
        {
            Source = this,
        });
    }

    /// <summary>
    /// Targets are expected to be a UIElement or, failing that, a ContainerVisual. The effect is
    /// rebuilt from the new data, and null data gives no effect.
    /// </summary>
    private static void OnEffectDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var element = d as UIElement;
        if (element is not null)
        {
            EffectUtils.SetEffectAndRelease(element, EffectFromEffectData((EffectData)e.NewValue));
        }
        else
        {
            EffectUtils.SetEffectAndRelease((ContainerVisual)d, EffectFromEffectData((EffectData)e.NewValue));
        }
    }

    /// <summary>
    /// Attached property set on render targets. SetEffectDataBinding binds it by the name
    /// "EffectData" to this view model, and each change reaches OnEffectDataChanged.
    /// </summary>
    public static readonly DependencyProperty EffectDataProperty = DependencyProperty.RegisterAttached(
        "EffectData", typeof(EffectData),
        typeof(DependencyObject),
        new FrameworkPropertyMetadata(
            null, OnEffectDataChanged
        ));

    /// <summary>
    /// Binds the target's EffectData to this instance, so each change creates the effect on it
    /// again.
    /// </summary>
    public void SetEffectDataBinding(DependencyObject target)
    {
        BindingOperations.SetBinding(target, EffectDataProperty,
            new Binding(EffectDataProperty.Name)
            {
                Source = this,
            });
    }

    /// <summary>
    /// Removing the binding stops the target from following a view model's effect data.
    /// </summary>
    public static void ClearEffectDataBinding(DependencyObject target)
    {
        BindingOperations.ClearBinding(target, EffectDataProperty);
    }

    public static Effect EffectFromEffectData(EffectData data) => data is not null
        ? EffectUtils.EffectFromData(data.Name, data.Attributes)
        : null;

    /// <summary>
    /// Stateless, so one lazily created instance serves every binding.
    /// </summary>
    private class FrameTypeToDimensionLengthConverter : IMultiValueConverter
    {
        private static FrameTypeToDimensionLengthConverter _instance;

        private FrameTypeToDimensionLengthConverter() { }

        public static FrameTypeToDimensionLengthConverter Instance =>
            _instance ??= new FrameTypeToDimensionLengthConverter();

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter,
            global::System.Globalization.CultureInfo culture)
        {
            // Values arrive in the order the bindings were added: frame type, ActualWidth,
            // ActualHeight.
            var frameType = (TextFormatFrameType)values[0];
            if (frameType is not (TextFormatFrameType.Circle or TextFormatFrameType.Square))
            {
                return DependencyProperty.UnsetValue;
            }

            var width = (double)values[1];
            var height = (double)values[2];
            return Math.Max(width, height);
        }

        /// <summary>
        /// One-way only: nothing is written back to any of the three sources.
        /// </summary>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes,
            object parameter, global::System.Globalization.CultureInfo culture)
            => new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
    }
}
