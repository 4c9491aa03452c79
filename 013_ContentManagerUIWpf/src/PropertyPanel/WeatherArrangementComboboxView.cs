using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.Wpf.PropertyPanel;

/// <summary>
/// The weather layout's arrangement, switched on beside its options.
/// </summary>
public class WeatherArrangementComboboxView : CheckedComboboxView
{
    public WeatherArrangementComboboxView() : base(new WeatherArrangementViewModel())
    {
        BoxBtn.Width = double.NaN;
    }
}
