using System;
using System.Linq;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the viewModel between control and delegator to 
    /// transport a nullable double value while maintaining awareness
    /// of equality across multiple selections.
    /// </summary>
    public class DoubleNullableAggregator : BaseAggregator
    {
        private double? _viewValue;

        /// <summary>
        /// Transformation of displayed information to double.
        /// </summary>
        /// <remarks>
        /// Only a single value is required by this type.  Subclasses may provide
        /// additional properties that leverage this base type and applying the
        /// additional logic required by that property.
        /// Additional details may be applied to the bounds as well, setMinMax.
        /// </remarks>
        public double? ViewValue
        {
            get => _viewValue;
            set
            {
                // A user entry while the selection is mixed always counts as a change, even if it
                // equals the old value.
                var doIt = AllSelectedHaveEqualValue == false;
                if (!doIt)
                {
                    if (_viewValue == null)
                    {
                        // null to null is no change, and null to a number is.
                        doIt = !(value == null);
                    }
                    else
                    {
                        doIt = !_viewValue.Equals(value); // we know no longer null
                    }
                }
                // Any user entry applies to every selected element, so the mixed state ends.
                AllSelectedHaveEqualValue = true; // must have been true for the comparison above, so now uncovered.
                _viewValue = value;
                if (doIt)
                {
                    PartChanged();
                }
            }
        }

        /// <summary>
        /// This property is set to support the use case where opacity would 
        /// be zero but only part way through multiple selections.
        /// </summary>
        public bool AllSelectedHaveEqualValue { get; private set; }

        /// <summary>
        /// Initializes the overloaded instance.
        /// </summary>
        /// <param name="val">current value</param>
        /// <param name="allSelectedAreEqual">true if there is only one element selected, false when stale value</param>
        public DoubleNullableAggregator(double? val=null, bool allSelectedAreEqual = true)
        {
            _viewValue = val;
            AllSelectedHaveEqualValue = allSelectedAreEqual;
        }
        
        /// <summary>
        /// Overridden - pass values from object interacting with aggregator.
        /// </summary>
        /// <param name="newValue">such as another DoubleNullableAggregator</param>
        public override void Update(IPropertyAggregator newValue)
        {
            // Raised changes come from the source, so ChangeView refreshes the view without
            // pushing back to the model.
            UpdatingFromSourceSoNoSignalViewChange = true;
            if (newValue is DoubleNullableAggregator da)
            {
                var changed = !IsSame(da);
                AllSelectedHaveEqualValue = da.AllSelectedHaveEqualValue;
                _viewValue = da._viewValue;
                if (changed)
                {
                    ChangeView = true;
                }
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }

        /// <summary>
        /// apply an explicit update to the double values and whether they are all equal.
        /// </summary>
        /// <param name="otherVal">double or not, check value</param>
        /// <param name="otherAllSelectedEqual">true if all selected share the value</param>
        public void Update(double? otherVal, bool otherAllSelectedEqual)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            bool changed = !IsSame(otherVal, otherAllSelectedEqual);
            AllSelectedHaveEqualValue = otherAllSelectedEqual;
            _viewValue = otherVal;
            if (changed)
            {
                ChangeView = true;
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }

        /// <summary>
        /// Overridden - Resolve another object trying to aggregate together with this
        ///  object.
        /// </summary>
        /// <param name="combineObject">such as another DoubleNullableAggregator</param>
        public override void Aggregate(IPropertyAggregator combineObject)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            // Merges another element: a difference in value, in having a value, or in mixed state
            // marks the whole selection as mixed.
            if (combineObject is DoubleNullableAggregator da 
                    && !IsSame(da))
            {
                AllSelectedHaveEqualValue = false;
                ChangeView = true;
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }

        /// <summary>
        ///  Control is the owner of this value.  It must pass it up so we can prevent
        ///  it from equaling the local value when it should not.
        /// </summary>
        /// <param name="ctrlVal">value from control sans local knowledge</param>
        /// <returns>double value</returns>
        public double? JoinForControl(double? ctrlVal)
        {
            //Only the value when all is true
            if (!AllSelectedHaveEqualValue)
            {
                // Under a mixed selection the stored number is stale, so the control's value is
                // returned.
                return ctrlVal;
            }
            return _viewValue;
        }

        private bool IsSame(DoubleNullableAggregator agg)
        {
            return IsSame(agg._viewValue, agg.AllSelectedHaveEqualValue);
        }

        /// <summary>
        /// Returns true for same. Mixed against mixed is equal whatever numbers they hold;
        /// otherwise null matches only null, for example 2.0 and 2.0 are the same, 2.0 and null are
        /// not.
        /// </summary>
        private bool IsSame(double? otherVal, bool otherAllSelectedEqual)
        {
            bool ret = !(AllSelectedHaveEqualValue == otherAllSelectedEqual);
            if (!ret)
            {
                if (AllSelectedHaveEqualValue)
                {
                    if (_viewValue.HasValue != otherVal.HasValue)
                    {
                        ret = true;
                    }
                    else if (_viewValue.HasValue && otherVal.HasValue)
                    {
                        // double.Equals treats NaN as equal to NaN, so a NaN value does not loop
                        // as a change every time.
                        ret = !_viewValue.Value.Equals(otherVal.Value);
                    }
                }
            }
            return !ret;
        }
    }
}
