/*
 * Links a property panel descriptor to the clock layout editor for two property names, background
 * color and background image. A value request fills in the editor's current value, and a change
 * writes the panel's value back to the editor. Any other name passes through untouched in both
 * directions.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class ClockLayoutMediator : CustomDescriptorMediator
    {
        public ClockLayoutEditorViewModel ViewModel => (ClockLayoutEditorViewModel) Source;

        public ClockLayoutMediator(CustomDescriptor descriptor, ClockLayoutEditorViewModel editor, IPropertyPanel panel)
            : base(descriptor, editor, panel)
        {
        }

        protected override void HandleDescriptorValueRequested(string propertyName, ref object? value)
        {
            // Unknown names return the incoming value unchanged. Each color request wraps the
            // editor's color in a new ColorAggregator.
            value = propertyName switch
            {
                "Background Color" => 
                    new ColorAggregator(ViewModel.BackgroundColor, true),
                
                "Background Image" =>
                    ViewModel.BackgroundUrl,
                
                _ => value
            };
        }

        protected override void HandleDescriptorValueChanged(string propertyName, object? value)
        {
            switch (propertyName)
            {
                case "Background Color":
                    // Assumes the panel returns a ColorAggregator; a null or differently typed
                    // value throws here.
                    ViewModel.BackgroundColor = ((ColorAggregator) value!).ViewColor;
                    break;
                
                case "Background Image":
                    ViewModel.BackgroundUrl = (DataModel.DynamicUrl?) value;
                    break;
            }            
        }
    }
}
