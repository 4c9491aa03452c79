/*
 * Shows player text in one of two controls, chosen by the format's SizeBehavior. AutoSize uses an
 * AutoSizeTextElement driven by a TextComponentController; any other value uses a wrapping
 * TextBlock bound to the format view model. The region's format is read at construction and again
 * whenever the region raises TextFormatChanged. Each change disposes the current controls and
 * builds a fresh child. Text and fade opacity go to whichever control currently exists.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Signage.Contents;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.Text;
using System.Windows.Data;
using ContentManager.DataModel;
using ZalvaTro.Base;
using Color = System.Drawing.Color;

namespace ZalvaTro.PlayerViewWpf.Text;

public class TextPlayerView : TypedContentPlayerView<TextPlayer>
{
    private WpfTextFormatViewModel _textFormatViewModel;
    private TextBlock _textBlock;
    private AutoSizeTextElement _autoSizeTextElement;
    private TextComponentController _textController;

    public TextPlayerView(TextPlayer tp, RegionPlayerView regionView) : base(tp, regionView)
    {
        SetChild(regionView.TextFormat);
        regionView.TextFormatChanged += RegionView_TextFormatChanged;
    }

    /// <summary>
    /// A null format falls back to a white, size-48 caption-font AutoSize format, so the auto-size
    /// path is taken.
    /// </summary>
    private void SetChild(WpfTextFormatViewModel textFormat)
    {
        // While this view is being created, set default text block visual properties.
        _textFormatViewModel = textFormat ?? new WpfTextFormatViewModel
        {
            SizeBehavior = TextSizeBehavior.AutoSize,
            FontFamilyName = SystemFonts.CaptionFontFamily.Source,
            ForegroundColor = Color.White,
            Alignment = ContentAlignment.MiddleCenter,
            FontSize = 48.0
        };

        FrameworkElement textElement;

        // After this branch, exactly one of _autoSizeTextElement and _textBlock is non-null, and
        // _textController exists only with the auto-size element. UpdateText,
        // HandleFadeOpacityChanged and DisposeControls rely on that.
        if (_textFormatViewModel.SizeBehavior == TextSizeBehavior.AutoSize)
        {
            // Use custom wpf text control. When using a textblock, the effective line height increases when rotating to portrait mode.
            // The cause is uknown.
            _textBlock = null;
            _autoSizeTextElement = new AutoSizeTextElement
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            var textComponent = _autoSizeTextElement.TextComponent;
            textComponent.TextTrimming = TextTrimming.None;

            _textController = new TextComponentController(textComponent);
            _textController.BindToTextFormatViewModel(_textFormatViewModel);

            _textFormatViewModel.SetEffectDataBinding(_autoSizeTextElement);
            textElement = _autoSizeTextElement;
        }
        else
        {
            _autoSizeTextElement = null;
            _textController = null;
            _textBlock = new TextBlock
            {
                TextTrimming = TextTrimming.None,
                TextWrapping = TextWrapping.WrapWithOverflow
            };
            // In this path alignment comes from view-model bindings, while the auto-size path
            // stretches its element instead.
            _textFormatViewModel.SetTextBlockTextBindings(_textBlock);
            BindTextBlockPropertyToViewModel(FrameworkElement.HorizontalAlignmentProperty, nameof(_textFormatViewModel.HorizontalAlignment));
            BindTextBlockPropertyToViewModel(FrameworkElement.VerticalAlignmentProperty, nameof(_textFormatViewModel.VerticalAlignment));
            textElement = _textBlock;
        }

        Children.Add(textElement);
    }

    /// <summary>
    /// Binds the given property of the current TextBlock to the named view-model property, so it
    /// must run after _textBlock is assigned.
    /// </summary>
    private void BindTextBlockPropertyToViewModel(DependencyProperty textElementProperty, string viewModelPropertyName)
    {
        BindingOperations.SetBinding(_textBlock, textElementProperty, new Binding
        {
            Source = _textFormatViewModel,
            Path = new PropertyPath(viewModelPropertyName)
        });
    }

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
        UpdateText();
        return Task.CompletedTask;
    }

    protected override Task HandlePlayerPropertyChanged(string propertyName)
    {
        // Only Text changes are handled here; every property name is still passed on to the base.
        if (propertyName == nameof(TypedPlayer.Text))
        {
            UpdateText();
        }
        return base.HandlePlayerPropertyChanged(propertyName);
    }
    
    private void RegionView_TextFormatChanged(object sender, EventArgs e)
    {
        // The old child is removed and disposed before SetChild adds the new one, so the panel
        // holds one text element at a time.
        Children.Clear();
        DisposeControls();

        // The sender is the region view whose format changed. A null new format selects the
        // default format.
        SetChild((sender as RegionPlayerView).TextFormat);
        // The fresh control starts empty, so the current text is copied in.
        UpdateText();
    }

    private void UpdateText()
    {
        if (_autoSizeTextElement is not null)
        {
            _autoSizeTextElement.TextComponent.Text = TypedPlayer.Text;
        }
        else if (_textBlock is not null)
        {
            _textBlock.Text = TypedPlayer.Text;
        }
    }

    protected override void HandleFadeOpacityChanged()
    {
        ApplyFadeOpacityToBackground();

        // The auto-size element takes the fade through its own FadeOpacity property, while the
        // TextBlock path sets Opacity directly.
        if (_autoSizeTextElement is not null)
        {
            _autoSizeTextElement.FadeOpacity = FadeOpacity;
        }
        else if (_textBlock is not null)
        {
            _textBlock.Opacity = FadeOpacity;
        }
    }

    private void DisposeControls()
    {
        if (_textController is not null)
        {
            _textController.Dispose();
            _textController = null;
        }

        if (_autoSizeTextElement is not null)
        {
            _autoSizeTextElement.Dispose();
            _autoSizeTextElement = null;
        }

        // A TextBlock has no Dispose, so only its effect binding is cleared.
        if (_textBlock is not null)
        {
            WpfTextFormatViewModel.ClearEffectDataBinding(_textBlock);
            _textBlock = null;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The region view is looked up from this element to remove the handler added in the
            // constructor.
            RegionPlayerView.GetRegionView(this).TextFormatChanged -= RegionView_TextFormatChanged;
            DisposeControls();
        }

        base.Dispose(disposing);
    }
}
