using System.Windows.Media;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the color choice selector.
    /// </summary>
    public class ColorChoiceViewModel : BasePropertyViewModel
    {
        private readonly string _multiSelectText;

        /// <summary>
        /// Overridden - Called to create the supporting property aggregator object.
        /// </summary>
        /// <returns>a new color aggregator</returns>
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return new ColorAggregator();
        }

        /// <summary>
        /// Initializes the overloaded instance.
        /// </summary>
        public ColorChoiceViewModel(string multiSelectColorText)
        {
            // A null text falls back to "multi", so a mixed selection never shows an empty button
            // caption.
            _multiSelectText = multiSelectColorText ?? "multi";
        }

        /// <summary>
        /// Represents the text that appears on the button.
        /// </summary>
        public string Text
        {
            get
            {
                var text = string.Empty;
                if (PropertyAggregator is ColorAggregator cacc)
                {
                    if (cacc.AllSelectedHaveEqualValue == false)
                    {
                        text = _multiSelectText;
                    }
                }
                return text;
            }
        }
        
        /// <summary>
        /// Brush helper for the view.
        /// </summary>
        public Brush SelectedBrush
        {
            get
            {
                // A new brush on every read; the view picks it up through the SelectedBrush change
                // notice.
                return new SolidColorBrush(SelectedColor);
            }
        }

        /// <summary>
        /// Selected color value.
        /// </summary>
        public System.Windows.Media.Color SelectedColor
        {
            get
            {
                if (PropertyAggregator is ColorAggregator cacc 
                    && cacc.AllSelectedHaveEqualValue)
                {
                return cacc.ViewMediaColor;
                }
                // grey 
                return System.Windows.Media.Color.FromArgb(255, 180, 180, 180);
            }
            set
            {
                if (PropertyAggregator is ColorAggregator cacc)
                {
                    cacc.ViewMediaColor = value;
                }
                // Raised even without an aggregator, because setting a color may end the mixed
                // state and change the caption and flag.
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(SelectedBrush));
                OnPropertyChanged(nameof(AllSelectedEqual));
            }
        }

        /// <summary>
        /// True when every selected element shares the same color.
        /// </summary>
        public bool AllSelectedEqual
        {
            get
            {
                bool allSelectedEqual = true;
                if (PropertyAggregator is ColorAggregator cacc)
                {
                    allSelectedEqual = cacc.AllSelectedHaveEqualValue;
                }
                return allSelectedEqual;
            }
        }

        /// <summary>
        /// Represents the label for the field.
        /// </summary>
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }


        /// <summary>
        /// Overridden - Render the aggregation of the selected color.
        /// </summary>
        /// <remarks>
        /// Both label and text values are updated so refresh will affect both of them for non-equal
        /// selection.
        /// </remarks>
        protected override void UpdateView()
        {
            if (PropertyAggregator is ColorAggregator cacc)
            {
                var spec = PropertySpec?.PropertySpecByName(PropertyName);
                Label = spec?.Description;
                if (string.IsNullOrEmpty(Label))
                {
                    // Blank spaces instead of an empty label keep the field's layout width when
                    // the spec has no description.
                    Label = "        ";
                }
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(SelectedBrush));
                OnPropertyChanged(nameof(AllSelectedEqual));
            }
            base.UpdateView();
        }


        private string _label = "label";
    }
}
