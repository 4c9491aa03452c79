/*
 * Sets up the dialog for editing a weather-conditions layout: field types are fixed, neither band
 * anchors items, the header band is where new fields are created, and the data sidebar is hidden.
 * Layout builds a fresh object from the editor on each get and reads a given layout into the
 * editor on set. The weather mediator is installed before the base mediators are set, and
 * SetPreviewLayout pushes the current layout into the preview content.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData.Layouts;
public class WeatherLayoutDialogViewModel : LayoutEditorDialogViewModelBase<WeatherLayoutEditorViewModel, WeatherConditionsLayout>
{
    public WeatherLayoutDialogViewModel(LayoutSettings settings) : base(settings)
    {
        EditorViewModel.CanChangeFieldTypes = false;
        EditorViewModel.GroupByBandViewModel.CanAnchorItems = false;
        EditorViewModel.GroupByBandViewModel.IsCreationBand = true;
        EditorViewModel.ItemBandViewModel.CanAnchorItems = false;
        EditorViewModel.ItemBandViewModel.CanHaveHighlightedFields = false;
        EditorViewModel.ItemBandViewModel.CanSetRowInteractivity = false;
        EditorViewModel.ItemBandViewModel.IsCreationBand = false;

        SidebarViewModel.ShowData = false;
    }

    public override WeatherConditionsLayout? Layout
    {
        get
        {
            WeatherConditionsLayout result = new();
            EditorViewModel.Write(result);
            return result;
        }

        set
        {
            // A null layout leaves the editor as it is.
            if (value is null) return;

            EditorViewModel.Read(value);
        }
    }

    protected override WeatherLayoutEditorViewModel CreateEditor()
    {
        return new WeatherLayoutEditorViewModel(Settings, ToolbarViewModel.ZoomViewModel);
    }

    public override void SetMediators(CustomDescriptor descriptor, IPropertyPanel propertyPanel)
    {
        // Assigned before the base call so the editor has its mediator by the time the base
        // mediators are set.
        EditorViewModel.Mediator = new WeatherLayoutMediator(descriptor, EditorViewModel, propertyPanel);

        base.SetMediators(descriptor, propertyPanel);
    }

    public override void SetPreviewLayout()
    {
        ((YahooWeatherContent)Settings.PreviewContent).Layout = Layout;
    }
}
