using System.Drawing;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the color that is pass to the view or returned from the color picker.
    /// </summary>
    /// <remarks>
    /// A second property on the class lets the view check if the current value displayed is
    /// valid for each one.
    /// </remarks>
    public class ColorAggregator : BaseAggregator
    {
        /// <summary>
        /// Set when multiple items are selected and they do not share the same color value.
        /// </summary>
        public bool AllSelectedHaveEqualValue { get; private set; }

        private Color _viewColor;

        /// <summary>
        /// Represents the current color selection.
        /// </summary>
        public Color ViewColor
        {
            get => _viewColor;
            private set
            {
                // Any user pick while the selection is mixed counts as a change, even when it
                // matches the color last shown, because it now applies one color to all.
                bool changed = AllSelectedHaveEqualValue ==false || !_viewColor.Equals(value);
                // Once the user sets a color it applies to every selected element, so the mixed
                // state ends.
                AllSelectedHaveEqualValue = true; // must have been true for the comparison above, so now uncovered.
                _viewColor = value;
                if (changed)
                {
                    // Pushes a user edit out; the Update methods below set the field directly and
                    // signal ChangeView instead.
                    PartChanged();
                }
            }
        }

        /// <summary>
        /// Converter used on the set.
        /// </summary>
        public System.Windows.Media.Color ViewMediaColor
        {
            get
            {
                return ColorUtil.Convert(_viewColor);
            }
            set
            {
                ViewColor = ColorUtil.Convert(value);
            }
        }

        /// <summary>
        /// Initializes the default instance.
        /// </summary>
        public ColorAggregator()
            : this(Color.Transparent)
        {
        }

        /// <summary>
        /// Initializes the overloaded instance.
        /// </summary>
        /// <param name="val">color value</param>
        /// <param name="allSelectedAreEqual">whether the property of every element is the same</param>
        public ColorAggregator(Color val, bool allSelectedAreEqual = true)
        {
            _viewColor = val;
            AllSelectedHaveEqualValue = allSelectedAreEqual;
        }

        /// <summary>
        /// Overridden - pass values from another color aggregator.
        /// </summary>
        /// <param name="newValue">such as another ColorAggregator</param>
        public override void Update(IPropertyAggregator newValue)
        {
            if (newValue is ColorAggregator ta)
            {
                Update(ta._viewColor, ta.AllSelectedHaveEqualValue);
            }
        }

        /// <summary>
        /// Apply an explicit update to the colors.
        /// </summary>
        /// <param name="cr">color value</param>
        /// <param name="equal">whether the property of every element is the same</param>
        public void Update(Color cr, bool equal)
        {
            // Marks the change as coming from the source, so raising ChangeView does not echo it
            // back as a user edit.
            UpdatingFromSourceSoNoSignalViewChange = true;
            bool changed = ! IsSame(cr, equal);
            AllSelectedHaveEqualValue = equal;
            _viewColor = cr;
            if (changed)
            {
                ChangeView = true;
            }
            UpdatingFromSourceSoNoSignalViewChange = false;
        }

        /// <summary>
        /// Aggregates the data so it is ignored if this property is the same as all other selected 
        /// elements.
        /// </summary>
        /// <param name="combineObject">such as another ColorAggregator</param>
        public override void Aggregate(IPropertyAggregator combineObject)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            // Merges one more selected element: any difference in color or in mixed state marks
            // the whole selection as mixed.
            if(combineObject is ColorAggregator sa && !IsSame(sa))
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
        /// <param name="ctrlVal">value from control sans local potential equal issue</param>
        /// <returns>color numeric value</returns>
        public Color JoinForControl(Color ctrlVal)
        {
            //Only the value when all is true
            if (!AllSelectedHaveEqualValue)
            {
                // While the selection is mixed, the control's own value wins because the stored
                // color stands for no real element.
                return ctrlVal;
            }
            return _viewColor;
        }

        private bool IsSame(ColorAggregator agg)
        {
            return IsSame(agg._viewColor, agg.AllSelectedHaveEqualValue);
        }

        /// <summary>
        /// Two mixed states count as equal whatever colors they hold; colors are compared only when
        /// both sides share one value.
        /// </summary>
        private bool IsSame(Color cr, bool equal)
        {
            var changed = !(AllSelectedHaveEqualValue == equal);
            if (!changed && AllSelectedHaveEqualValue)
            {
                changed = !_viewColor.Equals(cr);
            }
            return !changed;
        }

    }
}
