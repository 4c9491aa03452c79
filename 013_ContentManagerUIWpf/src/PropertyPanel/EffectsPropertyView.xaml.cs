using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// A field's effect: its kind, then the drop shadow, blur or multiply settings it has.
/// </summary>
public partial class EffectsPropertyView : UserControl
{
    private readonly IUserSettings _userSettings;

    public EffectsPropertyView(IUserSettings userSettings)
    {
        InitializeComponent();
        _userSettings = userSettings;
        DataContext = new EffectPropertyViewModel(null);
    }

    private void ShadowColorButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (EffectPropertyViewModel)DataContext;
        if (UiUtil.ShowColorDialog(Window.GetWindow(this), viewModel.DsSelectedColor, _userSettings) is Color color)
        {
            viewModel.DsSelectedColor = color;
        }
    }

    private void MultiplyColorButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (EffectPropertyViewModel)DataContext;
        if (UiUtil.ShowColorDialog(Window.GetWindow(this), viewModel.MultiplySelectedColor, _userSettings) is Color color)
        {
            viewModel.MultiplySelectedColor = color;
        }
    }
}
