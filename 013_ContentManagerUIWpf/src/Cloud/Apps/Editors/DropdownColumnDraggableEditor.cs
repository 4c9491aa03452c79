/*
 * Closes DraggableEditor over ColumnItemViewModel and ItemViewModel as a concrete type with no
 * added members.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public class DropdownColumnDraggableEditor : DraggableEditor<ColumnItemViewModel, ItemViewModel>
    {

    }
}
