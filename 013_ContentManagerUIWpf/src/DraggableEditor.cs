/*
 * Base user control that lets users reorder a view model's fields by dragging. A left-button mouse
 * move packs the dragged field and this editor's view model into a DataObject. Every drag handler
 * checks that parent entry, so items dragged from another editor are rejected. Rows show hovering
 * through their field's IsHovered, and a trailing target shows a DropIndicator element. A drop
 * calls ReorderField with the target field, or with null from the trailing target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentManager.UI.ViewModels;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf;

public abstract partial class DraggableEditor<TViewModel, TFieldViewModel> : UserControl
    where TViewModel : MvvmViewModelBase, IReorderFieldViewModel<TFieldViewModel>
    where TFieldViewModel : MvvmViewModelBase, IHoverFieldViewModel
{
    /// <summary>
    /// Null whenever the DataContext is not a TViewModel.
    /// </summary>
    private TViewModel _viewModel;
    
    protected void Image_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            var data = new DataObject();
            // The sender's DataContext goes in unchecked; the drop handlers filter it by
            // TFieldViewModel.
            data.SetData(UiUtil.DragSourceName, ((FrameworkElement)sender).DataContext);
            data.SetData(UiUtil.DragParentName, _viewModel);
            // DoDragDrop blocks until the drop completes or the drag is cancelled.
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            e.Handled = true;
        }
    }
    
    protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
    {
        // Shows a closed hand while a move is allowed and the No cursor otherwise. Turning off
        // default cursors stops WPF from replacing this choice.
        Mouse.SetCursor((e.Effects & DragDropEffects.Move) != DragDropEffects.None ? ResourceDictionary.ClosedHandCursor : Cursors.No);
        e.UseDefaultCursors = false;
        e.Handled = true;
        base.OnGiveFeedback(e);
    }

    protected void Grid_DragOver(object sender, DragEventArgs e)
    {
        // Allows a move only for items from this editor, and only over a row other than the
        // dragged one. Both comparisons are by reference, because the operands are typed as
        // object.
        e.Effects = IsViewModel(e) && e.Data.GetData(UiUtil.DragSourceName) != ((FrameworkElement)sender).DataContext
            ? DragDropEffects.Move
            : DragDropEffects.None;
        e.Handled = true;
    }
    
    protected void Grid_DragEnter(object sender, DragEventArgs e)
    {
        HandleGridEnterLeave(sender, e, visible: true);
    }

    protected void Grid_DragLeave(object sender, DragEventArgs e)
    {
        HandleGridEnterLeave(sender, e, visible: false);
    }
    
    protected void GridLast_DragOver(object sender, DragEventArgs e)
    {
        // Unlike rows, the trailing target accepts any item from this editor, including the one
        // already last.
        e.Effects = IsViewModel(e) ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    protected void GridLast_DragEnter(object sender, DragEventArgs e)
    {
        HandleGridLastEnterLeave(sender, e, visible: true);
    }

    protected void GridLast_DragLeave(object sender, DragEventArgs e)
    {
        HandleGridLastEnterLeave(sender, e, visible: false);
    }

    /// <summary>
    /// The editor's view model is its DataContext; drags and drops are matched against it.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property == DataContextProperty)
        {
            _viewModel = e.NewValue as TViewModel;
        }
        base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Dropping an item of this editor on another row moves it to that row's place.
    /// </summary>
    protected void Grid_Drop(object sender, DragEventArgs e)
    {
        if (IsViewModel(e) && e.Data.GetData(UiUtil.DragSourceName) is TFieldViewModel source &&
            ((FrameworkElement)sender).DataContext is TFieldViewModel target && !ReferenceEquals(source, target))
        {
            // Clears the hover here, because the drop ends the drag over this row.
            target.IsHovered = false;
            _viewModel.ReorderField(source, target);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Dropping on the trailing target moves the item to the end.
    /// </summary>
    protected void GridLast_Drop(object sender, DragEventArgs e)
    {
        if (IsViewModel(e) && e.Data.GetData(UiUtil.DragSourceName) is TFieldViewModel source)
        {
            // Hides the indicator, which would otherwise stay visible after the drop.
            HandleGridLastEnterLeave(sender, e, visible: false);
            _viewModel.ReorderField(source, null);
            e.Handled = true;
        }
    }

    /// <summary>
    /// A drag of this editor's items over a row shows that row as hovered.
    /// </summary>
    private bool HandleGridEnterLeave(object sender, DragEventArgs e, bool visible)
    {
        if (IsViewModel(e) && ((FrameworkElement)sender).DataContext is TFieldViewModel field)
        {
            // On enter, a row is hovered unless it is the dragged field itself; on leave it is
            // always cleared.
            field.IsHovered = visible && e.Data.GetData(UiUtil.DragSourceName) != field;
            e.Handled = true;
        }

        return e.Handled;
    }

    private bool HandleGridLastEnterLeave(object sender, DragEventArgs e, bool visible)
    {
        if (IsViewModel(e))
        {
            if (sender is FrameworkElement fe)
            {
                // FindName searches the sender's name scope. Without a DropIndicator, nothing
                // changes and the event stays unhandled.
                if (fe.FindName("DropIndicator") is UIElement indicator)
                {
                    indicator.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                    e.Handled = true;
                }
            }
        }

        return e.Handled;
    }

    private bool IsViewModel(DragEventArgs e)
    {
        return e.Data.GetData(UiUtil.DragParentName) == _viewModel;
    }
}
