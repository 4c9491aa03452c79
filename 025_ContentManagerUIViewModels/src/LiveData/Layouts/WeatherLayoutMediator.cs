/*
 * Connects three property-panel entries to the weather layout editor: Margins maps to the header
 * height, Weather Arrangement to the panel arrangement, and Weather Shading to the day-header
 * shading. Requests for these names read from the view model and changes write back to it, so the
 * panel and editor stay in step. Any other property name leaves value untouched and changes
 * nothing.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData.Layouts;
public class WeatherLayoutMediator : CustomDescriptorMediator
{
    public WeatherLayoutEditorViewModel ViewModel => (WeatherLayoutEditorViewModel)Source;

    public WeatherLayoutMediator(CustomDescriptor descriptor, WeatherLayoutEditorViewModel editor, IPropertyPanel panel) : base(descriptor, editor, panel)
    {
    }

    protected override void HandleDescriptorValueRequested(string propertyName, ref object? value)
    {
        switch (propertyName)
        {
            case "Margins":
                // Only the Header part of the margins is filled; the other margin values keep
                // their defaults.
                value = new MarginsInfo
                {
                    Header = ViewModel.GroupByHeight
                };
                break;

            case "Weather Arrangement":
                value = ViewModel.Arrangement;
                break;

            case "Weather Shading":
                value = ViewModel.ShadeDayHeader;
                break;
        }
    }

    protected override void HandleDescriptorValueChanged(string propertyName, object? value)
    {
        switch (propertyName)
        {
            case "Margins":
                {
                    // The casts here assume the panel supplies a non-null value of the expected
                    // type; otherwise they throw.
                    MarginsInfo margins = (MarginsInfo)value!;
                    // Only Header is used; the editor recomputes the item band height from it.
                    ViewModel.GroupByHeight = margins.Header;
                }
                break;

            case "Weather Arrangement":
                ViewModel.Arrangement = (WeatherConditionsLayout.Arrangement)value!;
                break;

            case "Weather Shading":
                ViewModel.ShadeDayHeader = (bool)value!;
                break;
        }
    }
}
