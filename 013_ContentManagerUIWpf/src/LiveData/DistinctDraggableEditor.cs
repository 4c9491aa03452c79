/*
 * Closes the generic draggable editor over the distinct view model and its field items.
 */
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.Wpf.LiveData;

public class DistinctDraggableEditor : DraggableEditor<DistinctEditorViewModel, FieldItemViewModel>
{
}
