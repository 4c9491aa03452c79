/*
 * Closes the generic draggable editor over the band view model and its field editor items.
 */
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.Wpf.LiveData;

public class BandDraggableEditor : DraggableEditor<BandEditorViewModel, FieldEditorViewModel>
{
}
