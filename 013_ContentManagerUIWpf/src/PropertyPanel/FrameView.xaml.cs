using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// A field's frame: its kind, then the fill and border colours when it has one.
/// </summary>
public partial class FrameView : UserControl
{
    private readonly IUserSettings _userSettings;

    public FrameView(IUserSettings userSettings)
    {
        InitializeComponent();
        _userSettings = userSettings;
        DataContext = new FramePropertyViewModel(null);
    }

    private void FillColorButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (FramePropertyViewModel)DataContext;
        if (UiUtil.ShowColorDialog(Window.GetWindow(this), viewModel.FillSelectedColor, _userSettings) is Color color)
        {
            viewModel.FillSelectedColor = color;
        }
    }

    private void BorderColorButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (FramePropertyViewModel)DataContext;
        if (UiUtil.ShowColorDialog(Window.GetWindow(this), viewModel.BorderSelectedColor, _userSettings) is Color color)
        {
            viewModel.BorderSelectedColor = color;
        }
    }
}
