using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// Combines text size behavior over selected items, as one value plus a flag for whether all items
/// agree.
/// </summary>
public class SizeBehaviorAggregate : BaseAggregator
{
    /// <summary>All have the same option selection</summary>
    public bool AllSelectedHaveEqualValue { get; private set; }

    /// <summary>All have the same behavior or the option selection is invalid</summary>
    private TextSizeBehavior _sizeBehavior;

    /// <summary>Get or set our behavior value. Setting the same value stops additional signalling. Always sets option selection to only option.</summary>
    public TextSizeBehavior SizeBehavior
    {
        get
        {
            return _sizeBehavior;
        }
        set
        {
            // Skip if already set
            if (_sizeBehavior != value || !AllSelectedHaveEqualValue)
            {
                AllSelectedHaveEqualValue = true;
                _sizeBehavior = value;
                PartChanged();
            }
        }
    }

    public SizeBehaviorAggregate(TextSizeBehavior beh = TextSizeBehavior.Wrap, bool allSelectedHaveEqual = true)
    {
        _sizeBehavior = beh;
        AllSelectedHaveEqualValue = allSelectedHaveEqual;
    }

    /// <summary>
    /// Take values from the source item
    /// <param name="newValue"/>
    /// </summary>
    public override void Update(IPropertyAggregator newValue)
    {
        if (newValue is SizeBehaviorAggregate newSizeBehaviorInfo)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            // Only update when changed
            if (AllSelectedHaveEqualValue != newSizeBehaviorInfo.AllSelectedHaveEqualValue ||
                (AllSelectedHaveEqualValue && _sizeBehavior != newSizeBehaviorInfo._sizeBehavior))
            {
                AllSelectedHaveEqualValue = newSizeBehaviorInfo.AllSelectedHaveEqualValue;
                _sizeBehavior = newSizeBehaviorInfo._sizeBehavior;
                ChangeView = true;
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }
    }

    /// <summary>
    /// Combine two model aggregators if they are the same
    /// <param name="combineObject"/>
    /// </summary>
    public override void Aggregate(IPropertyAggregator combineObject)
    {
        UpdatingFromSourceSoNoSignalViewChange = true;
        if (combineObject is SizeBehaviorAggregate newSizeBehaviorInfo)
        {
            // Only update when changed
            if (AllSelectedHaveEqualValue != newSizeBehaviorInfo.AllSelectedHaveEqualValue ||
                (AllSelectedHaveEqualValue && _sizeBehavior != newSizeBehaviorInfo._sizeBehavior))
            {
                // Only the flag is merged. The stored behavior stays as this instance's, which
                // means nothing while mixed.
                AllSelectedHaveEqualValue = AllSelectedHaveEqualValue && newSizeBehaviorInfo.AllSelectedHaveEqualValue && _sizeBehavior == newSizeBehaviorInfo._sizeBehavior;
                ChangeView = true;
            }
        }
        UpdatingFromSourceSoNoSignalViewChange = false;
    }

    /// <summary>
    /// Take the control data and reevaluate the behavior
    /// </summary>
    /// <param name="controlSizeBehavior"></param>
    public TextSizeBehavior JoinForControl(TextSizeBehavior controlSizeBehavior)
    {
        // If not all the same then section is not actionable
        if (!AllSelectedHaveEqualValue)
        {
            // A mixed selection leaves each control's own behavior unchanged.
            return controlSizeBehavior;
        }
        return _sizeBehavior;
    }
}
