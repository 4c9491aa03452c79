/*
 * Closes the generic DraggableEditor over the fields view models, giving a non-generic type that
 * XAML can reference.
 */
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.Charts;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.Wpf.Charts
{
    public class FieldsDraggableEditor : DraggableEditor<FieldsViewModel, FieldViewModel>
    {
    }
}
