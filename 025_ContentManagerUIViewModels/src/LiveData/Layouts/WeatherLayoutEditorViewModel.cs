/*
 * Edits a weather layout made of a header band and an item band holding four fixed fields named
 * Day, Image, Temperature and Description. Read copies the layout's settings into the view model
 * and loads clones of the four field data under those names; Write finds the visible fields by
 * text and stores them back, throwing when one is missing. Band sizes come from the template
 * region, and the item band height stays equal to the total height minus the header height
 * whenever the header height changes.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.PropertyPanel;
namespace ContentManager.UI.ViewModels.LiveData.Layouts;
public class WeatherLayoutEditorViewModel : LayoutEditorFixedViewModelBase<WeatherConditionsLayout>
{
    private bool _shadeDayHeader;
    private WeatherConditionsLayout.Arrangement _arrangement;
    /// <summary>
    /// Height shared by the header and item bands; only the item band's part moves when the header
    /// is resized.
    /// </summary>
    private int _totalHeight;

    public WeatherLayoutEditorViewModel(LayoutSettings settings, ZoomButtonsViewModel zoomViewModel) : base(settings, zoomViewModel)
    {
    }

    public override string GroupByBandName => "HEADER";

    public override string ItemBandName => "WEATHER";

    public override bool CanMoveBetweenBands => false;

    public bool ShadeDayHeader
    {
        get => _shadeDayHeader;
        set => Set(ref _shadeDayHeader, value);
    }

    public WeatherConditionsLayout.Arrangement Arrangement
    {
        get => _arrangement;
        set => Set(ref _arrangement, value);
    }

    protected override void SetBandSizes(FormatTemplateRegion? region)
    {
        if (region is not null)
        {
            ItemWidth = region.Width;
            _totalHeight = region.Height;
        }
        else
        {
            // Without a region, width and total height both fall back to BandHeightDefault.
            ItemWidth = BandHeightDefault;
            _totalHeight = BandHeightDefault;
        }
        // Example: a region 200 high with a header of 36 gives ItemHeight 164.
        ItemHeight = _totalHeight - GroupByHeight;

        PropertyChanged += This_PropertyChanged;
        GroupByBandViewModel.PropertyChanged += GroupByBandViewModel_PropertyChanged;
    }

    private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(GroupByHeight)))
        {
            ItemHeight = _totalHeight - GroupByHeight;
        }
    }

    private void GroupByBandViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A header that gains visible fields while its height is 0 or less is given 36 so those
        // fields can be seen.
        if (e.PropertyName.Equals(nameof(GroupByBandViewModel.HasVisibleFields)) &&
            GroupByBandViewModel.HasVisibleFields &&
            GroupByHeight < 1)
        {
            GroupByHeight = 36;
        }
    }

    public override void Read(WeatherConditionsLayout layout)
    {
        Arrangement = layout.PanelArrangement;
        GroupByBandViewModel.ItemData = layout.HeaderItemData;
        // A hidden header is stored as height 0; Write turns that back into ShowHeader false
        // through GroupByHeight > 0.
        GroupByHeight = layout.ShowHeader ? layout.HeaderHeight : 0;

        ShadeDayHeader = layout.ShadeHeader;

        // The order and names here are what Write looks up again by Text.
        ItemBandViewModel.ItemData = new FreeFormItemData[]
        {
            GetField(layout.DayFieldData, "Day"),
            GetField(layout.ConditionPictureFieldData, "Image"),
            GetField(layout.TemperatureFieldData, "Temperature"),
            GetField(layout.DescriptionFieldData, "Description")
        };
    }

    public override void Write(WeatherConditionsLayout layout)
    {
        layout.ConditionPictureFieldData = GetField("Image");
        layout.DayFieldData = GetField("Day");
        layout.DescriptionFieldData = GetField("Description");
        layout.HeaderHeight = GroupByHeight;
        layout.HeaderItemData = GroupByBandViewModel.ItemData;
        layout.PanelArrangement = Arrangement;
        layout.ShadeHeader = ShadeDayHeader;
        layout.ShowHeader = GroupByHeight > 0;
        layout.TemperatureFieldData = GetField("Temperature");
    }

    private FreeFormItemData GetField(WeatherFieldData field, string name)
    {
        // The null-forgiving cast assumes Clone returns a WeatherFieldData; if not, data is null
        // and the Name assignment throws.
        WeatherFieldData data = (field.Clone() as WeatherFieldData)!;
        data.Name = name;
        return data;
    }

    private WeatherFieldData GetField(string name)
    {
        // Only visible fields are searched, so a hidden or renamed field makes Write throw
        // ArgumentException.
        WeatherFieldData? data = ItemBandViewModel.VisibleFields.FirstOrDefault(item => name.Equals(item.Text))?.ItemData as WeatherFieldData;
        if (data is null) throw new ArgumentException($"{name} field not found.", nameof(name));
        return data;
    }
}
