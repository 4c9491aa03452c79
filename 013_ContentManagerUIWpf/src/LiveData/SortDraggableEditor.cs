/*
 * Binds DraggableEditor to the sort editor and sort field item view models, adding no members.
 */
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.Wpf.LiveData
{
    public class SortDraggableEditor : DraggableEditor<SortEditorViewModel,FieldItemSortViewModel>
    {
    }
}
