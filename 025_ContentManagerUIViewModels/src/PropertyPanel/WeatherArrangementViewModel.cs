/*
 * Combo box view model for choosing a Horizontal or Vertical weather arrangement. CreateOptions
 * builds the two options and preselects the first. UpdateFields maps the stored property value to
 * its option with Find, and falls back to Horizontal when no value is stored, before running the
 * base update.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class WeatherArrangementViewModel : ComboboxViewModel<WeatherConditionsLayout.Arrangement>
{
    protected override void CreateOptions()
    {
        CustomOptions = new ItemWrapper[]
        {
            new()
            {
                Value = WeatherConditionsLayout.Arrangement.Horizontal,
                DisplayName = "Horizontal"
            },
            new()
            {
                Value = WeatherConditionsLayout.Arrangement.Vertical,
                DisplayName = "Vertical",
            },
        };

        // The field is set directly, so no change notification is raised here. Horizontal is
        // preselected.
        _selectedOption = CustomOptions[0];
    }

    protected override void UpdateFields()
    {
        _selectedOption = PropertyObject != null
            ? Find((WeatherConditionsLayout.Arrangement)PropertyObject)
            : Find(WeatherConditionsLayout.Arrangement.Horizontal);

        base.UpdateFields();
    }
}
