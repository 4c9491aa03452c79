using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows.Controls;
using ContentManager.UI.Shared;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// The image a layout property names, by its short name (the full name in the tool tip).
/// </summary>
public partial class ImagePropertyView : UserControl
{
    public ImagePropertyView(string zalvatroCloudServerUrl, IContentCreator contentCreator, IUserSettings userSettings)
    {
        InitializeComponent();
        DataContext = new ImagePropertyViewModel(zalvatroCloudServerUrl, contentCreator);
    }
}
