using System;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;
using ContentManager.UI.Shared;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    ///   Represents the common base class for all view models that
    ///   support the proerty panel. 
    /// </summary>
    /// <remarks>
    /// This supports both the old and new style models.  When the 
    /// PropertyAggregator is null, only the "PropertyObject" will
    /// be used.
    /// </remarks>
    public abstract class BasePropertyViewModel : MvvmViewModelBase, IPropertyViewModel
    {
        /// <summary>
        /// Called to create the older style property aggregator.
        /// This value is null when using the newer style property object.
        /// </summary>
        protected abstract IPropertyAggregator CreateNewAggregator();

        /// <summary>
        ///   Represents the properties that the object is forwarding 
        ///   for aggregation.
        /// </summary>
        protected IPropertySpecCollection PropertySpec { get; private set; }

        /// <summary>
        /// Hook for get/set value.
        /// </summary>
        protected IValueDelegator ValueDelegator { get; private set; }

        /// <summary>
        ///   Contains the property name being viewed and the property 
        ///   of the delegation object.
        /// </summary>
        protected string PropertyName { get; private set; }

        /// <summary>
        /// Contains the state of the data.
        /// </summary>
        protected IPropertyAggregator PropertyAggregator { get; private set; }

        /// <summary>
        /// Data being viewed.
        /// </summary>
        protected object PropertyObject { get; set; }

        /// <summary>
        /// Provides the player context.
        /// </summary>
        protected IPlayerContext Context => (ValueDelegator as IPlayerContextual)?.PlayerContext;

        /// <summary>
        /// Creates the aggregator lazily on first use instead of in the constructor, so the
        /// abstract CreateNewAggregator is never called before the derived class has finished
        /// constructing.
        /// </summary>
        private void CheckPropertyData()
        {
            // A fresh one, since these have not been cleaned up correctly in the past
            var needsAggregator = PropertyAggregator == null && !_checkAggregatorOnce;
            // The flag keeps a subclass that returns null from being asked again, so those view
            // models stay in PropertyObject mode for their whole life.
            if (needsAggregator)
            {
                _checkAggregatorOnce = true;
                PropertyAggregator = CreateNewAggregator();
                if (PropertyAggregator != null)
                {
                    // Aggregator change events drive both directions: ChangeModel pushes the
                    // user's edit to the source and ChangeView refreshes the bound control.
                    PropertyAggregator.PropertyChanged += ModelChangedNotify;
                }
            }
        }
        private bool _checkAggregatorOnce = false;

        #region IPropertyViewModel Members

        /// <summary>
        /// Pull the value from the properties collection via a function.
        /// </summary>
        /// <param name="propSpec"> collection that holds the desired behavior</param>
        /// <param name="propertyName"> name of the property to use.</param>
        /// <param name="valueDelegator">  Hook for get/set value.</param>
        /// <remarks>
        /// The updatePropertyFunc property is intended to perform a necessary deep interaction with the 
        /// original object if one is needed (to accomplish the required update on the application side)
        /// to reflect changes made by this control.
        /// </remarks>
        public void SetProperty(IPropertySpecCollection propSpec, string propertyName, IValueDelegator valueDelegator)
        {
            // Must run before the fields below are assigned, so the aggregator is already
            // subscribed when UpdateFromSource pulls the first value.
            CheckPropertyData();

            PropertySpec = propSpec;
            PropertyName = propertyName;
            ValueDelegator = valueDelegator;
            
            // Assigning the spec, name and delegator does not refresh anything by itself; this
            // call loads the current value into the view.
            UpdateFromSource();
        }

        private bool HavePropertyDetails
        {
            get
            {
                CheckPropertyData();
                // Both the spec and a non-empty name are required; without them updates and pushes
                // do nothing, for example before SetProperty or after Cleanup.
                return PropertySpec != null && !string.IsNullOrEmpty(PropertyName);
            }
        }

        /// <summary>
        /// When there is more than one element selected, an aggregator will
        /// be used which must be updated from the source data.
        /// </summary>
        /// <remarks>
        /// When viewing multiple, all the aggregator has to do is pass its own
        /// data to the view.
        /// </remarks>
        public void UpdateFromSource()
        {
            try
            {
                if (HavePropertyDetails)
                {
                    var data = PropertySpec.GetValue(PropertyName);
                    if (PropertyAggregator != null)
                    {
                        // The source value is expected to be an aggregator of the matching type;
                        // anything else reaches Update as null, and the shown aggregators then
                        // leave their state unchanged.
                        PropertyAggregator.Update(data as IPropertyAggregator);
                    }
                    else
                    {
                        PropertyObject = data;
                        UpdateView();
                    }
                    // The aggregator path only raises ChangeView when the value differs from its
                    // default, so the first load forces one UpdateView to fill the label and text
                    // anyway.
                    if(_firstUpdate)
                    {
                        // for properties that may not have been initialized to valid value
                        _firstUpdate = false;
                        UpdateView();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so one failing property does not break the rest
                // of the panel refresh.
                Logger.Error("Exception updating the view.", ex);
            }
        }

        /// <summary>
        /// Change to the view should be pushed to the source data.
        /// </summary>
        public void PushToSource()
        {
            if (HavePropertyDetails)
            {
                // In aggregator mode the aggregator object itself is written back, not a plain
                // value; PropertyObject is used only when no aggregator exists.
                var newProp = PropertyAggregator ?? PropertyObject;
                PropertySpec.SetValue(PropertyName, newProp);
            }
        }

        #endregion

        /// <summary>
        /// Raised by the aggregator, so in aggregator mode this is the only path by which user
        /// edits reach the source.
        /// </summary>
        private void ModelChangedNotify(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //model changed, if direction from control, a change from the user
            if (e.PropertyName.Equals(nameof(PropertyAggregator.ChangeModel)))
            {
                PushToSource();
            }
            else if (e.PropertyName.Equals(nameof(PropertyAggregator.ChangeView)))
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Implementors perform any work to the bound control, and thus subclasses
        /// should always call this base.UpdateView somewhere in the override.
        /// </summary>
        protected virtual void UpdateView()
        {
            // Clearing the flag here also stops the extra first-update refresh once a subclass has
            // already drawn the view.
            _firstUpdate = false;
        }

        public static Action<string> ParseError { get; set; }
        private bool _firstUpdate = true;
        #region cleanup

        /// <summary>
        /// Called to perform any necessary work to remove references and release 
        /// resources so that the model may be destructed.
        /// </summary>
        public override void Cleanup()
        {
            if (PropertyAggregator != null)
            {
                // Unsubscribes before the reference is cleared, so the aggregator keeps no handler
                // pointing back at this view model.
                PropertyAggregator.PropertyChanged -= ModelChangedNotify;
            }
            PropertySpec = null;
            ValueDelegator = null;
            PropertyName = null;
            PropertyAggregator = null;
            PropertyObject = null;
            base.Cleanup();
        }

        #endregion

        #region data validation

        /// <summary>
        ///  Test special cases, such as empty or set within specific range of int
        /// </summary>
        /// <param name="testValue">testValue is string that represents int</param>
        /// <param name="min">int.min if min is not important</param>
        /// <param name="max">int.max if max is not important</param>
        /// <param name="updateString">output with double back to text, may be no-op if unparseable</param>
        /// <param name="testVal">the actual int value if result is true</param>
        /// <returns>true if parsed and within range</returns>
        protected static bool TestIntValue(string testValue, int min, int max, out string updateString,
            out int testVal)
        {
            // Empty or null input returns false without calling ParseError, so clearing a field is
            // not reported as an error.
            updateString = string.Empty;
            testVal = 0;
            bool good = false;
            if (!string.IsNullOrEmpty(testValue))
            {
                if (int.TryParse(testValue, out var viewValue))
                {
                    // testVal holds the parsed number even when it is out of range, while
                    // updateString stays empty; for example "150" with max 100 gives testVal 150
                    // and returns false.
                    testVal = viewValue;
                    if (viewValue >= min && viewValue <= max)
                    {
                        updateString = viewValue.ToString();
                        good = true;
                    }
                }
                if (!good)
                {
                    ParseError?.Invoke($"Could not parse \"{testValue}\"" +
                                       $" as a int between {min} and {max}.");
                }
            }
            return good;
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of legend settings; a null value in its place means the legend is turned off.
    /// </summary>
    public class ChartLegendInfo
    {
        public ChartOrientation Orientation { get; set; }

        public ChartLegendPlacement Placement { get; set; } = ChartLegendPlacement.MiddleRight;

        public bool Overlap { get; set; }

        public ChartLegendInfo Clone()
        {
            return new ChartLegendInfo
            {
                Orientation = Orientation,
                Placement = Placement,
                Overlap = Overlap,
            };
        }

        /// <summary>
        /// Compares every field, so a placement change alone makes two instances unequal even
        /// though ToString looks the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            ChartLegendInfo info = obj as ChartLegendInfo;
            return info != null
                   && Orientation == info.Orientation
                   && Placement == info.Placement
                   && Overlap == info.Overlap;
        }

        public override int GetHashCode()
        {
            return ZalvaTro.Base.HashHelper.GetHashCode(Orientation, Placement, Overlap);
        }

        public override string ToString()
        {
            return $"Legend: {Orientation}, {Placement}";
        }
    }
}
