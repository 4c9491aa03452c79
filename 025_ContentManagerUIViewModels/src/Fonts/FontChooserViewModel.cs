/*
 * Holds the state of a font dialog: family, size, typeface, text decorations and an embedded
 * effect chooser, plus the visibility and selected index of its font and effect tabs. The four
 * decoration flags and SelectedTextDecorations are two views of the same state. Each flag change
 * announces that the collection changed, and setting the collection resets all four flags. The
 * string-valued properties turn the typed selections into text through WPF's type converters, for
 * FontDialogResult to copy. SanitizeFontSize snaps any size to the nearest listed size at or below
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.Base;
using ContentManager.UI.ViewModels.Effects;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using FontStyle = System.Windows.FontStyle;

namespace ContentManager.UI.ViewModels.Fonts;

public class FontChooserViewModel : MvvmViewModelBase
{
    /// <summary>
    /// Each of the machine's system font families is wrapped once at construction, in the order
    /// Fonts.SystemFontFamilies returns them.
    /// </summary>
    public ObservableCollection<FontFamilyExtended> CustomFontFamilies { get; } =
        new(System.Windows.Media.Fonts.SystemFontFamilies.Select(f => new FontFamilyExtended(f)));

    private string _filterText;

    private int _selectedFontSize;

    private FontFamilyExtended _selectedFontFamily;
    private string _fontPageHeader = "Font";
    public string _effectPageHeader = "Effect";
    private bool _isFontPageVisible;
    private bool _isEffectPageVisible;
    private FamilyTypeface? _selectedTypeface;
    private bool _isUnderlineSelected;
    private bool _isBaselineSelected;
    private bool _isStrikethroughSelected;
    private bool _isOverlineSelected;
    private int _selectedTabIndex;
    private TextDecorationCollection? _selectedTextDecorations;

    public FontChooserViewModel()
    {
        EffectViewModel = new EffectChooserViewModel();
        // Both tabs start visible; from then on the guards in the two setters keep at least one of
        // them visible.
        IsEffectPageVisible = true;
        IsFontPageVisible = true;
    }

    /// <summary>
    /// Ascending order; SanitizeFontSize relies on First being the smallest size and Last the
    /// largest.
    /// </summary>
    public static IEnumerable<int> AvailableSizes = new[]
    {
        8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72
    };

    /// <summary>
    /// Example: 13.7 truncates to 13, which is not listed, so it steps down to 12. Likewise 30
    /// steps down to 28, 5 clamps up to 8, and 100 clamps down to 72.
    /// </summary>
    public static double SanitizeFontSize(double currentSize)
    {
        var lowest = AvailableSizes.First();
        if (DoubleUtil.LessThanOrEqual(currentSize, lowest))
        {
            return lowest;
        }

        if (DoubleUtil.GreaterThanOrEqual(currentSize, AvailableSizes.Last()))
        {
            return AvailableSizes.Last();
        }

        var sanitized = (int) currentSize;
        // Terminates because sanitized only decreases while it is above the lowest size, 8.
        while (sanitized > lowest && !AvailableSizes.Contains(sanitized))
        {
            sanitized--;
        }

        return sanitized;
    }

    /// <summary>
    /// Gets or sets the filter text.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set => SetProperty(ref _filterText, value);
    }

    /// <summary>
    /// Gets or sets the size of the selected font.
    /// </summary>
    public int SelectedFontSize
    {
        get => _selectedFontSize;
        set => SetProperty(ref _selectedFontSize, value);
    }
    
    /// <summary>
    /// Gets or sets the selected font family.
    /// </summary>
    public FontFamilyExtended SelectedFontFamily
    {
        get => _selectedFontFamily;
        set => SetProperty(ref _selectedFontFamily, value);
    }

    public EffectChooserViewModel EffectViewModel { get; }

    public bool IsFontPageVisible
    {
        get => _isFontPageVisible;
        set
        {
            // A request to hide this page is dropped while the effect page is already hidden, so
            // both tabs are never hidden at once. Hiding this page switches to tab index 1.
            if (value || IsEffectPageVisible)
            {
                SetProperty(ref _isFontPageVisible, value);

                if (!value)
                {
                    SelectedTabIndex = 1;
                }
            }
        }
    }

    public bool IsEffectPageVisible
    {
        get => _isEffectPageVisible;
        set
        {
            // Mirror of IsFontPageVisible: hiding is refused while the font page is hidden, and
            // hiding switches to tab 0.
            if (value || IsFontPageVisible)
            {
                SetProperty(ref _isEffectPageVisible, value);

                if (!value)
                {
                    SelectedTabIndex = 0;
                }
            }
        }
    }
    
    public string FontPageHeader
    {
        get => _fontPageHeader;
        set => SetProperty(ref _fontPageHeader, value);
    }

    public string EffectPageHeader
    {
        get => _effectPageHeader;
        set => SetProperty(ref _effectPageHeader, value);
    }

    public FamilyTypeface? SelectedTypeface
    {
        get => _selectedTypeface; 
        set => SetProperty(ref _selectedTypeface, value);
    }

    public string? SelectedFontFamilyString
    {
        // Returns null when no family is selected.
        get => SelectedFontFamily?.Source;

        // Setter is for mapping to result type; no UI binding.
        set => SelectedFontFamily = new FontFamilyExtended(value);
    }

    public void SetSelectedFamilyTypeface(FontStretch fontStretch,
        FontStyle fontStyle,
        FontWeight fontWeight)
    {
        // Replaces the typeface as a whole. The three string properties below are computed from it
        // on every read.
        SelectedTypeface = new FamilyTypeface
        {
            Style = fontStyle,
            Weight = fontWeight,
            Stretch = fontStretch
        };
    }

    /// <summary>
    /// With no typeface, each converter formats the default value of its type instead of returning
    /// null.
    /// </summary>
    public string? SelectedFontStretchString => 
        new FontStretchConverter().ConvertToString(SelectedTypeface?.Stretch ?? default);

    public string? SelectedFontStyleString => 
        new FontStyleConverter().ConvertToString(SelectedTypeface?.Style ?? default);

    public string? SelectedFontWeightString =>
        new FontWeightConverter().ConvertToString(SelectedTypeface?.Weight ?? default);

    public bool IsUnderlineSelected
    {
        get => _isUnderlineSelected;
        set
        {
            if (SetProperty(ref _isUnderlineSelected, value))
            {
                // Each flag also raises a change for SelectedTextDecorations, because that
                // property is computed from the four flags.
                OnPropertyChanged(nameof(SelectedTextDecorations));
            }
        }
    }

    public bool IsBaselineSelected
    {
        get => _isBaselineSelected;
        set
        {
            if (SetProperty(ref _isBaselineSelected, value))
            {
                OnPropertyChanged(nameof(SelectedTextDecorations));
            }
        }
    }

    public bool IsStrikethroughSelected
    {
        get => _isStrikethroughSelected;
        set
        {
            if (SetProperty(ref _isStrikethroughSelected, value))
            {
                OnPropertyChanged(nameof(SelectedTextDecorations));
            }
        }
    }

    public bool IsOverlineSelected
    {
        get => _isOverlineSelected;
        set
        {
            if (SetProperty(ref _isOverlineSelected, value))
            {
                OnPropertyChanged(nameof(SelectedTextDecorations));
            }
        }
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public TextDecorationCollection? SelectedTextDecorations
    {
        get
        {
            // A new collection is built on every read, or null is returned when no flag is set;
            // the field only holds the last result.
            if (IsUnderlineSelected || IsBaselineSelected || IsStrikethroughSelected || IsOverlineSelected)
            {
                TextDecorationCollection result = new();
                if (IsUnderlineSelected) result.Add(TextDecorations.Underline);
                if (IsBaselineSelected) result.Add(TextDecorations.Baseline);
                if (IsStrikethroughSelected) result.Add(TextDecorations.Strikethrough);
                if (IsOverlineSelected) result.Add(TextDecorations.OverLine);
                _selectedTextDecorations = result;
            }
            else
            {
                _selectedTextDecorations = null;
            }

            return _selectedTextDecorations;
        }
        set
        {
            // Null or empty input clears all four flags. Each flag assignment raises its own
            // notifications, so a single set can announce up to four changes of
            // SelectedTextDecorations.
            var isUnderlineSelected = false;
            var isBaselineSelected = false;
            var isStrikethroughSelected = false;
            var isOverlineSelected = false;
            if (value is not null)
            {
                foreach (var decoration in value)
                {
                    switch (decoration.Location)
                    {
                        case TextDecorationLocation.Underline: isUnderlineSelected = true; break;
                        case TextDecorationLocation.Baseline: isBaselineSelected = true; break;
                        case TextDecorationLocation.Strikethrough: isStrikethroughSelected = true; break;
                        case TextDecorationLocation.OverLine: isOverlineSelected = true; break;
                        default: continue;
                    }
                }
            }

            IsUnderlineSelected = isUnderlineSelected;
            IsBaselineSelected = isBaselineSelected;
            IsStrikethroughSelected = isStrikethroughSelected;
            IsOverlineSelected = isOverlineSelected;
        }
    }

    public string? SelectedTextDecorationsString
    {
        // Example: underline and strikethrough selected gives "Underline,Strikethrough", in the
        // fixed order the getter adds them.
        get => SelectedTextDecorations is null
            ? null
            : string.Join(",", SelectedTextDecorations.Select(static x => x.Location.ToString()));
    }
}
