using System.Collections.Generic;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Wpf.PropertyPanel;

namespace ContentManager.UI.Wpf.LiveData.Descriptors
{
    /// <summary>
    /// Live data list layout: background, row band, paging, highlight and spacing properties.
    /// </summary>
    public class LiveDataLayoutDescriptor : LayoutDescriptor
    {
        private const string CategoryRow = "Row";

        private readonly PropertySpec[] _specs;

        #region Init - Row Specs

        /// <summary>
        /// Row specs share the "Row" category; the two spacing specs sit under Margin with the base
        /// margins.
        /// </summary>
        private readonly PropertySpec _groupByBandInfoSpec = new PropertySpec("Group-By Band", typeof(GroupByBandInfo), CategoryLayout, category: CategoryRow, editorTypeName: typeof(GroupByBandView));
        /// <summary>
        /// Size.Empty is the default value for the item band size.
        /// </summary>
        private readonly PropertySpec _itemBandSizeSpec = new PropertySpec("Item Band Size", typeof(Size), CategoryLayout, "Size", category: CategoryRow, editorTypeName: typeof(RowSizePropertyView), defaultValue: Size.Empty);
        private readonly PropertySpec _layoutBehaviorSpec = new PropertySpec("Band Layout Behavior", typeof(LiveDataBandTransverseLayoutBehavior), CategoryLayout, "Layout Behavior", category: CategoryRow, editorTypeName: typeof(LayoutBehaviorComboboxView), defaultValue: LiveDataBandTransverseLayoutBehavior.None);
        private readonly PropertySpec _headerSpacingSpec = new PropertySpec("Header Spacing", typeof(int), CategoryLayout, "Space from Header to Row", category: CategoryMargin, editorTypeName: typeof(IntPropertyView), defaultValue: 0);
        private readonly PropertySpec _itemBandSpacingSpec = new PropertySpec("Item Band Spacing", typeof(int), CategoryLayout, "Space Between Rows", category: CategoryMargin, editorTypeName: typeof(IntPropertyView), defaultValue: 0);
        private readonly PropertySpec _pagingBehaviorSpec = new PropertySpec("Paging Behavior", typeof(EventListContent.PagingType), CategoryLayout, "Paging", category: CategoryRow, editorTypeName: typeof(PagingBehaviorComboboxView), defaultValue: EventListContent.PagingType.Page);
        private readonly PropertySpec _isBandMultiHighlightEnabledSpec = new PropertySpec("Band Multi-Highlight", typeof(bool), CategoryLayout, "Multi Highlight", category: CategoryRow, editorTypeName: typeof(BoolCheckView), defaultValue: false);
        private readonly PropertySpec _pageRowsSpec = new PropertySpec("Rows Per Page", typeof(PageRowsViewModel), CategoryLayout, category: CategoryRow, editorTypeName: typeof(PageRowsView));
        private readonly PropertySpec _rowButtonsSpec = new PropertySpec("Row Buttons", typeof(BandEditorViewModel), CategoryLayout, category: CategoryRow, editorTypeName: typeof(RowButtonsView));

        #endregion

        public LiveDataLayoutDescriptor(LayoutSettings settings)
            : base(settings)
        {
            // Grouped by purpose: background, band size and layout, paging, row options, then
            // margins and spacing. Order here is the display order.
            _specs = new[]
            {
                this.BackgroundColorSpec,
                this.BackgroundUrlSpec,
                this.BusyBackgroundUrlSpec,

                _itemBandSizeSpec,
                _layoutBehaviorSpec,

                _pagingBehaviorSpec,

                _groupByBandInfoSpec,
                _isBandMultiHighlightEnabledSpec,
                _pageRowsSpec,
                _rowButtonsSpec,
                                
                this.MarginsSpec,
                _headerSpacingSpec,
                _itemBandSpacingSpec
            };
        }

        public override System.Collections.Generic.IEnumerable<PropertySpec> PropertySpecs => _specs;
    }
}
