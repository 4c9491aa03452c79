using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// A colour shown as a swatch; the button opens the colour picker.
/// </summary>
public partial class ColorChoiceView : UserControl
{
    private readonly IUserSettings _userSettings;

    public ColorChoiceView(IUserSettings userSettings)
    {
        InitializeComponent();
        _userSettings = userSettings;
        DataContext = new ColorChoiceViewModel(null);
    }

    private void ColorButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (ColorChoiceViewModel)DataContext;
        if (UiUtil.ShowColorDialog(Window.GetWindow(this), viewModel.SelectedColor, _userSettings) is Color color)
        {
            viewModel.SelectedColor = color;
        }
    }
}
