/*
 * Holds the editable state of a free-form event list layout: the sizes and data of the header,
 * footer, group-by and item bands, plus margins, backgrounds, highlighting, transverse band layout
 * and paging. Read copies a FreeFormEventListLayout into this state and Write copies it back. The
 * group-by band is kept as a single height plus item data and is rebuilt into a band list on
 * Write. Init loads the parent region's height into PageRows before base initialization, and
 * Cleanup releases PageRows first. A group-by height above zero is the only sign that the band
 * exists, which AddGroupBy and RemoveGroupBy toggle.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.LiveData.Fields;
using System.Drawing;
using System.Windows;

namespace ContentManager.UI.ViewModels.LiveData.Layouts
{
    public class LiveDataLayoutEditorViewModel : LayoutEditorViewModelBase<FreeFormEventListLayout>
    {
        private LiveDataBandTransverseLayoutBehavior _layoutBehavior;
        private EventListContent.PagingType _pagingBehavior;
        private bool _isMultiHighlightEnabled;
        
        public LiveDataLayoutEditorViewModel(LayoutSettings settings, ZoomButtonsViewModel zoomViewModel)
            : base(settings, zoomViewModel)
        {
            // PageRows receives this editor; it is created once here and released in Cleanup.
            PageRows = new PageRowsViewModel(this);
        }

        public LiveDataBandTransverseLayoutBehavior LayoutBehavior
        {
            get => _layoutBehavior;
            set => Set(ref _layoutBehavior, value);
        }

        public EventListContent.PagingType PagingBehavior
        {
            get => _pagingBehavior;
            set => Set(ref _pagingBehavior, value);
        }

        public bool IsMultiHighlightEnabled
        {
            get => _isMultiHighlightEnabled;
            set => Set(ref _isMultiHighlightEnabled, value);
        }

        private IEnumerable<EventListBand> ActualGroupByBands
        {
            get
            {
                // Builds at most one band: none when GroupByHeight is zero or negative, otherwise
                // one at the origin spanning the item width. Example: ItemWidth 400 and
                // GroupByHeight 44 give Bounds (0, 0, 400, 44).
                var bands = new List<EventListBand>();

                if (GroupByHeight > 0)
                {
                    bands.Add(new EventListBand
                    {
                        Bounds    = new Rectangle(0, 0, ItemWidth, GroupByHeight),
                        ItemData = GroupByBandViewModel.ItemData
                    });
                }

                return bands;
            }
        }

        public PageRowsViewModel PageRows { get; }
        
        public override void Init()
        {
            // Without scheduled content, RegionHeight keeps its current value; with scheduled
            // content, a missing parent region or region gives 0.
            if (Settings.ScheduledContent != null)
            {
                var parent = Settings.ScheduledContent.FindParentRegion();
                PageRows.RegionHeight = parent?.Region?.Height ?? 0;
            }
            
            base.Init();
        }
        
        public override void Cleanup()
        {
            PageRows.Cleanup();
            
            base.Cleanup();
        }

        public override void Read(FreeFormEventListLayout layout)
        {
            HeaderHeight    = layout.TitleHeight;
            HeaderGapHeight = layout.TitleGapHeight;
            FooterHeight    = layout.FooterHeight;
            LeftMargin      = layout.LeftMargin;
            RightMargin     = layout.RightMargin;

            HeaderBandViewModel.ItemData = layout.TitleData;
            FooterBandViewModel.ItemData = layout.FooterData;

            // Only the first group-by band is read and any further bands are dropped. A null or
            // empty list gives null item data and height 0, which marks the band as absent.
            var band = layout.GroupByBands?.FirstOrDefault();
            GroupByBandViewModel.ItemData = band?.ItemData;
            GroupByHeight                 = band?.Bounds.Height ?? 0;

            BackgroundColor     = layout.BackColor;
            // Both backgrounds are sanitized and cloned, so the editor holds its own URL objects;
            // a null result stays null.
            BackgroundUrl       = (DynamicUrl) Sanitize(layout.Background)?.Clone();
            BusyBackgroundUrl   = (DynamicUrl) Sanitize(layout.BusyBackground)?.Clone();

            ItemGapHeight    = layout.BandGapHeight;
            ItemWidth        = layout.BandWidth;
            ItemHeight       = layout.BandHeight;
            ItemBandViewModel.ItemData = layout.FieldData;
            ItemBandViewModel.HighlightedItemData = layout.HighlightedItemData;
            ItemBandViewModel.InteractiveBehaviors = layout.ClickBehaviors;
            
            IsMultiHighlightEnabled = layout.MultiHighlightEnabled;
            LayoutBehavior          = layout.BandTransverseLayoutBehavior;
        }

        public override void Write(FreeFormEventListLayout layout)
        {
            layout.TitleHeight    = HeaderHeight;
            layout.TitleGapHeight = HeaderGapHeight;
            layout.FooterHeight   = FooterHeight;
            layout.LeftMargin     = LeftMargin;
            layout.RightMargin    = RightMargin;

            layout.TitleData = HeaderBandViewModel.ItemData;
            layout.FooterData = FooterBandViewModel.ItemData;

            // Each Write assigns a fresh list, and an absent group-by band writes an empty list
            // rather than null.
            var actualGroupBands = ActualGroupByBands;
            layout.GroupByBands = actualGroupBands;

            layout.BackColor     = BackgroundColor;
            layout.Background    = BackgroundUrl;
            layout.BusyBackground = BusyBackgroundUrl;

            layout.BandGapHeight = ItemGapHeight;
            layout.BandHeight    = ItemHeight;
            layout.BandWidth     = ItemWidth;
            // ToList copies the band's items into a new list, so later changes to the band's
            // collection do not alter the written field list.
            layout.FieldData     = ItemBandViewModel.ItemData.ToList();
            layout.HighlightedItemData = ItemBandViewModel.HighlightedItemData;
            layout.ClickBehaviors = ItemBandViewModel.InteractiveBehaviors;
            
            layout.MultiHighlightEnabled = IsMultiHighlightEnabled;
            layout.BandTransverseLayoutBehavior = LayoutBehavior;
        }

        public void AddGroupBy()
        {
            // Adds the band at a height of 44 only when none exists; an existing height is kept.
            if (GroupByHeight <= 0)
                GroupByHeight = 44;
        }

        public void RemoveGroupBy()
        {
            // A height of zero makes ActualGroupByBands and the mediator treat the group-by band
            // as absent.
            GroupByHeight = 0;
        }
    }
}
