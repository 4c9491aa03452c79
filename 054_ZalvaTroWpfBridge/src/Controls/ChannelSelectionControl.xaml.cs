/*
 * Code-behind that creates its own ChannelSelectionViewModel, makes it the DataContext and lets
 * the host release it through Cleanup.
 */
namespace ZalvaTro.WpfBridge.Controls;

public partial class ChannelSelectionControl
{
    public ChannelSelectionControl()
    {
        InitializeComponent();
        ViewModel = new ChannelSelectionViewModel();
        DataContext = ViewModel;
    }

    public ChannelSelectionViewModel ViewModel { get; }

    public void Cleanup()
    {
        ViewModel.Cleanup();
    }
}
