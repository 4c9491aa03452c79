/*
 * Adapts the live-data layout dialog for control panels. Field types cannot change, new fields are
 * created in the header band rather than the item band, the header band tracks its maximum width,
 * and the sidebar's data view is hidden.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ControlPanelLayoutDialogViewModel : LiveDataLayoutDialogViewModel
    {
        public ControlPanelLayoutDialogViewModel(LayoutSettings settings)
            : base(settings)
        {
            EditorViewModel.CanChangeFieldTypes = false;
            
            EditorViewModel.HeaderBandViewModel.IsCreationBand = true;
            EditorViewModel.HeaderBandViewModel.TrackMaxWidth  = true;

            EditorViewModel.ItemBandViewModel.IsCreationBand = false;

            SidebarViewModel.ShowData = false;
        }

        protected override LiveDataLayoutEditorViewModel CreateEditor()
        {
            // Uses the control-panel editor, whose band sizing forces item height to zero.
            return new ControlPanelLayoutEditorViewModel(Settings, ToolbarViewModel.ZoomViewModel);
        }
    }
}
