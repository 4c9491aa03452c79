using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData.Descriptors;

namespace ContentManager.UI
{
    /// <summary>
    /// A control panel's layout, edited in the live-data layout dialog with the control panel's view model and
    /// descriptor (its mediator fills in the settings but fetches no data).
    /// </summary>
    public class ControlPanelLayoutPropertiesControl : EventListLayoutPropertiesControl
    {
        protected override LiveDataLayoutDialogViewModel NewViewModel(LayoutSettings settings) => new ControlPanelLayoutDialogViewModel(settings);

        protected override LayoutDescriptor NewDescriptor(LayoutSettings settings) => new ControlPanelLayoutDescriptor(settings);
    }
}
