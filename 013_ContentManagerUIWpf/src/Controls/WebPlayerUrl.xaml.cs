using System.Windows.Controls;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// A Wpf User Control to host a <see cref="WebPlayerUrlViewModel"/>.
/// </summary>
public partial class WebPlayerUrl : UserControl
{
    private WebPlayerUrlViewModel _viewModel;

    /// <summary>
    /// Initializes a new <see cref="WebPlayerUrl"/>.
    /// </summary>
    public WebPlayerUrl()
    {
        InitializeComponent();

        // The view model is created here, so the control works without an external DataContext.
        ViewModel = new WebPlayerUrlViewModel();
    }

    public WebPlayerUrlViewModel ViewModel
    {
        get => _viewModel;
        set
        {
            // DataContext is only reset when the instance actually changes, which avoids rebinding
            // to the same view model.
            if (_viewModel != value)
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }
    }
}
