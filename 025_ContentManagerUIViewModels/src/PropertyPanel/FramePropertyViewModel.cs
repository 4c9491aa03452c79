/*
 * Presents a FrameAggregator as a frame-type choice and two color pickers, one for fill and one
 * for border. UpdateView picks the option matching the aggregated frame type and chooses which of
 * two panels is expanded, the no-frame panel or the frame panel. It refreshes the colors only when
 * a real frame is shared. Selecting an option or a color writes the change into the aggregator.
 */
using System.Collections.Generic;
using ZalvaTro.Base;
using System.Windows.Media;    


namespace ContentManager.UI.ViewModels.PropertyPanel
{

    public class FramePropertyViewModel : BasePropertyViewModel
    {
        private readonly string _multiSelectText;

        #region FrameAggregator

        protected override IPropertyAggregator CreateNewAggregator()
        {
            return new FrameAggregator();
        }

        #endregion
        
        #region Public Properties

        /// <summary>
        /// A fixed list of four options. Find returns these same instances, so the selected option
        /// matches the list by reference.
        /// </summary>
        public IEnumerable<FrameWrapper> CustomOptions { get; }

        FrameWrapper _selectedOption;
        public FrameWrapper SelectedOption
        {
            get
            {
                return _selectedOption;
            }
            // The value is not stored here. It only changes the aggregator, and the field is set
            // later in UpdateView. Null is ignored.
            set
            {
                if (value != null && PropertyAggregator is FrameAggregator agg)
                {
                    agg.ChangeFrame(value.FrameType);
                }
            }
        }

        private bool _noneExpanded = false;
        /// <summary>
        /// Expanded when no frame is chosen or the frames differ, and always opposite to
        /// FrameExpanded after UpdateView.
        /// </summary>
        public bool NoneExpanded
        {
            get
            {
                return _noneExpanded;
            }

            set
            {
                SetProperty(ref _noneExpanded, value);
            }
        }

        private bool _frameDataExpanded = false;
        public bool FrameExpanded
        {
            get
            {
                return _frameDataExpanded;
            }

            set
            {
                SetProperty(ref _frameDataExpanded, value);
            }
        }

        #region Fill Color

        public string FillColorText { get; private set; } = string.Empty;

        private System.Windows.Media.Color _fillSelectedColor;
        public System.Windows.Media.Color FillSelectedColor
        {
            get
            {
                return _fillSelectedColor;
            }

            // The aggregator gets the color, then the fill display is refreshed as shared, which
            // clears the multi-select text. The border setter works the same way.
            set
            {
                if (PropertyAggregator is FrameAggregator agg)
                {
                    agg.SetFillColor(value);
                    UpdateFillColor(value, true);
                }
            }
        }

        public System.Windows.Media.Brush FillSelectedBrush { get; private set; }
        
        #endregion

        #region Border Color

        public string BorderColorText { get; private set; } = string.Empty;

        private System.Windows.Media.Color _borderSelectedColor;
        public System.Windows.Media.Color BorderSelectedColor
        {
            get
            {
                return _borderSelectedColor;
            }

            set
            {
                if (PropertyAggregator is FrameAggregator agg)
                {
                    agg.SetBorderColor(value);
                    UpdateBorderColor(value, true);
                }
            }
        }

        public System.Windows.Media.Brush BorderSelectedBrush { get; private set; }

        #endregion

        #endregion

        /// <summary>
        /// A null text falls back to "multi", matching FontPropertyViewModel.
        /// </summary>
        public FramePropertyViewModel(string multiSelectColorText)
        {
            _multiSelectText = multiSelectColorText ?? @"multi";
            CustomOptions = new[]
            {
                new FrameWrapper(FieldFrameType.None, "None"),
                new FrameWrapper(FieldFrameType.Rectangle, "Rectangle"),
                new FrameWrapper(FieldFrameType.Circle, "Circle"),
                new FrameWrapper(FieldFrameType.Square, "Square")
            };
        }

        /// <summary>
        /// There are three cases. Mixed frames show no option, and no frame shows the None option,
        /// both with the no-frame panel expanded. A shared real frame shows its option and its
        /// colors. In the first two cases the color fields keep their previous values.
        /// base.UpdateView runs even when the aggregator is of another type.
        /// </summary>
        protected override void UpdateView()
        {
            if (PropertyAggregator is FrameAggregator agg)
            {
                if (agg.AllSelectedHaveEqualFrame == false)
                {
                    SetProperty(ref _selectedOption, null);
                    FrameExpanded = false;
                    NoneExpanded = true;
                }
                else if (agg.FrameType == FieldFrameType.None)
                {
                    SetProperty(ref _selectedOption, Find(FieldFrameType.None));
                    FrameExpanded = false;
                    NoneExpanded = true;
                }
                else
                {
                    NoneExpanded = false;
                    FrameExpanded = true;
                    SetProperty(ref _selectedOption, Find(agg.FrameType));

                    bool allSelected = agg.FillAggregator.AllSelectedHaveEqualValue;
                    System.Windows.Media.Color cr = agg.FillAggregator.ViewMediaColor;
                    UpdateFillColor(cr, allSelected);
                    UpdateBorderColor(agg.BorderAggregator.ViewMediaColor, agg.BorderAggregator.AllSelectedHaveEqualValue);
                }
            }
            base.UpdateView();
        }

        /// <summary>
        /// Mixed fills show opaque grey 180,180,180 and the multi-select text. Notifications are
        /// raised for the brush and the text only.
        /// </summary>
        private void UpdateFillColor(System.Windows.Media.Color cr, bool allSelected)
        {
            FillColorText = allSelected ? string.Empty : _multiSelectText;
            _fillSelectedColor = allSelected ? cr : System.Windows.Media.Color.FromArgb(255, 180, 180, 180);
            FillSelectedBrush = new System.Windows.Media.SolidColorBrush(_fillSelectedColor);

            OnPropertyChanged(nameof(FillSelectedBrush));
            OnPropertyChanged(nameof(FillColorText));
        }

        private void UpdateBorderColor(System.Windows.Media.Color cr, bool allSelected)
        {
            BorderColorText = allSelected ? string.Empty : _multiSelectText;
            _borderSelectedColor = allSelected ? cr : System.Windows.Media.Color.FromArgb(255, 180, 180, 180);
            BorderSelectedBrush = new System.Windows.Media.SolidColorBrush(_borderSelectedColor);

            OnPropertyChanged(nameof(BorderSelectedBrush));
            OnPropertyChanged(nameof(BorderColorText));
        }

        /// <summary>
        /// Returns null when no option has the given type.
        /// </summary>
        private FrameWrapper Find(FieldFrameType type)
        {
            foreach (FrameWrapper wrapper in CustomOptions)
            {
                if (wrapper.FrameType == type)
                {
                    return wrapper;
                }
            }

            return null;
        }
    }
}
