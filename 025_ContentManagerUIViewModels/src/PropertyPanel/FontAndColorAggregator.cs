using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// Aggregates fonts for panels and texts, where color is used as well
/// </summary>
public class FontAndColorAggregator : BaseAggregator
{
    #region Construction and Update
    /// <summary>
    /// String properties are needed to avoid WPF to do what is called smart updates for controls (when same values, no update)
    /// Once we set a property from the comboboxes the view and viewmodel should be updated for all properties, y setting this to empty,
    /// so that WPF will skip smart update.
    /// </summary>
    private readonly StringAggregator _familyName = new StringAggregator("", true);
    /// <summary>
    /// double? properties defaults to 9pt.
    /// </summary>
    private readonly DoubleNullableAggregator _size = new DoubleNullableAggregator(9d, true);
    /// <summary>
    /// Typeface parts are kept as strings, and JoinForControl applies them only as a group.
    /// </summary>
    private readonly StringAggregator _wpfStretch = new StringAggregator("", true);
    private readonly StringAggregator _wpfStyle = new StringAggregator("", true);
    private readonly StringAggregator _wpfWeight = new StringAggregator("", true);
    private readonly TextDecorationsAggregator _decorations = new();
    private readonly ColorAggregator _color = new();

    /// <summary>
    /// The default has an empty FontInfo and a Transparent colour, with every part marked
    /// all-equal.
    /// </summary>
    public FontAndColorAggregator() : this(new FontInfo(), Color.Transparent)
    { }
    
    public FontAndColorAggregator(FontInfo controlFontInfo, Color color, bool allSelectedFamilyEqual = true, bool allSelectedSizeEqual = true, bool allSelectedStretchEqual = true, bool allSelectedStyleEqual = true, bool allSelectedWeightEqual = true, bool allSelectedAreEqualColor = true)
    {
        _familyName.Update(controlFontInfo.FamilyName, allSelectedFamilyEqual);
        _size.Update(controlFontInfo.SizeInPoints, allSelectedSizeEqual);
        _wpfStretch.Update(controlFontInfo.WpfStretch, allSelectedStretchEqual);
        _wpfStyle.Update(controlFontInfo.WpfStyle, allSelectedStyleEqual);
        _wpfWeight.Update(controlFontInfo.WpfWeight, allSelectedWeightEqual);
        _decorations.Update(controlFontInfo.WpfDecorations);
        _color.Update(color, allSelectedAreEqualColor);
    }

    public override void Update(IPropertyAggregator newValue)
    {
        if (newValue is FontAndColorAggregator other)
        {
            _familyName.Update(other._familyName);
            _size.Update(other._size);
            _wpfStretch.Update(other._wpfStretch);
            _wpfStyle.Update(other._wpfStyle);
            _wpfWeight.Update(other._wpfWeight);
            _decorations.Update(other._decorations);
            _color.Update(other._color);
            ChangeView = true;
        }
    }

    public override void Aggregate(IPropertyAggregator combineObject)
    {
        if (combineObject is FontAndColorAggregator aggregator)
        {
            _familyName.Aggregate(aggregator._familyName);
            _size.Aggregate(aggregator._size);
            _wpfStretch.Aggregate(aggregator._wpfStretch);
            _wpfStyle.Aggregate(aggregator._wpfStyle);
            _wpfWeight.Aggregate(aggregator._wpfWeight);
            _decorations.Aggregate(aggregator._decorations);
            _color.Aggregate(aggregator._color);
            ChangeView = true;
        }
    }

    public FontInfo JoinForControl(FontInfo controlFontInfo)
    {
        // If the size join yields null, the item keeps its own size.
        double sizeInPoints = _size.JoinForControl(controlFontInfo.SizeInPoints) ?? controlFontInfo.SizeInPoints;

        string wpfStretch, wpfStyle, wpfWeight;
        // Stretch, style and weight together make one typeface. If any of them is mixed, all three
        // keep the item's own values so no mixed typeface is created.
        if (WpfStretchEqual && WpfStyleEqual && WpfWeightEqual)
        {
            wpfStretch = _wpfStretch.JoinForControl(controlFontInfo.WpfStretch);
            wpfStyle = _wpfStyle.JoinForControl(controlFontInfo.WpfStyle);
            wpfWeight = _wpfWeight.JoinForControl(controlFontInfo.WpfWeight);
        }
        else
        {
            wpfStretch = controlFontInfo.WpfStretch;
            wpfStyle = controlFontInfo.WpfStyle;
            wpfWeight = controlFontInfo.WpfWeight;
        }
        
        return new FontInfo(_familyName.JoinForControl(controlFontInfo.FamilyName), 
            sizeInPoints, 
            wpfStretch, 
            wpfStyle, 
            wpfWeight, 
            _decorations.JoinForControl(controlFontInfo.WpfDecorations));
    }

    public System.Drawing.Color JoinForControl(Color cr)
    {
        return _color.JoinForControl(cr);
    }
    #endregion

    #region Properties
    /// <summary>
    /// The value of the viewproperty FamilyName used when showing text for this aggregator.
    /// </summary>
    public string FamilyName
    {
        get => _familyName.Text;
        set
        {
            _familyName.Update(value, true);
            PartChanged();
        }
    }

    /// <summary>
    /// The value for the viewproperty WpfStretch used when showing text for this aggregator.
    /// </summary>
    public string WpfStretch => _wpfStretch.Text;

    /// <summary>
    /// The value for the viewproperty WpfStyle used when showing text for this aggregator.
    /// </summary>
    public string WpfStyle => _wpfStyle.Text;

    /// <summary>
    /// The value for the viewproperty WpfWeight used when showing text for this aggregator.
    /// </summary>
    public string WpfWeight => _wpfWeight.Text;

    /// <summary>
    /// The value of the viewproperty PtSize used when showing text for this aggregator.
    /// </summary>
    public int PtSize
    {
        // Shows 8 when there is no size value, though the field starts at 9. The cast truncates,
        // so 10.5 shows as 10.
        get => (int)_size.ViewValue.GetValueOrDefault(8d);
        set
        {
            // Setting from the view marks the size as all-equal, since the one value now applies
            // to every selected item.
            _size.Update(value, true);
            PartChanged();
        }
    }

    /// <summary>
    /// True if all the control font families are the same.
    /// </summary>
    public bool FamilyNameEqual => _familyName.AllSelectedHaveEqualValue;

    /// <summary>
    /// True if all the control stretches are the same.
    /// </summary>
    public bool WpfStretchEqual => _wpfStretch.AllSelectedHaveEqualValue;

    /// <summary>
    /// True if all the control styles are the same.
    /// </summary>
    public bool WpfStyleEqual => _wpfStyle.AllSelectedHaveEqualValue;

    /// <summary>
    /// True if all the control weights are the same.
    /// </summary>
    public bool WpfWeightEqual => _wpfWeight.AllSelectedHaveEqualValue;

    /// <summary>
    /// True if all the control sizes are the same.
    /// </summary>
    public bool PtSizeEqual => _size.AllSelectedHaveEqualValue;
        
    /// <summary>
    /// Updates the Typeface in the aggregator, to be viewed.
    /// </summary>
    /// <param name="stretch">The new stretch</param>
    /// <param name="style">The new style</param>
    /// <param name="weight">The new weight</param>
    public void SetTypeface(string stretch, string style, string weight)
    {
        // All three parts are set at once and marked all-equal, which satisfies the group check in
        // JoinForControl.
        _wpfStretch.Update(stretch, true);
        _wpfStyle.Update(style, true);
        _wpfWeight.Update(weight, true);
        PartChanged();
    }

    public System.Windows.Media.Color ViewMediaColor
    {
        get => _color.ViewMediaColor;
        set
        {
            _color.ViewMediaColor = value;
            PartChanged();
        }
    }
    
    public bool AllSelectedHaveEqualColor => _color.AllSelectedHaveEqualValue;

    public bool IsUnderlineSelected
    {
        get => _decorations.IsUnderlined;
        set
        {
            _decorations.IsUnderlined = value;
            PartChanged();
        }
    }

    public bool IsOverlineSelected
    {
        get => _decorations.IsOverline;
        set
        {
            _decorations.IsOverline = value;
            PartChanged();
        }
    }

    public bool IsBaselineSelected
    {
        get => _decorations.IsBaseline;
        set
        {
            _decorations.IsBaseline = value;
            PartChanged();
        }
    }

    public bool IsStrikeThroughSelected
    {
        get => _decorations.IsStrikeThrough;
        set
        {
            _decorations.IsStrikeThrough = value;
            PartChanged();
        }
    }

    public bool IsUnderlineAllEqual => _decorations.AllSelectedIsUnderlined;

    public bool IsOverlineAllEqual => _decorations.AllSelectedIsOverline;
    public bool IsBaselineAllEqual => _decorations.AllSelectedIsBaseline;
    public bool IsStrikeThroughAllEqual => _decorations.AllSelectedIsStrikeThrough;
    #endregion
}
