/*
 * Sets up the thumbnail control and sets UseThumbnailDialog on its Selector.
 */
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using ZalvaTro.UtilWpf;
using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
///     Interaction logic for ThumbnailControl.xaml
/// </summary>
public partial class ThumbnailControl
{
    public ThumbnailControl()
    {
        InitializeComponent();
        // Selector exists only after InitializeComponent has loaded the XAML.
        Selector.UseThumbnailDialog = true;
    }
}
