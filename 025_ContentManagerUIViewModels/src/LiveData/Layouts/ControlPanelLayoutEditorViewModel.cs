/*
 * A live-data layout editor whose band sizing ignores the given region and always sets item height
 * to zero, leaving every other band size unchanged.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ControlPanelLayoutEditorViewModel : LiveDataLayoutEditorViewModel
    {
        public ControlPanelLayoutEditorViewModel(LayoutSettings settings, ZoomButtonsViewModel zoomViewModel)
            : base(settings, zoomViewModel)
        {
        }

        protected override void SetBandSizes(FormatTemplateRegion region)
        {
            ItemHeight = 0;
        }
    }
}
