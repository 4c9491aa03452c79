/*
 * Connects a property panel's custom descriptor to the chart layout dialog. When the panel asks
 * for a property, the dialog value is wrapped in an aggregator object, or the legend info is
 * cloned. When the panel reports a change, the value is unwrapped back into the dialog inside
 * UpdatePreview. Property names are matched as string literals and must agree between both
 * handlers. An unknown name leaves the requested value unchanged and is ignored on change.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.ViewModels.Charts;

public class LayoutMediator : CustomDescriptorMediator {
    public LayoutMediator(CustomDescriptor descriptor, LayoutDialogViewModel editor, IPropertyPanel panel) : base(descriptor, editor, panel) {
    }

    private LayoutDialogViewModel ViewModel => (LayoutDialogViewModel)Source;

    protected override void HandleDescriptorValueRequested(string propertyName, ref object? value) {
        // The legend is cloned so the panel edits a copy, and the dialog's instance changes only
        // when the change handler assigns a clone back.
        value = propertyName switch {
            "BackgroundColor" => new ColorAggregator(ViewModel.BackgroundColor, true),
            "ChartTitle" => new StringAggregator(ViewModel.Title, true),
            "ChartSubtitle" => new StringAggregator(ViewModel.Subtitle, true),
            "BaseFont" => new FontAndColorAggregator(ViewModel.BaseFontInfo, ViewModel.BaseFontColor, true, true, true, true, true, true),
            "Legend" => ViewModel.LegendInfo?.Clone(),
            _ => value,
        };
    }

    protected override void HandleDescriptorValueChanged(string propertyName, object? value) {
        ViewModel.UpdatePreview(() => {
            switch (propertyName) {
                case "BackgroundColor":
                    // The value must be non-null and of the aggregator type the request handler
                    // produced for this name. Any other type throws InvalidCastException.
                    ViewModel.BackgroundColor = ((ColorAggregator)value!).ViewColor;
                    break;
                case "ChartTitle":
                    ViewModel.Title = ((StringAggregator)value!).JoinForControl(ViewModel.Title);
                    break;
                case "ChartSubtitle":
                    ViewModel.Subtitle = ((StringAggregator)value!).JoinForControl(ViewModel.Subtitle);
                    break;
                case "BaseFont":
                    // One font-and-color aggregator supplies both the font info and the font
                    // color, and each JoinForControl call merges with the current dialog value.
                    ViewModel.BaseFontInfo = ((FontAndColorAggregator)value!).JoinForControl(ViewModel.BaseFontInfo);
                    ViewModel.BaseFontColor = ((FontAndColorAggregator)value!).JoinForControl(ViewModel.BaseFontColor);
                    break;
                case "Legend":
                    // Because of the as cast, a null or non-legend value sets LegendInfo to null.
                    ViewModel.LegendInfo = (value as ChartLegendInfo)?.Clone();
                    break;
            }
        });
    }
}
