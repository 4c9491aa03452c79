/*
 * Maps the property panel's named properties onto the live-data layout editor in both directions.
 * On a request it returns the editor's current value, wrapping some values in helper objects.
 * Color goes in a ColorAggregator, the header, footer, left and right margins go in one
 * MarginsInfo, and item size goes in a SizeAggregator. The group-by band becomes a
 * GroupByBandInfo, or null when the band is absent. On a change it unpacks the same shapes back
 * into the editor: layout behavior and paging are applied only through CheckDependency, and the
 * group-by band goes through a helper that adds, resizes or removes it.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class LiveDataLayoutMediator : CustomDescriptorMediator
    {
        public LiveDataLayoutEditorViewModel ViewModel => (LiveDataLayoutEditorViewModel) Source;

        public LiveDataLayoutMediator(CustomDescriptor descriptor, LiveDataLayoutEditorViewModel editor, IPropertyPanel panel)
            : base(descriptor, editor, panel)
        {
        }

        protected override void HandleDescriptorValueRequested(string propertyName, ref object? value)
        {
            // Unlisted names return the incoming value unchanged. Rows Per Page and Row Buttons
            // hand the panel the live view model objects themselves.
            value = propertyName switch
            {
                "Background Color" =>
                    new ColorAggregator(ViewModel.BackgroundColor, true),

                "Background Image" =>
                    ViewModel.BackgroundUrl,

                "Busy Background Image" =>
                    ViewModel.BusyBackgroundUrl,

                "Header Spacing" =>
                    ViewModel.HeaderGapHeight,

                "Margins" =>
                    new MarginsInfo
                    {
                        Header = ViewModel.HeaderHeight,
                        Footer = ViewModel.FooterHeight,
                        Left   = ViewModel.LeftMargin,
                        Right  = ViewModel.RightMargin
                    },

                "Item Band Spacing" =>
                    ViewModel.ItemGapHeight,

                "Group-By Band" =>
                    ViewModel.GroupByHeight > 0
                        ? new GroupByBandInfo {Height = ViewModel.GroupByHeight}
                        : null,

                "Item Band Size" =>
                    new SizeAggregator(ViewModel.ItemWidth, ViewModel.ItemHeight),

                "Band Multi-Highlight" =>
                    ViewModel.IsMultiHighlightEnabled,

                "Band Layout Behavior" =>
                    ViewModel.LayoutBehavior,

                "Paging Behavior" =>
                    ViewModel.PagingBehavior,

                "Rows Per Page" =>
                    ViewModel.PageRows,

                "Row Buttons" =>
                    ViewModel.ItemBandViewModel,

                _ => value
            };
        }

        protected override void HandleDescriptorValueChanged(string propertyName, object? value)
        {
            switch (propertyName)
            {
                case "Background Color":
                    // Each cast expects the shape that the request side produced; a value of
                    // another type throws InvalidCastException.
                    ViewModel.BackgroundColor = ((ColorAggregator) value).ViewColor;
                    break;

                case "Background Image":
                    ViewModel.BackgroundUrl = (DataModel.DynamicUrl?) value;
                    break;

                case "Busy Background Image":
                    ViewModel.BusyBackgroundUrl = (DataModel.DynamicUrl?) value;
                    break;

                case "Header Spacing":
                    ViewModel.HeaderGapHeight = (int) value;
                    break;

                case "Margins":
                    // All four margins are written together from one MarginsInfo.
                    var margins = (MarginsInfo) value;
                    ViewModel.HeaderHeight = margins.Header;
                    ViewModel.FooterHeight = margins.Footer;
                    ViewModel.LeftMargin   = margins.Left;
                    ViewModel.RightMargin  = margins.Right;
                    break;

                case "Item Band Spacing":
                    ViewModel.ItemGapHeight = (int) value;
                    break;

                case "Group-By Band":
                    HandleDescriptorGroupByBandInfoChanged((GroupByBandInfo) value);
                    break;

                case "Item Band Size":
                    var size = (SizeAggregator) value;
                    // Width and height are taken as given, with no range check here.
                    ViewModel.ItemWidth  = size.WidthPart.Value;
                    ViewModel.ItemHeight = size.HeightPart.Value;
                    break;

                case "Band Multi-Highlight":
                    ViewModel.IsMultiHighlightEnabled = (bool) value;
                    break;

                case "Band Layout Behavior":
                    // The assignment happens only inside the action passed to CheckDependency,
                    // with the paging behavior view model type as its type argument.
                    CheckDependency<PagingBehaviorViewModel>(propertyName, value,
                        () => { ViewModel.LayoutBehavior = (DataModel.LiveDataBandTransverseLayoutBehavior) value; });
                    break;

                case "Paging Behavior":
                    // Mirrors the case above, this time with the layout behavior view model type
                    // as the type argument.
                    CheckDependency<LayoutBehaviorViewModel>(propertyName, value,
                        () => ViewModel.PagingBehavior = (DataModel.EventListContent.PagingType) value);
                    break;
            }
        }

        private void HandleDescriptorGroupByBandInfoChanged(GroupByBandInfo info)
        {
            // Handles four cases. Band present and null info removes it; band present with info
            // sets the new height; band absent with info adds it at 44 and ignores info.Height;
            // band absent with null info does nothing. Example: height 0 and info.Height 60 give a
            // height of 44.
            if (ViewModel.GroupByHeight > 0)
            {
                if (info == null)
                {
                    ViewModel.RemoveGroupBy();
                    return;
                }

                ViewModel.GroupByHeight = info.Height;
            }
            else if (info != null)
            {
                ViewModel.AddGroupBy();
            }
        }
    }
}
