/*
 * Copies a ClockLayout's background color, background image and item data into the fixed-size
 * editor's state, and copies them back again.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ClockLayoutEditorViewModel : LayoutEditorFixedViewModelBase<ClockLayout>
    {
        public ClockLayoutEditorViewModel(LayoutSettings settings, ZoomButtonsViewModel zoomViewModel)
            : base(settings, zoomViewModel)
        {
        }

        public override string ItemBandName => "DATE/TIME";

        public override void Read(ClockLayout layout)
        {
            BackgroundColor = layout.BackColor;
            // The sanitized background is cloned, so later edits to the editor's URL do not touch
            // the source layout; a null result stays null.
            BackgroundUrl   = (DynamicUrl) Sanitize(layout.Background)?.Clone();
            
            ItemBandViewModel.ItemData = layout.ItemData;
        }

        public override void Write(ClockLayout layout)
        {
            layout.BackColor = BackgroundColor;
            // Write hands over the editor's own URL instance, so the written layout and the editor
            // share it.
            layout.Background = BackgroundUrl;
            
            layout.ItemData = ItemBandViewModel.ItemData;
        }        
    }
}
