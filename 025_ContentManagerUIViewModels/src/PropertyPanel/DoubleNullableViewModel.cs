/*
 * Binds a textbox to a nullable double property on one or more selected elements. The
 * DoubleNullableAggregator from CreateNewAggregator holds the value and whether every selected
 * element agrees on it. The Text getter and setter convert between that state and a string. Typed
 * values go through the aggregator's ViewValue setter, which reports the edit through PartChanged.
 * When the source changes, the base class calls UpdateView, which refreshes Label, Text and
 * AllSelectedEqual.
 */
using System;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the viewmodel for a textbox of a nullable double for a bound
    /// object property.
    /// </summary>
    public class DoubleNullableViewModel : BasePropertyViewModel
    {
        /// <summary>
        /// Overridden - Called to create the supporting property aggregator object,
        /// if any.
        /// </summary>
        /// <returns>a new nullable double aggregator</returns>
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return new DoubleNullableAggregator();
        }

        /// <summary>
        /// Represents the text string property displayed and entered by the control.
        /// </summary>
        public string Text
        {
            get
            {
                var text = string.Empty;
                if (PropertyAggregator is DoubleNullableAggregator dacc)
                {
                    // An empty string stands for both "no value" and "selection disagrees", so a
                    // mixed selection shows a blank box rather than any one element's value.
                    if (!dacc.ViewValue.HasValue || dacc.AllSelectedHaveEqualValue == false)
                    {
                        return string.Empty;
                    }
                    text = dacc.ViewValue.Value.ToString(I18n.InvariantCulture);
                }
                return text;
            }

            set
            {
                if (PropertyAggregator is DoubleNullableAggregator dacc)
                {
                    // This is read before assigning because the ViewValue setter always sets
                    // AllSelectedHaveEqualValue to true. For example, typing "3" over a mixed
                    // selection flips it from false to true, and the comparison below then raises
                    // AllSelectedEqual.
                    var wasAllSelectedEqual = dacc.AllSelectedHaveEqualValue;
                    // Whitespace-only input counts as empty and clears the value to null.
                    var testValue = value.Trim();
                    if (string.IsNullOrEmpty(testValue))
                    {
                        dacc.ViewValue = null;
                    }
                    else
                    {
                        // always use english decimal format
                        if (double.TryParse(testValue, System.Globalization.NumberStyles.Float, I18n.InvariantCulture, 
                            out double viewValue))
                        {
                           dacc.ViewValue = viewValue;
                        }
                        else
                        {
                            // A parse failure leaves the aggregator untouched. ParseError is
                            // static, so it is shared by every BasePropertyViewModel, and it may
                            // be unset.
                            ParseError?.Invoke("Could not parse \"" + value + "\" as a double.");
                        }
                    }
                    if (wasAllSelectedEqual != dacc.AllSelectedHaveEqualValue)
                    {
                        OnPropertyChanged(nameof(AllSelectedEqual));
                    }
                    // Text is raised even when nothing changed, so the box redraws with the
                    // getter's formatted value instead of the raw typed text.
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        public bool AllSelectedEqual
        {
            get
            {
                bool allSelectedEqual = true;
                // With no DoubleNullableAggregator, such as after Cleanup clears it, the field
                // reports agreement.
                if (PropertyAggregator is DoubleNullableAggregator dacc)
                {
                    allSelectedEqual = dacc.AllSelectedHaveEqualValue;
                }
                return allSelectedEqual;
            }
        }

        private string _label;

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        protected override void UpdateView()
        {
            // Without an aggregator only base.UpdateView runs, which still clears the first-update
            // flag.
            if (PropertyAggregator is DoubleNullableAggregator dacc)
            {
                var spec = PropertySpec?.PropertySpecByName(PropertyName);
                Label = spec?.Description;
                if (string.IsNullOrEmpty(Label))
                {
                    Label = "        ";
                }
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(AllSelectedEqual));
            }
            base.UpdateView();
        }
    }
}
