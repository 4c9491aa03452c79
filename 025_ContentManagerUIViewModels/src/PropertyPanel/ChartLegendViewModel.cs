using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the chart legend property control.
    /// </summary>
    /// <remarks>
    /// To the extent possible, this does not digest the valued temporarily in memory, but
    /// passes them on to the databound control for content data, only storing the control
    /// which is used for drawing.
    /// </remarks>
    public class ChartLegendViewModel : BasePropertyViewModel
    {
        private bool _legendChecked = false;
        private ChartOrientation _orientation;
        private ChartLegendPlacement _placement = ChartLegendPlacement.MiddleRight;
        private bool _overlap = false;

        /// <summary>
        /// Called to create the aggregator, not required for this control.
        /// </summary>
        /// <returns> null </returns>
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return null;
        }

        /// <summary>
        /// Represents the enables checbox.
        /// </summary>
        public bool LegendChecked
        {
            get
            {
                return _legendChecked;
            }
            set
            {
                // Checking builds a new legend from the fields now shown and pushes it; unchecking
                // pushes null, which removes the legend.
                if (value)
                {
                    PropertyObject = new ChartLegendInfo
                    {
                        Orientation = Orientation,
                        Placement = Placement,
                        Overlap = Overlap
                    };
                    base.SetProperty(ref _legendChecked, true, nameof(LegendChecked));
                    PushToSource();
                }
                else
                {
                    PropertyObject = null;
                    base.SetProperty(ref _legendChecked, false, nameof(LegendChecked));
                    PushToSource();
                }
            }
        }

        /// <summary>
        /// Represents the return value of the combobox.
        /// </summary>
        public ChartOrientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                base.SetProperty(ref _orientation, value, nameof(Orientation));

                // Only pushes while the legend is enabled; with it off, the choice is kept in the
                // field and applied when the box is checked.
                if (PropertyObject is ChartLegendInfo info)
                {
                    info.Orientation = value;
                    PushToSource();
                }
            }
        }

        public ChartLegendPlacement Placement
        {
            get
            {
                return _placement;
            }
            set
            {
                base.SetProperty(ref _placement, value, nameof(Placement));

                if (PropertyObject is ChartLegendInfo info)
                {
                    info.Placement = value;
                    PushToSource();
                }
            }
        }

        public bool Overlap
        {
            get
            {
                return _overlap;
            }
            set
            {
                base.SetProperty(ref _overlap, value, nameof(Overlap));

                if (PropertyObject is ChartLegendInfo info)
                {
                    info.Overlap = value;
                    PushToSource();
                }
            }
        }


        /// <summary>
        /// Writes the backing fields directly instead of the property setters, so refreshing from
        /// the source never pushes back and causes a loop.
        /// </summary>
        protected override void UpdateView()
        {
            if (PropertyObject is ChartLegendInfo info)
            {
                base.SetProperty(ref _legendChecked, true, nameof(LegendChecked));
                base.SetProperty(ref _orientation, info.Orientation, nameof(Orientation));
                base.SetProperty(ref _placement, info.Placement, nameof(Placement));
                base.SetProperty(ref _overlap, info.Overlap, nameof(Overlap));
            }
            else
            {
                base.SetProperty(ref _legendChecked, false, nameof(LegendChecked));
                // With no legend, the controls return to the defaults: Vertical, MiddleRight, no overlap.
                base.SetProperty(ref _orientation, ChartOrientation.Vertical, nameof(Orientation));
                base.SetProperty(ref _placement, ChartLegendPlacement.MiddleRight, nameof(Placement));
                base.SetProperty(ref _overlap, false, nameof(Overlap));
            }
            base.UpdateView();
        }
    }
}
