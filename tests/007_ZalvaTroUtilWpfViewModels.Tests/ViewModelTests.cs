using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using TextFormat = ContentManager.DataModel.TextFormat;
using Xunit;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using BaseFontStyle = ZalvaTro.Base.FontStyle;
using DrawingColor = System.Drawing.Color;
using DrawingFontStyle = System.Drawing.FontStyle;

// Only code that runs without WPF's runtime is tested here (Mono has no PresentationCore):
// InputBoxViewModel (Brush, Orientation), EffectUtils (Effect, Color, RenderingBias), FontFamilyExtended,
// the font-loading paths of FontUtil and the System.Windows.Media.Color side of ColorUtil are left out.
public class ViewModelTests
{
    private class SampleViewModel : MvvmViewModelBase
    {
        private bool _enabled;

        public SampleViewModel() => Command = new RelayCommand(() => { }, () => Enabled);

        public IRelayCommand Command { get; }

        public bool Enabled
        {
            get => _enabled;
            set => SetPropertyAndNotifyCanExecuteChanged(ref _enabled, value, Command);
        }
    }

    [Fact]
    public void SetPropertyAndNotify_RaisesOnlyOnChange_WithNewValueVisible()
    {
        var vm = new SampleViewModel();
        var changed = new List<string>();
        var canExecuteSeen = new List<bool>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        vm.Command.CanExecuteChanged += (_, _) => canExecuteSeen.Add(vm.Command.CanExecute(null));

        vm.Enabled = false;
        Assert.Empty(changed);
        Assert.Empty(canExecuteSeen);

        vm.Enabled = true;
        Assert.Equal(new[] { nameof(SampleViewModel.Enabled) }, changed);
        Assert.Equal(new[] { true }, canExecuteSeen);
    }

    [Fact]
    public void MessageCustom_ProcessCallback_DeliversTheChosenResult()
    {
        MessageResult? chosen = null;
        var message = new MessageCustom("c", "m", MessageButtons.YesNoCancel, MessageImage.Warning,
            MessageResult.Cancel, r => chosen = r);

        message.ProcessCallback(MessageResult.No);

        Assert.Equal(MessageResult.No, chosen);
    }

    [Theory]
    [InlineData(DrawingFontStyle.Regular)]
    [InlineData(DrawingFontStyle.Bold)]
    [InlineData(DrawingFontStyle.Italic)]
    [InlineData(DrawingFontStyle.Underline)]
    [InlineData(DrawingFontStyle.Strikeout)]
    [InlineData(DrawingFontStyle.Bold | DrawingFontStyle.Italic | DrawingFontStyle.Underline)]
    public void TextFormatUtil_StyleCasts_KeepEachFlag(DrawingFontStyle style)
    {
        BaseFontStyle converted = TextFormatUtil.ConvertFromSystemStyleToBaseStyle(style);

        Assert.Equal(style.ToString(), converted.ToString());
        Assert.Equal(style, TextFormatUtil.ConvertFromBaseStyleToSystemStyle(converted));
    }

    [Theory]
    [InlineData("./#opensans", "opensans")]
    [InlineData("C:/fonts/#A#B", "B")]
    [InlineData("./#", "")]
    [InlineData("Arial", "Arial")]
    [InlineData(null, null)]
    public void CleanFamilyName_KeepsTextAfterLastHash(string? input, string? expected)
    {
        Assert.Equal(expected, FontUtil.CleanFamilyName(input));
    }

    [Fact]
    public void FontStretchTextFromTextFormat_GdiStyleGivesEmpty_WpfStyleGivesStretch()
    {
        Assert.Equal(string.Empty, FontUtil.FontStretchTextFromTextFormat(new TextFormat()));
        Assert.Equal("Condensed", FontUtil.FontStretchTextFromTextFormat(new TextFormat { WpfStretch = "Condensed" }));
    }

    [Fact]
    public void AsTransparent_OnlyZeroAlphaBecomesTransparent()
    {
        Assert.Equal(DrawingColor.Transparent, ColorUtil.AsTransparent(DrawingColor.FromArgb(0, 255, 0, 0)));

        DrawingColor nearlyTransparent = DrawingColor.FromArgb(1, 255, 0, 0);
        Assert.Equal(nearlyTransparent, ColorUtil.AsTransparent(nearlyTransparent));
    }
}
