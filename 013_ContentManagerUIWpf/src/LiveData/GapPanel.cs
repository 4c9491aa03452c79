/*
 * A resizable panel styled by "GapPanelStyle" that forwards resize start and stop to its
 * GapPanelViewModel, taken from DataContext whenever it is one.
 */
using System.Windows;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.Wpf.Controls;

namespace ContentManager.UI.Wpf.LiveData;

public class GapPanel : LimitedResizeContent
{
    private GapPanelViewModel _viewModel;

    public GapPanel()
    {
        Style = TryFindResource("GapPanelStyle") as Style;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property == DataContextProperty && e.NewValue is GapPanelViewModel viewModel)
            _viewModel = viewModel;

        base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Does nothing until a GapPanelViewModel has arrived as DataContext.
    /// </summary>
    public override void ResizeStarting() => _viewModel?.ResizeStarting();

    public override void ResizeStopped() => _viewModel?.ResizeStopped();
}
