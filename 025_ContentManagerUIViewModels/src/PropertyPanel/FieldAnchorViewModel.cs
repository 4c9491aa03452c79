using ContentManager.DataModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.ViewModels.LiveData;

namespace ContentManager.UI.ViewModels.PropertyPanel;

/// <summary>
/// Binds the four anchor checkboxes to a FieldAnchorAggregator. Clearing an edge sets the opposite
/// edge when it is unset, so a direction never ends up with neither edge anchored.
/// </summary>
public class FieldAnchorViewModel : BasePropertyViewModel, IPropertyDependentViewModel
{
    private bool _topAnchorSelected = false; // True if top anchor is selected
    private bool _topAnchorAllEqual = true;  // All selected have the same top anchor (User select value)
    private bool _topAnchorEnabled = true;   // If false, the top anchor should always be unchecked, as it can not be set.
    private bool _bottomAnchorSelected = false; // True if bottom anchor is selected
    private bool _bottomAnchorAllEqual = true;  // All selected have the same bottom anchor (User select value)
    private bool _bottomAnchorEnabled = true;   // If false, the bottom anchor should always be unchecked, as it can not be set.
    private bool _leftAnchorSelected = false;   // True if left anchor is selected
    private bool _leftAnchorAllEqual = true;    // All selected have the same left anchor (User select value)
    private bool _rightAnchorSelected = false;  // True if right anchor is selected
    private bool _rightAnchorAllEqual = true;   // All selected have the same right anchor (User select value)

    protected override IPropertyAggregator CreateNewAggregator()
    {
        return new FieldAnchorAggregator();
    }

    /// <summary>
    /// otherField is the backing field of the opposite edge. It is raised through SetProperty so
    /// its checkbox refreshes, and its bit is sent in the same ChangeAnchorValue call as the clear.
    /// </summary>
    private void SetAnchor(AnchorStyles current, bool setTrue, AnchorStyles oppositeAnchor, string propertyName, ref bool otherField)
    {
        AnchorStyles setAnchorTrue, clearAnchor;
        if (setTrue)
        {
            setAnchorTrue = current;
            clearAnchor   = AnchorStyles.None;
        }
        else
        {
            clearAnchor = current;
            // Example: with Top set and Bottom unset, unchecking Top sends set=Bottom and
            // clear=Top, and BottomAnchorSelected turns true.
            if (otherField == false)
            {
                setAnchorTrue = oppositeAnchor;
                SetProperty(ref otherField, true, propertyName);  // Change variable holding the opposite edge as well
            }
            else
                setAnchorTrue = AnchorStyles.None;

        }
        ChangeAnchorValue(setAnchorTrue, clearAnchor);

    }

    #region Top, bottom, left and right anchor selects
        
    /// <summary>
    /// True when top anchor style is selected
    /// </summary>
    public bool TopAnchorSelected
    {
        get => _topAnchorSelected;
        set
        {
            // The field changes before SetAnchor runs, and SetAnchor runs even when the value did
            // not change, so setting the same value again still pushes anchors to the aggregator.
            SetProperty(ref _topAnchorSelected, value);
            // If we set this to true we set top, else we clear top and set bottom when it is not set
            SetAnchor(AnchorStyles.Top, value, AnchorStyles.Bottom, nameof(BottomAnchorSelected), ref _bottomAnchorSelected);
        }
    }

    /// <summary>
    /// True if all selected have the same top anchor
    /// </summary>
    public bool TopAnchorEqual
    {
        get => _topAnchorAllEqual;
        set => SetProperty(ref _topAnchorAllEqual, value);
    }

    /// <summary>
    /// True if the top anchor can be set. 
    /// When the size behavior is fixed to layout we can only anchor one edge pr. direction.
    /// Thus fixed to layout = top and bottom anchor can not be set.
    /// </summary>
    public bool TopAnchorEnabled
    {
        get => _topAnchorEnabled;
        set => SetProperty(ref _topAnchorEnabled, value);
    }

    /// <summary>
    /// True when bottom anchor style is selected
    /// </summary>
    public bool BottomAnchorSelected
    {
        get => _bottomAnchorSelected;
        set
        {
            SetProperty(ref _bottomAnchorSelected, value);
            // If we set this to true we set bottom, else we clear bottom and set top when it is not set
            SetAnchor(AnchorStyles.Bottom, value, AnchorStyles.Top, nameof(TopAnchorSelected), ref _topAnchorSelected);
        }
    }

    /// <summary>
    /// True if all selected have the same bottom anchor
    /// </summary>
    public bool BottomAnchorEqual
    {
        get => _bottomAnchorAllEqual;
        set => SetProperty(ref _bottomAnchorAllEqual, value);
    }

    /// <summary>
    /// True if the bottom anchor can be set. 
    /// When the size behavior is fixed to layout we can only anchor one edge pr. direction.
    /// Thus fixed to layout = top and bottom anchor can not be set.
    /// </summary>
    public bool BottomAnchorEnabled
    {
        get => _bottomAnchorEnabled;
        set => SetProperty(ref _bottomAnchorEnabled, value);
    }

    /// <summary>
    /// True when left anchor style is selected
    /// </summary>
    public bool LeftAnchorSelected
    {
        get => _leftAnchorSelected;
        set
        {
            SetProperty(ref _leftAnchorSelected, value);
            // If we set this to true we set left, else we clear left and set right when it is not set
            SetAnchor(AnchorStyles.Left, value, AnchorStyles.Right, nameof(RightAnchorSelected), ref _rightAnchorSelected);

        }
    }

    /// <summary>
    /// True if all selected have the same left anchor
    /// </summary>
    public bool LeftAnchorEqual
    {
        get => _leftAnchorAllEqual;
        set => SetProperty(ref _leftAnchorAllEqual, value);
    }

    /// <summary>
    /// True when right anchor style is selected
    /// </summary>
    public bool RightAnchorSelected
    {
        get => _rightAnchorSelected;
        set
        {
            SetProperty(ref _rightAnchorSelected, value);
            // If we set this to true we set right, else we clear right and set left when it is not set
            SetAnchor(AnchorStyles.Right, value, AnchorStyles.Left, nameof(LeftAnchorSelected), ref _leftAnchorSelected);

        }
    }

    /// <summary>
    /// True if all selected have the same right anchor
    /// </summary>
    public bool RightAnchorEqual
    {
        get => _rightAnchorAllEqual;
        set => SetProperty(ref _rightAnchorAllEqual, value);
    }
    #endregion

    #region Change Methods
    private void ChangeAnchorValue(AnchorStyles flagsSetTrue, AnchorStyles flagsCleared)
    {
        if (PropertyAggregator is FieldAnchorAggregator aggregator)
        {
            aggregator.ChangeAnchors(flagsSetTrue, flagsCleared);
            // Refreshes all four equal flags, since an edit marks the edited edges as agreed by
            // all selected.
            ChangeSameIndicator();
        }
    }
    
    private void ChangeSizeBehaviorValue(TextSizeBehavior sizeBehavior)
    {
        if (PropertyAggregator is FieldAnchorAggregator aggregator)
        {
            aggregator.ChangeSizeBehavior(sizeBehavior);
        }
    }
    
    private void ChangeSameIndicator()
    {
        if (PropertyAggregator is FieldAnchorAggregator aggregator)
        {
            TopAnchorEqual    = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Top);
            BottomAnchorEqual = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Bottom);
            LeftAnchorEqual   = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Left);
            RightAnchorEqual  = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Right);
        }
    }
    #endregion

    protected override void UpdateView()
    {
        if (PropertyAggregator is FieldAnchorAggregator aggregator)
        {
            bool topEqual    = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Top);
            bool bottomEqual = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Bottom);
            bool leftEqual   = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Left);
            bool rightEqual  = aggregator.IsIndividualAnchorAllSame(AnchorStyles.Right);

            // A checkbox shows checked only when its edge is equal across the selection. Mixed
            // edges show unchecked, and the Equal flag tells the view they are mixed.
            bool topSelect    = topEqual && aggregator.IsAnchorSet(AnchorStyles.Top);
            bool bottomSelect = bottomEqual && aggregator.IsAnchorSet(AnchorStyles.Bottom);
            bool leftSelect   = leftEqual && aggregator.IsAnchorSet(AnchorStyles.Left);
            bool rightSelect  = rightEqual && aggregator.IsAnchorSet(AnchorStyles.Right);

            // Writes the backing fields through SetProperty rather than the setters, so refreshing
            // the view does not push anchor changes back into the aggregator.
            SetProperty(ref _topAnchorSelected, topSelect);
            SetProperty(ref _topAnchorAllEqual, topEqual);
            SetProperty(ref _bottomAnchorSelected, bottomSelect);
            SetProperty(ref _bottomAnchorAllEqual, bottomEqual);
            SetProperty(ref _leftAnchorSelected, leftSelect);
            SetProperty(ref _leftAnchorAllEqual, leftEqual);
            SetProperty(ref _rightAnchorSelected, rightSelect);
            SetProperty(ref _rightAnchorAllEqual, rightEqual);
            
            // Runs after the anchor fields are loaded so that the size-behavior rule below can
            // clear top and bottom on the state that was just read.
            UpdateFromDependent("Size Behavior", PropertySpec.GetValue("Size Behavior"));
        }
        base.UpdateView();
    }
    
    public void UpdateFromDependent(string? propertyName, object? propertyValue)
    {
        if ("Size Behavior".Equals(propertyName))
        {
            // Assumes the value for "Size Behavior" is always a SizeBehaviorAggregate. Any other
            // value, or null, throws here.
            SizeBehaviorAggregate aggregate = (SizeBehaviorAggregate)propertyValue!;
            // With mixed size behavior nothing changes, and the enabled flags keep their previous
            // values.
            if (aggregate.AllSelectedHaveEqualValue)
            {
                ChangeSizeBehaviorValue(aggregate.SizeBehavior);

                // FixedToLayout disables both vertical edges. Left and right stay enabled in every
                // case.
                TopAnchorEnabled = BottomAnchorEnabled = aggregate.SizeBehavior != TextSizeBehavior.FixedToLayout;

                if (TopAnchorSelected && TopAnchorEnabled == false)
                {
                    // Clears through the field and ChangeAnchorValue rather than the setter,
                    // because the setter's clear would set the opposite edge, which is also
                    // disabled here.
                    SetProperty(ref _topAnchorSelected, false);
                    ChangeAnchorValue(AnchorStyles.None, AnchorStyles.Top);
                }
                if (BottomAnchorSelected && BottomAnchorEnabled == false)
                {
                    SetProperty(ref _bottomAnchorSelected, false);
                    ChangeAnchorValue(AnchorStyles.None, AnchorStyles.Bottom);
                }
            }
        }
    }
}
