/*
 * Describes the live data layout: besides the shared background and margin specs it adds nine
 * row-related specs for band size, layout behavior, paging, group-by band, multi-highlight, rows
 * per page, row buttons and two spacing values. PropertySpecs returns all thirteen in a fixed
 * order, grouped as background, row sizing, paging, row options and margins.
 */
using System.Collections.Generic;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Wpf.PropertyPanel;

namespace ContentManager.UI.Wpf.LiveData.Descriptors
{
    public class LiveDataLayoutDescriptor : LayoutDescriptor
    {
        private const string CategoryRow = "Row";

        private readonly PropertySpec[] _specs;

        #region Init - Row Specs

        /// <summary>
        /// These are instance field initializers, so they run before the LayoutDescriptor
        /// constructor; all but the two spacing specs use the Row category for categoryNew.
        /// </summary>
        private readonly PropertySpec _groupByBandInfoSpec = new PropertySpec("Group-By Band", typeof(GroupByBandInfo), CategoryLayout, categoryNew: CategoryRow, editorTypeNew: typeof(GroupByBandView), description: null, defaultValue: null, editorType: null, converterType: null);
        /// <summary>
        /// Size.Empty from System.Drawing is the default, meaning zero width and zero height.
        /// </summary>
        private readonly PropertySpec _itemBandSizeSpec = new PropertySpec("Item Band Size", typeof(Size), CategoryLayout, "Size", categoryNew: CategoryRow, editorTypeNew: typeof(RowSizePropertyView), defaultValue: Size.Empty, editorType: null, converterType: null);
        /// <summary>
        /// Defaults: DesignedSize for layout behavior, Horizontal for paging and false for
        /// multi-highlight.
        /// </summary>
        private readonly PropertySpec _layoutBehaviorSpec = new PropertySpec("Band Layout Behavior", typeof(LiveDataBandTransverseLayoutBehavior), CategoryLayout, "Layout Behavior", categoryNew: CategoryRow, editorTypeNew: typeof(LayoutBehaviorComboboxView), defaultValue: LiveDataBandTransverseLayoutBehavior.DesignedSize, editorType: null, converterType: null);
        /// <summary>
        /// The two spacing specs are integers defaulting to 0 and are filed under the Margin
        /// category beside MarginsSpec rather than under Row.
        /// </summary>
        private readonly PropertySpec _headerSpacingSpec = new PropertySpec("Header Spacing", typeof(int), CategoryLayout, "Space from Header to Row", categoryNew: CategoryMargin, editorTypeNew: typeof(IntPropertyView), defaultValue: 0, editorType: null, converterType: null);
        private readonly PropertySpec _itemBandSpacingSpec = new PropertySpec("Item Band Spacing", typeof(int), CategoryLayout, "Space Between Rows", categoryNew: CategoryMargin, editorTypeNew: typeof(IntPropertyView), defaultValue: 0, editorType: null, converterType: null);
        private readonly PropertySpec _pagingBehaviorSpec = new PropertySpec("Paging Behavior", typeof(EventListContent.PagingType), CategoryLayout, "Paging", categoryNew: CategoryRow, editorTypeNew: typeof(PagingBehaviorComboboxView), defaultValue: EventListContent.PagingType.Horizontal, editorType: null, converterType: null);
        private readonly PropertySpec _isBandMultiHighlightEnabledSpec = new PropertySpec("Band Multi-Highlight", typeof(bool), CategoryLayout, "Multi Highlight", categoryNew: CategoryRow, editorTypeNew: typeof(BoolCheckView), defaultValue: false, editorType: null, converterType: null);
        /// <summary>
        /// Rows per page and row buttons are edited through view model types rather than plain
        /// values, and have no default.
        /// </summary>
        private readonly PropertySpec _pageRowsSpec = new PropertySpec("Rows Per Page", typeof(ContentManager.UI.ViewModels.LiveData.PageRowsViewModel), CategoryLayout, categoryNew: CategoryRow, editorTypeNew: typeof(PageRowsView), description: null, defaultValue: null, editorType: null, converterType: null);
        private readonly PropertySpec _rowButtonsSpec = new PropertySpec("Row Buttons", typeof(BandEditorViewModel), CategoryLayout, categoryNew: CategoryRow, editorTypeNew: typeof(RowButtonsView), description: null, defaultValue: null, editorType: null, converterType: null);

        #endregion

        public LiveDataLayoutDescriptor(LayoutSettings settings)
            : base(settings)
        {
            // MarginsSpec keeps the { false } editor arguments set by LayoutDescriptor, since this
            // class does not reassign them.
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
