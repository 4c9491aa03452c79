/*
 * Closes DraggableEditor over the thumbnail view model and its items as a non-generic type.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public class ThumbnailDraggableEditor : DraggableEditor<ThumbnailParameterEditorViewModel, ThumbnailItemViewModel>
{
}
