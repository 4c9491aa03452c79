using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// A field's font: family, size, decorations and colour.
/// </summary>
public partial class FontPropertyView : UserControl
{
    private readonly IUserSettings _userSettings;

    public FontPropertyView(IUserSettings userSettings, bool showDecorations, bool forHtml, List<FontFamilyExtended> customFonts)
    {
        InitializeComponent();
        _userSettings = userSettings;
        DataContext = new FontPropertyViewModel(null, showDecorations, forHtml, customFonts);
    }

    private void ColorButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (FontPropertyViewModel)DataContext;
        if (UiUtil.ShowColorDialog(Window.GetWindow(this), viewModel.SelectedColor, _userSettings) is Color color)
        {
            viewModel.SelectedColor = color;
        }
    }
}
