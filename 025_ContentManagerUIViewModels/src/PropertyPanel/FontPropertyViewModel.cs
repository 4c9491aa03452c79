/*
 * Edits font family, typeface, size, decorations and color for one or more selected items through
 * a FontAndColorAggregator. Setters write each user change into the aggregator. UpdateView reads
 * the aggregated values back, shows each value only where every selected item agrees, and clears
 * or greys it out otherwise. Family, typeface and size are held by a FontChooserViewModel that is
 * created on the first UpdateView. Until then those properties read as null and their setters do
 * nothing.
 */
using System.Windows.Media;
using System.Collections.Generic;
using ContentManager.UI.ViewModels.Fonts;
using ContentManager.UI.Shared;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using System.Collections.ObjectModel;
using System;
using System.Linq;

namespace ContentManager.UI.ViewModels.PropertyPanel
	{

    public class FontPropertyViewModel : BasePropertyViewModel
    {
        /// <summary>
        /// Shown in ColorText when the selected items have different colors.
        /// </summary>
        private readonly string _multiSelectText;

        #region Nested FontChooser

        /// <summary>
        /// Stays null until UpdateView first runs with a FontAndColorAggregator. Every
        /// chooser-backed property checks it for null.
        /// </summary>
        private FontChooserViewModel _fontChooserVm = null;

        #endregion

        /// <summary>
        /// Added to the chooser's list once, when the chooser is created, and only when ForHtml is
        /// false.
        /// </summary>
        private readonly List<FontFamilyExtended> _customFonts;
        /// <summary>
        /// False when the selected items differ in stretch, style or weight. In that case
        /// SelectedTypeface reads as null, so no single typeface appears chosen.
        /// </summary>
        private bool _isAllSelectedTypeFace = true;
        
        // Decorations
        private bool _isUnderlineSelected;
        private bool _isBaselineSelected;
        private bool _isStrikethroughSelected;
        private bool _isOverlineSelected;
        /// <summary>
        /// Becomes an opaque grey of 180,180,180 when the selected colors differ.
        /// </summary>
        private Color _selectedColor;
        
        #region FontAggregator

        /// <summary>
        /// The setters and UpdateView act only when PropertyAggregator is of this type.
        /// </summary>
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return new FontAndColorAggregator();
        }

        #endregion

        /// <summary>
        /// A null text falls back to "multi" and a null font list becomes an empty list, so later
        /// code never tests either for null.
        /// </summary>
        public FontPropertyViewModel(string multiSelectColorText, bool showDecorations, bool forHtml, List<FontFamilyExtended> customFonts)
        {
            _multiSelectText = multiSelectColorText ?? @"multi";
            _customFonts = customFonts ?? new List<FontFamilyExtended>();
            ShowDecorations = showDecorations;
            ForHtml = forHtml;
        }

        #region Public Properties

        public bool ShowDecorations { get; }

        public bool ForHtml { get; }

        /// <summary>
        /// The change notification is raised even when no chooser exists yet. In that case the
        /// value is discarded and the getter keeps returning null.
        /// </summary>
        public string FilterText {
	        get => _fontChooserVm?.FilterText;
	        set   {
		        if (_fontChooserVm != null)
		        {
			        _fontChooserVm.FilterText = value;
                }
		        OnPropertyChanged(nameof(FilterText));
		    }
	    }

        public ObservableCollection<FontFamilyExtended> CustomFontFamilies => _fontChooserVm?.CustomFontFamilies;
        
        #region FontChooser

        /// <summary>
        /// The setter sends the chooser's string form through FontUtil.CleanFamilyName before
        /// storing it in the aggregator. UpdateView passes the aggregator's name through
        /// FontUtil.QualifyFamilyName on the way back.
        /// </summary>
        public FontFamilyExtended SelectedFontFamily
        {
            get
            {
                return _fontChooserVm?.SelectedFontFamily;
            }
            set
            {
                if (_fontChooserVm != null)
                {
                    _fontChooserVm.SelectedFontFamily = value;
                    OnPropertyChanged(nameof(SelectedFontFamily));
                    if (PropertyAggregator is FontAndColorAggregator agg)
                    {
                        agg.FamilyName = FontUtil.CleanFamilyName(_fontChooserVm.SelectedFontFamilyString);
                    }
                }
            }
        }

        public System.Windows.Media.FamilyTypeface SelectedTypeface
        {
            get
            {
                if (_isAllSelectedTypeFace)
                {
                    return _fontChooserVm?.SelectedTypeface;
                }
                else
                {
                    return null;
                }
            }

            // Setting any value marks the typeface as shared again. Only a non-null value writes
            // its stretch, style and weight strings into the aggregator. A null value changes only
            // the chooser.
            set
            {
                if (_fontChooserVm != null)
                {
                    _fontChooserVm.SelectedTypeface = value;
                    OnPropertyChanged(nameof(SelectedTypeface));
                    _isAllSelectedTypeFace = true;
                    if (value != null)
                    {
                        if (PropertyAggregator is FontAndColorAggregator agg)
                        {
                            agg.SetTypeface(
                                _fontChooserVm.SelectedFontStretchString,
                                _fontChooserVm.SelectedFontStyleString,
                                _fontChooserVm.SelectedFontWeightString
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UpdateView stores -1 in the chooser when the sizes differ. The getter turns that, any
        /// other non-positive size, or a missing chooser into null, so the view shows an empty
        /// size.
        /// </summary>
        public int? SelectedFontSize
        {
            get 
            {
                if (_fontChooserVm?.SelectedFontSize > 0)
                {
                    return _fontChooserVm.SelectedFontSize;
                }
                else
                {
                    return null;
                }
            }
            // A null value is ignored. The aggregator receives the size read back from the chooser
            // after the assignment, not the raw input.
            set 
            {
                if (_fontChooserVm != null && value.HasValue)
                {
                    _fontChooserVm.SelectedFontSize = value.Value;
                    if (PropertyAggregator is FontAndColorAggregator agg)
                    {
                        agg.PtSize = _fontChooserVm.SelectedFontSize;
                    }
                }
            }
        }

        #endregion

        #region Decorations
        
        public bool IsUnderlineSelected
        {
            get
            {
                return _isUnderlineSelected;
            }

            // The local field is updated first so the check box reflects the change, then the
            // value goes to the aggregator. The same pattern holds for baseline and strikethrough.
            set
            {
                SetProperty(ref _isUnderlineSelected, value);
                if (PropertyAggregator is FontAndColorAggregator agg)
                {
                    agg.IsUnderlineSelected = value;
                }
            }
        }

        public bool IsBaselineSelected
        {
            get
            {
                return _isBaselineSelected;
            }

            set
            {
                SetProperty(ref _isBaselineSelected, value);
                if (PropertyAggregator is FontAndColorAggregator agg)
                {
                    agg.IsBaselineSelected = value;
                }
            }
        }

        public bool IsStrikethroughSelected
        {
            get
            {
                return _isStrikethroughSelected;
            }

            set
            {
                SetProperty(ref _isStrikethroughSelected, value);
                if (PropertyAggregator is FontAndColorAggregator agg)
                {
                    agg.IsStrikeThroughSelected = value;
                }
            }
        }

        public bool IsOverlineSelected
        {
            get
            {
                return _isOverlineSelected;
            }

            set
            {
                if (PropertyAggregator is FontAndColorAggregator agg)
                {
                    agg.IsOverlineSelected = value;
                }
            }
        }

        /// <summary>
        /// Empty when all selected items share one color, and the multi-select text otherwise.
        /// </summary>
        public string ColorText { get; private set; } = string.Empty;

        public System.Windows.Media.Color SelectedColor
        {
            get
            {
                return _selectedColor;
            }

            // The color goes to the aggregator, and the view is then refreshed as if every item
            // shared it, which clears the multi-select text. Without a FontAndColorAggregator
            // nothing changes.
            set
            {
                if (PropertyAggregator is FontAndColorAggregator agg)
                {
                    agg.ViewMediaColor = value;
                    UpdateColor(value, true);
                }
            }
        }

        public System.Windows.Media.Brush SelectedBrush { get; private set; }

        /// <summary>
        /// When the colors differ, the given color is replaced by grey 180,180,180 at full opacity,
        /// and ColorText shows the multi-select text. A new brush is created on each call, and all
        /// three color properties raise change notifications.
        /// </summary>
        private void UpdateColor(System.Windows.Media.Color cr, bool allSelected)
        {
            ColorText = allSelected ? string.Empty : _multiSelectText;
            _selectedColor = allSelected ? cr : System.Windows.Media.Color.FromArgb(255, 180, 180, 180);
            SelectedBrush = new System.Windows.Media.SolidColorBrush(_selectedColor);

            OnPropertyChanged(nameof(SelectedBrush));
            OnPropertyChanged(nameof(ColorText));
            OnPropertyChanged(nameof(SelectedColor));
        }

        #endregion

        #endregion

        /// <summary>
        /// Order of work: create the chooser if needed, then copy family, size, decorations,
        /// typeface and color from the aggregator, then raise notifications for the chooser-backed
        /// properties, and call the base last. Nothing happens unless the aggregator is a
        /// FontAndColorAggregator.
        /// </summary>
        protected override void UpdateView()
        {
            if (PropertyAggregator is FontAndColorAggregator agg)
            {
                // Null when ValueDelegator is not IPlayerContextual, and that null is what
                // QualifyFamilyName then receives.
                IPlayerContext context = (ValueDelegator as IPlayerContextual)?.PlayerContext;
                // Create the view model on first use
                if (_fontChooserVm == null)
                {
                    _fontChooserVm = new FontChooserViewModel();
                    if (ForHtml == false)
                    {
                        MergeCustomFontFamilies();
                    }
                    // CustomFontFamilies read as null before the chooser existed, so the binding
                    // is told to fetch the list again.
                    OnPropertyChanged(nameof(CustomFontFamilies));
                }

                // Update font chooser
                if (agg.FamilyNameEqual)
                {
                    _fontChooserVm.SelectedFontFamilyString = FontUtil.QualifyFamilyName(agg.FamilyName, context);
                }
                else
                {
                    _fontChooserVm.SelectedFontFamily = null;
                }

                if (agg.PtSizeEqual)
                {
                    _fontChooserVm.SelectedFontSize = agg.PtSize;
                }
                else
                {
                    // -1 marks mixed sizes. The SelectedFontSize getter turns it into null.
                    _fontChooserVm.SelectedFontSize = -1;
                }

                // Update decorations
                if (agg.IsUnderlineAllEqual)
                {
                    // Writing the fields through SetProperty, instead of the public setters,
                    // refreshes the check boxes without sending the values back to the aggregator.
                    // Decorations that differ across the selection show as unchecked.
                    SetProperty(ref _isUnderlineSelected, agg.IsUnderlineSelected);
                }
                else
                {
                    SetProperty(ref _isUnderlineSelected, false);
                }

                if (agg.IsBaselineAllEqual)
                {
                    SetProperty(ref _isBaselineSelected, agg.IsBaselineSelected);
                }
                else
                {
                    SetProperty(ref _isBaselineSelected, false);
                }

                if (agg.IsStrikeThroughAllEqual)
                {
                    SetProperty(ref _isStrikethroughSelected, agg.IsStrikeThroughSelected);
                }
                else
                {
                    SetProperty(ref _isStrikethroughSelected, false);
                }

                if (agg.IsOverlineAllEqual)
                {
                    SetProperty(ref _isOverlineSelected, agg.IsOverlineSelected);
                }
                else
                {
                    SetProperty(ref _isOverlineSelected, false);
                }

                // Update typeface
                if (agg.WpfStretchEqual && agg.WpfStyleEqual && agg.WpfWeightEqual)
                {
                    // All items have same value so set in view and allow it to participate in attribute change
                    _isAllSelectedTypeFace = true;
                    _fontChooserVm.SetSelectedFamilyTypeface(
                        FontUtil.FontStretchFromText(agg.WpfStretch),
                        FontUtil.FontStyleFromText(agg.WpfStyle),
                        FontUtil.FontWeightFromText(agg.WpfWeight)
                    );
                }
                else
                {
                    // Don't show typeface values when all selected don't have same typeface as it might
                    // freak someone out when they start changing family name and it causes everything 
                    // to have same typeface
                    _isAllSelectedTypeFace = false;
                    // The chooser receives whatever FontUtil returns for empty text.
                    // SelectedTypeface still reads as null because the shared-typeface flag is now
                    // false.
                    _fontChooserVm.SetSelectedFamilyTypeface(
                        FontUtil.FontStretchFromText(""),
                        FontUtil.FontStyleFromText(""),
                        FontUtil.FontWeightFromText("")
                    );
                }

                // Update color text and drawing
                var allSelected = agg.AllSelectedHaveEqualColor;
                var cr = agg.ViewMediaColor;
                UpdateColor(cr, allSelected);

                // These values are read through the chooser, so this object raises their change
                // notifications itself after updating it.
                OnPropertyChanged(nameof(SelectedFontFamily));
                OnPropertyChanged(nameof(SelectedTypeface));
                OnPropertyChanged(nameof(SelectedFontSize));

                base.UpdateView();
            }
        }

        /// <summary>
        /// Each custom font replaces the first chooser entry whose DisplayName matches it ignoring
        /// case in the current culture, then is appended at the end. For example, an existing
        /// "arial" entry is removed and the custom "Arial" is added last. Null entries in the
        /// chooser list are skipped during the search.
        /// </summary>
        private void MergeCustomFontFamilies()
        {
	        var t =  _fontChooserVm.CustomFontFamilies;
	        foreach (var ffe in _customFonts)
	        {
		        var dupe = t.FirstOrDefault(f => f != null &&
		                                         string.Equals(f.DisplayName, ffe.DisplayName, StringComparison.CurrentCultureIgnoreCase));
		        if (dupe != null)
		        {
			        t.Remove(dupe);
		        }
		        t.Add(ffe);
	        }
        }
}
}
