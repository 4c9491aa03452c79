/*
 * Holds the anchor edges shared by the controls selected in a property panel, with one flag per
 * edge telling whether every selected control agrees on that edge, plus the text size behavior.
 * Aggregate folds each further control's aggregator into these flags, Update replaces the whole
 * state from a freshly built aggregator, and JoinForControl writes back into a control's anchors
 * only the edges that are agreed. ChangeAnchors and ChangeSizeBehavior apply edits from the view,
 * and an edited edge counts as agreed afterwards.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.PropertyPanel;

public class FieldAnchorAggregator : BaseAggregator
{
    #region Fields
    private AnchorStyles _anchor; // If the control this aggregator represents have the anchor
    /// <summary>
    /// Each of the four flags is false once the selected controls differ on that edge. While a flag
    /// is false, IsSame ignores the matching bit in _anchor and JoinForControl keeps the control's
    /// own bit.
    /// </summary>
    private bool _allSelectedHaveEqualTop;
    private bool _allSelectedHaveEqualBottom;
    private bool _allSelectedHaveEqualLeft;
    private bool _allSelectedHaveEqualRight;
    /// <summary>
    /// The constructor does not set it, so it starts at the enum's default. ChangeSizeBehavior and
    /// Update set it, and Aggregate leaves it as it is.
    /// </summary>
    private TextSizeBehavior _sizeBehavior;
    #endregion
    #region Construction and Update
    /// <summary>
    /// Constructs a new FieldAnchorAggregator with the given anchor style and indicators telling if all selected align.
    /// </summary>
    public FieldAnchorAggregator(AnchorStyles controlAnchor = AnchorStyles.None, bool equalTop = true, bool equalBottom = true, bool equalLeft = true, bool equalRight = true)
    {
        _anchor = controlAnchor;
        _allSelectedHaveEqualTop = equalTop;
        _allSelectedHaveEqualBottom = equalBottom;
        _allSelectedHaveEqualLeft = equalLeft;
        _allSelectedHaveEqualRight = equalRight;
    }

    /// <summary>
    /// Only another FieldAnchorAggregator is taken; any other type is ignored. When IsSame finds a
    /// difference, every field is copied and ChangeView is raised; otherwise nothing changes.
    /// </summary>
    public override void Update(IPropertyAggregator newValue)
    {
        if (newValue is FieldAnchorAggregator other)
        {
            // The flag stays raised for the whole comparison and copy and is lowered afterwards,
            // even when nothing differed.
            UpdatingFromSourceSoNoSignalViewChange = true;
            if (IsSame(other) == false)
            {
                _allSelectedHaveEqualTop   = other._allSelectedHaveEqualTop;
                _allSelectedHaveEqualBottom = other._allSelectedHaveEqualBottom;
                _allSelectedHaveEqualLeft  = other._allSelectedHaveEqualLeft;
                _allSelectedHaveEqualRight = other._allSelectedHaveEqualRight;
                _anchor = other._anchor;
                _sizeBehavior = other._sizeBehavior;
                ChangeView = true;
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }
    }
        
    /// <summary>
    /// Returns false for null. Two aggregators match when their four equal-flags agree, their size
    /// behaviors agree, and the anchor bit agrees for each edge marked equal. Bits of mixed edges
    /// are not compared, so Top set on one and clear on the other still matches when the top flag
    /// is false.
    /// </summary>
    private bool IsSame(FieldAnchorAggregator? other)
    {
        bool same = false;
        if (other != null)
        {
            same =  _allSelectedHaveEqualTop    == other._allSelectedHaveEqualTop   &&
                    _allSelectedHaveEqualBottom == other._allSelectedHaveEqualBottom&&
                    _allSelectedHaveEqualLeft   == other._allSelectedHaveEqualLeft  &&
                    _allSelectedHaveEqualRight  == other._allSelectedHaveEqualRight &&
                    (_allSelectedHaveEqualTop    == false || (( _anchor        & AnchorStyles.Top)    != 0) == (( other._anchor & AnchorStyles.Top)    != 0)) &&
                    (_allSelectedHaveEqualBottom == false || (( _anchor        & AnchorStyles.Bottom) != 0) == (( other._anchor & AnchorStyles.Bottom) != 0)) &&
                    (_allSelectedHaveEqualLeft   == false || (( _anchor        & AnchorStyles.Left)   != 0) == (( other._anchor & AnchorStyles.Left)   != 0)) &&
                    (_allSelectedHaveEqualRight  == false || (( _anchor        & AnchorStyles.Right)  != 0) == (( other._anchor & AnchorStyles.Right)  != 0)) &&
                    _sizeBehavior == other._sizeBehavior;
        }
        return same;
    }

    /// <summary>
    /// An edge stays agreed only if both sides already agree on it and carry the same bit. Example:
    /// this has Top|Left and other has Top|Right, with all flags true. Top stays true, Bottom stays
    /// true because neither has it, and Left and Right become false. _anchor itself keeps this
    /// aggregator's bits.
    /// </summary>
    public override void Aggregate(IPropertyAggregator combineObject)
    {
        UpdatingFromSourceSoNoSignalViewChange = true;
        if (combineObject is FieldAnchorAggregator other && IsSame(other) == false)
        {
            _allSelectedHaveEqualTop    = _allSelectedHaveEqualTop    && other._allSelectedHaveEqualTop    && ((_anchor & AnchorStyles.Top)    != 0) == ((other._anchor & AnchorStyles.Top)    != 0);
            _allSelectedHaveEqualBottom = _allSelectedHaveEqualBottom && other._allSelectedHaveEqualBottom && ((_anchor & AnchorStyles.Bottom) != 0) == ((other._anchor & AnchorStyles.Bottom) != 0);
            _allSelectedHaveEqualLeft   = _allSelectedHaveEqualLeft   && other._allSelectedHaveEqualLeft   && ((_anchor & AnchorStyles.Left)   != 0) == ((other._anchor & AnchorStyles.Left)   != 0);
            _allSelectedHaveEqualRight  = _allSelectedHaveEqualRight  && other._allSelectedHaveEqualRight  && ((_anchor & AnchorStyles.Right)  != 0) == ((other._anchor & AnchorStyles.Right)  != 0);
            ChangeView = true;
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /// <summary>
    /// Builds a control's new anchors edge by edge: agreed edges take the bit from _anchor, and
    /// mixed edges keep the control's bit. Example: _anchor is Top, top and bottom are agreed, left
    /// and right are mixed, and the control has Left|Bottom. Top comes from _anchor, Bottom is
    /// dropped because _anchor lacks it, and Left is kept from the control, giving Top|Left.
    /// </summary>
    public AnchorStyles JoinForControl(AnchorStyles other)
    {
        return    AnchorStyles.None | 
                    GetJoinFlag(_allSelectedHaveEqualTop   ,other, AnchorStyles.Top)    | 
                    GetJoinFlag(_allSelectedHaveEqualBottom,other, AnchorStyles.Bottom) | 
                    GetJoinFlag(_allSelectedHaveEqualLeft  ,other, AnchorStyles.Left)   | 
                    GetJoinFlag(_allSelectedHaveEqualRight ,other, AnchorStyles.Right) ;
    }
    
    private AnchorStyles GetJoinFlag(bool allSelected, AnchorStyles original, AnchorStyles flag)
    {
        if (((allSelected ? _anchor : original) & flag) == 0)
            return AnchorStyles.None;
        return flag;
    }

    /// <summary>
    /// Each mask leaves either the single edge or None, and None matches no case in
    /// ChangeIndividualAnchor, so only the listed edges change. Sets run before clears, so an edge
    /// present in both masks ends up cleared. PartChanged is called once, after all eight steps.
    /// </summary>
    public void ChangeAnchors(AnchorStyles flagsSetTrue, AnchorStyles flagsCleared)
    {
        ChangeIndividualAnchor(flagsSetTrue & AnchorStyles.Top   , true);
        ChangeIndividualAnchor(flagsSetTrue & AnchorStyles.Bottom, true);
        ChangeIndividualAnchor(flagsSetTrue & AnchorStyles.Left  , true);
        ChangeIndividualAnchor(flagsSetTrue & AnchorStyles.Right , true);
        ChangeIndividualAnchor(flagsCleared & AnchorStyles.Top   , false);
        ChangeIndividualAnchor(flagsCleared & AnchorStyles.Bottom, false);
        ChangeIndividualAnchor(flagsCleared & AnchorStyles.Left  , false);
        ChangeIndividualAnchor(flagsCleared & AnchorStyles.Right , false);
        PartChanged();
    }
    
    private void ChangeIndividualAnchor(AnchorStyles flag, bool set)
    {
        switch (flag)
        {
            case AnchorStyles.Top    : ChangeIndividualAnchor(AnchorStyles.Top   , set, out _allSelectedHaveEqualTop);    break;
            case AnchorStyles.Bottom : ChangeIndividualAnchor(AnchorStyles.Bottom, set, out _allSelectedHaveEqualBottom); break;
            case AnchorStyles.Left   : ChangeIndividualAnchor(AnchorStyles.Left  , set, out _allSelectedHaveEqualLeft);   break;
            case AnchorStyles.Right  : ChangeIndividualAnchor(AnchorStyles.Right , set, out _allSelectedHaveEqualRight);  break;
        }
    }

    public bool IsAnchorSet(AnchorStyles flag)
    {
        return (_anchor & flag) != 0;
    }
    
    public bool IsIndividualAnchorAllSame(AnchorStyles flag)
    {
        // Combined flags such as Top|Left, and None, fall to the default and report false.
        return flag switch
        {
            AnchorStyles.Top    => _allSelectedHaveEqualTop,
            AnchorStyles.Bottom => _allSelectedHaveEqualBottom,
            AnchorStyles.Left   => _allSelectedHaveEqualLeft,
            AnchorStyles.Right  => _allSelectedHaveEqualRight,
            _                   => false
        };
    }

    private void ChangeIndividualAnchor(AnchorStyles flag, bool set, out bool allSelected)
    {
        // An edge the user has just set or cleared now applies to every selected control, so its
        // equal-flag is forced to true.
        allSelected = true;
        if (set)
        {
            _anchor |= flag;
        }
        else
        {
            _anchor &= ~flag;
        }
    }

    /// <summary>
    /// Only stores the value; IsSame compares it and Update copies it.
    /// </summary>
    public void ChangeSizeBehavior(TextSizeBehavior sizeBehavior)
    {
        _sizeBehavior = sizeBehavior;
    }
    #endregion
}
