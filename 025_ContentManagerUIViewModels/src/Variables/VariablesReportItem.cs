/*
 * Wraps one VariableDefinition as a checkable row for the variables report. It copies the
 * definition's name, value and resource flag, and adds a display location.
 */
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.ContentManagerShared.Conditions;

namespace ContentManager.UI.ViewModels.Variables
{
    public class VariablesReportItem : MvvmViewModelBase
    {
        public VariablesReportItem(VariableDefinition variableDefinition)
        {
            // IsValueSelected starts true while IsSelected starts false, so no row is picked until
            // the user checks it.
            _isValueSelected = true;
            this.Name = variableDefinition.Name;
            this.Value = variableDefinition.Value;

            // A database-settings location shows a localized label. Any other location shows its
            // name, or an empty string when the location or its name is null.
            string location = variableDefinition.Location is DatabaseSettings ? Strings.Location_Database_Settings : variableDefinition?.Location?.Name ?? string.Empty;

            this.Location = location;
            this.IsFromResource = variableDefinition.IsFromResource;
        }

        public string Name { get; }

        public string Value { get; }

        public string Location { get; }

        public bool IsFromResource { get; }

        /// <summary>
        /// Read by AddReportingVariablesViewModel.SelectedVariables to choose which names to
        /// return.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value, nameof(IsSelected));
            }
        }
        private bool _isSelected;

        public bool IsValueSelected
        {
            get { return _isValueSelected; }
            set
            {
                SetProperty(ref _isValueSelected, value, nameof(IsValueSelected));
            }
        }

        private bool _isValueSelected;
    }
}
