/*
 * Presents an app parameter as a list of key/display pairs and tracks the chosen pair. The
 * constructor builds the list from deployment behaviors or from translated possible values. It
 * then selects the entry matching the current value, or else the marked-up fallback. A selection
 * change notifies views, passes the new key to the activation manager that holds dependent
 * parameters, and reports a parameter value change. Only in edit mode does the selected key become
 * the result string.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps
{
    public class AppDropdownParameterViewModel : AppParameterViewModel, IAppActivationParameter
    {
        private KeyValuePair<string, string> _selectedValue;

        private readonly AppActivationParameterManager<string> _activationParameterManager = new AppActivationParameterManager<string>();
        private readonly List<KeyValuePair<string, string>> _dropDownValues = new List<KeyValuePair<string, string>>();

        #region Construction
        public AppDropdownParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo)
            : base(metaParameter, context, translations, valueInfo, controlInfo)
        {
            // If there are no possible values, the list starts empty instead of failing on a null
            // reference.
            var possibleValues = controlInfo.PossibleValues ?? new List<string>();

            if (controlInfo.DataType == ParameterControlInfo.ParameterDataType.DeploymentMethod)
            {
                // Only behaviors whose value text appears in PossibleValues are kept, in the order
                // All() yields them. The key is the value text and the display is the behavior's
                // Display.
                _dropDownValues.AddRange(DeploymentBehaviorItem.All()
                    .Where(x => possibleValues.Contains(x.Value.ToString()))
                    .Select(x => new KeyValuePair<string, string>(x.Value.ToString(), x.Display)));
            }
            else
            {
                foreach (var possible in possibleValues)
                {
                    // Example: parameter name Speed and value Fast give a lookup key of Speed, a
                    // '\x7F' character, then Fast. The display is that key's default-culture
                    // translation.
                    var key = metaParameter.Name + '\x7F' + possible;
                    var display = translations.GetValue(key, translations.DefaultCulture);
                    _dropDownValues.Add(new KeyValuePair<string, string>(possible, display));
                }
            }

            KeyValuePair<string, string> foundValue = default;
            // A non-null current value wins even if no entry matches it, and the fallback is used
            // only when the current value is null. With no match, the default pair with a null key
            // stays selected.
            if (valueInfo.CurrentValue != null)
            {
                foundValue = _dropDownValues.FirstOrDefault(x => x.Key == valueInfo.CurrentValue);
            }
            else if (valueInfo.FallbackValue != null)
            {
                foundValue = _dropDownValues.FirstOrDefault(x => x.Key == MarkupValue(valueInfo.FallbackValue));
            }

            SelectedValue = foundValue;
        }
        #endregion

        #region Public Properties
        public IEnumerable<KeyValuePair<string, string>> DropDownValues => _dropDownValues;

        public KeyValuePair<string, string> SelectedValue
        {
            get => _selectedValue;
            set
            {
                // Pairs compare by key only, so a pair with the same key and a different display
                // is ignored.
                if (_selectedValue.Key != value.Key)
                {
                    _selectedValue = value;
                    OnPropertyChanged(nameof(SelectedValue));

                    _activationParameterManager.NotifyDependentParameters(value.Key);
                    OnParameterValueChanged();
                }
            }
        }

        public override string StringResultValue
        {
            get
            {
                string result = null;
                if (IsInEditMode)
                {
                    result = SelectedValue.Key;
                }

                return result;
            }
        }
        #endregion

        #region Public Methods
        public void AddDependentParameter(AppParameterViewModel dependentViewModel)
        {
            // The dependent is registered together with its own activation value and the currently
            // selected key.
            _activationParameterManager.AddDependentParameter(dependentViewModel, dependentViewModel.ActivationParameterStringValue, SelectedValue.Key);
        }
        #endregion

        #region Protected Methods
        protected override void ClearValue()
        {
            SelectedValue = _dropDownValues.FirstOrDefault(x => x.Key == MarkupValue(FallbackValue));
            OnPropertyChanged(nameof(SelectedValue));
            IsInEditMode = false;
        }
        #endregion
    }
}
