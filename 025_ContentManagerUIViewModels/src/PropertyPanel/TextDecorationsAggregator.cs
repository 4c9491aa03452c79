/*
 * Combines four WPF text decoration flags (underline, baseline, strikethrough, overline) across a
 * multi-selection. For each flag it keeps a value and an AllSelectedIs flag that says whether
 * every selected item agrees. Aggregate folds in another item by AND-ing agreement.
 * Update(IPropertyAggregator) copies another aggregator's whole state when anything differs, and
 * Update(string) loads the flags from decoration text. JoinForControl merges back: agreed flags
 * come from the aggregator, the rest keep the item's own decoration, and the result is a
 * comma-separated list of decoration location names.
 */
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using System.Linq;
using System.Windows;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class TextDecorationsAggregator: BaseAggregator
{
    bool _isUnderlined;
    bool _isBaseline;
    bool _isStrikeThrough;
    bool _isOverline;

    /// <summary>
    /// Each setter stores the value, marks the flag as agreed across the whole selection, since the
    /// user picked one value for all, and then calls PartChanged.
    /// </summary>
    public bool IsUnderlined 
    { 
        get { return _isUnderlined; }
        set 
        { 
            _isUnderlined = value;
            AllSelectedIsUnderlined = true;
            PartChanged(); 
        } 
    }

    public bool IsBaseline 
    {
        get { return _isBaseline; }
        set
        {
            _isBaseline = value;
            AllSelectedIsBaseline = true;
            PartChanged();
        }
    }

    public bool IsStrikeThrough 
    { 
        get { return _isStrikeThrough; }
        set
        {
            _isStrikeThrough = value;
            AllSelectedIsStrikeThrough = true;
            PartChanged();
        }
    }
    public bool IsOverline 
    {
        get { return _isOverline; }
        set
        {
            _isOverline = value;
            AllSelectedIsOverline = true;
            PartChanged();
        }
    }

    /// <summary>
    /// Agreement starts as true, so the first Aggregate decides it only from the compared values.
    /// </summary>
    public bool AllSelectedIsUnderlined { get; private set; } = true;
    public bool AllSelectedIsBaseline { get; private set; } = true;
    public bool AllSelectedIsStrikeThrough { get; private set; } = true;
    public bool AllSelectedIsOverline { get; private set; } = true;


    /// <summary>
    /// The default state has no decorations, with all four flags agreed.
    /// </summary>
    public TextDecorationsAggregator():
        this(false, false, false, false)
    {
    }

    private TextDecorationsAggregator(bool underline, bool baseline, bool strikeThrough, bool overLine, 
        bool underlineAllSelected = true, bool baselineAllSelected = true, bool strikeThroughAllSelected = true, bool overLineAllSelected = true)
    {
        SetDecorators(underline, baseline, strikeThrough, overLine, underlineAllSelected, baselineAllSelected, strikeThroughAllSelected, overLineAllSelected);
    }

    /// <summary>
    /// Writes the fields directly and bypasses the property setters, so PartChanged is not called.
    /// Omitted agreement flags default to true.
    /// </summary>
    private void SetDecorators(bool underline, bool baseline, bool strikeThrough, bool overLine, 
        bool underlineAllSelected = true, bool baselineAllSelected = true, bool strikeThroughAllSelected = true, bool overLineAllSelected = true)
    {
        _isUnderlined = underline;
        AllSelectedIsUnderlined = underlineAllSelected;
        _isBaseline
            = baseline;
        AllSelectedIsBaseline = baselineAllSelected;
        AllSelectedIsStrikeThrough = strikeThroughAllSelected;
        _isStrikeThrough = strikeThrough;
        _isOverline = overLine;
        AllSelectedIsOverline = overLineAllSelected;
    }

    /// <summary>
    /// Compares all eight values. Update uses it to skip identical input.
    /// </summary>
    private bool IsSame(TextDecorationsAggregator agg)
    {
        return _isUnderlined == agg.IsUnderlined
            && AllSelectedIsUnderlined == agg.AllSelectedIsUnderlined
            && _isBaseline == agg.IsBaseline
            && AllSelectedIsBaseline == agg.AllSelectedIsBaseline
            && AllSelectedIsStrikeThrough == agg.AllSelectedIsStrikeThrough
            && _isStrikeThrough == agg.IsStrikeThrough
            && _isOverline == agg.IsOverline
            && AllSelectedIsOverline == agg.AllSelectedIsOverline
        ;
    }

    /// <inheritdoc />
    public override void Update(IPropertyAggregator newValue)
    {
        if(newValue is TextDecorationsAggregator otherAggregator)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            // ChangeView is set only when some value differed, so an identical update leaves the
            // view flag untouched.
            if(! IsSame(otherAggregator))
            {
                _isUnderlined = otherAggregator.IsUnderlined;
                AllSelectedIsUnderlined = otherAggregator.AllSelectedIsUnderlined;
                _isBaseline
                    = otherAggregator.IsBaseline;
                AllSelectedIsBaseline = otherAggregator.AllSelectedIsBaseline;
                _isStrikeThrough = otherAggregator.IsStrikeThrough;
                AllSelectedIsStrikeThrough = otherAggregator.AllSelectedIsStrikeThrough;
                _isOverline = otherAggregator.IsOverline;
                AllSelectedIsOverline = otherAggregator.AllSelectedIsOverline;
                ChangeView = true;
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }
    }

    /// <inheritdoc />
    public override void Aggregate(IPropertyAggregator combineObject)
    {
        if(combineObject is TextDecorationsAggregator otherAggregator)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;

            // Agreement holds only if both sides agreed and their values match. For example,
            // underline true here and false in the other item gives false. The value fields
            // themselves are never overwritten here, so they keep this aggregator's values.
            AllSelectedIsUnderlined = 
                AllSelectedIsUnderlined 
                && otherAggregator.AllSelectedIsUnderlined 
                && _isUnderlined == otherAggregator.IsUnderlined
            ;

            AllSelectedIsBaseline = 
                AllSelectedIsBaseline 
                && otherAggregator.AllSelectedIsBaseline 
                && _isBaseline == otherAggregator.IsBaseline 
            ;
            AllSelectedIsStrikeThrough = 
                AllSelectedIsStrikeThrough 
                && otherAggregator.AllSelectedIsStrikeThrough 
                && _isStrikeThrough == otherAggregator._isStrikeThrough
            ;
            AllSelectedIsOverline =
                AllSelectedIsOverline
                && otherAggregator.AllSelectedIsOverline
                && _isOverline == otherAggregator.IsOverline
            ;

            // Unlike Update, aggregation always sets ChangeView, even if no flag changed.
            ChangeView = true;
            UpdatingFromSourceSoNoSignalViewChange = false;
        }
    }

    /// <summary>
    /// Updates the checkbox controls from the incoming text decoration.
    /// </summary>
    /// <param name="wpfDecorations"></param>
    public void Update(string wpfDecorations)
    {
        // SetDecorators is called without agreement arguments, so all four flags are reset to
        // agreed.
        GetDecorators(FontUtil.TextDecorationsFromText(wpfDecorations), out bool underline, out bool baseline, out bool strikeThrough, out bool overline);
        SetDecorators(underline, baseline, strikeThrough, overline);
    }

    /// <summary>
    /// Parses the incoming string into the text decoration object it represents.
    /// </summary>
    /// <param name="wpfDecorations"></param>
    /// <returns></returns>
    public string JoinForControl(string wpfDecorations)
    {
        // For example, underline is agreed as true, baseline and overline are agreed as false, and
        // strikethrough is mixed. If the item text holds Strikethrough, the result is
        // "Underline,Strikethrough".
        GetDecorators(FontUtil.TextDecorationsFromText(wpfDecorations), out bool underline, out bool baseline, out bool strikeThrough, out bool overline);
        return CreateTextDecorationsString(
            CreateCollection(
                AllSelectedIsUnderlined ? IsUnderlined : underline,
                AllSelectedIsBaseline ? IsBaseline : baseline,
                AllSelectedIsStrikeThrough ? IsStrikeThrough : strikeThrough,
                AllSelectedIsOverline ? IsOverline : overline
            )
        );
    }

    private static void GetDecorators(TextDecorationCollection decorations, out bool underline, out bool baseline, out bool strikeThrough, out bool overline)
    {
        underline = false;
        baseline = false;
        strikeThrough = false;
        overline = false;

        // A null collection leaves all four outputs false.
        if(decorations != null)
        {
            foreach(TextDecoration decor in decorations)
            {
                switch(decor.Location)
                {
                    case TextDecorationLocation.Baseline:
                        baseline = true;
                        break;
                    case TextDecorationLocation.OverLine:
                        overline = true;
                        break;
                    case TextDecorationLocation.Strikethrough:
                        strikeThrough = true;
                        break;
                    case TextDecorationLocation.Underline:
                        underline = true;
                        break;
                }
            }
        }
    }

    private static TextDecorationCollection CreateCollection(bool underline, bool baseline, bool strikeThrough, bool overLine)
    {
        // With no flag set, this returns null rather than an empty collection, and
        // CreateTextDecorationsString then returns a null string.
        if(underline || baseline || strikeThrough || overLine)
        {
            var returnValue = new TextDecorationCollection();
            if(underline)
            {
                returnValue.Add(TextDecorations.Underline);
            }
            if(baseline)
            {
                returnValue.Add(TextDecorations.Baseline);
            }
            if(strikeThrough)
            {
                returnValue.Add(TextDecorations.Strikethrough);
            }
            if(overLine)
            {
                returnValue.Add(TextDecorations.OverLine);
            }

            return returnValue;
        }

        return null;
    }

    private static string CreateTextDecorationsString(TextDecorationCollection decorations)
    {
        // Names are TextDecorationLocation enum names, in the order CreateCollection added them:
        // underline, baseline, strikethrough, overline.
        return decorations is not null
            ? string.Join(",", decorations.Select(x => x.Location.ToString()))
            : null
        ;
    }
}
