/*
 * Manages a set of variable filters in which each variable name sits either in VariableNames, the
 * names still available, or in FilterItems, the names already filtered. AddFilter and
 * AddFilterItem move a name from the available list into a new filter. DeleteFilter moves it back,
 * and ClearFilters does that for every filter. LoadVariableNames fills the available list, and
 * SelectedVariableName decides whether AddFilterCommand can run.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.Variables
{
    public class FilterItem
    {
        public FilterItem(string filterName, string filterValue)
        {
            FilterName = filterName;
            FilterValue = filterValue;
        }
        public string FilterName { get; }
        public string FilterValue { get; set; }
    }

    public class VariablesFilterViewModel : MvvmViewModelBase
    {

        /// <summary>
        /// Computed on each read, and it raises no change notification of its own.
        /// </summary>
        public bool HasVariables => VariableNames.Any() || FilterItems.Any();

        private IRelayCommand _deleteFilterCommand;
        private IRelayCommand _addFilterCommand;
        private string _selectedVariableName;
        private FilterItem _selectedFilter;

        public string SelectedVariableName
        {
            get => _selectedVariableName;
            set
            {
                // Only a real change re-queries the command, so the add action tracks whether a
                // name is chosen.
                if (SetProperty(ref _selectedVariableName, value, nameof(SelectedVariableName)))
                {
                    AddFilterCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public FilterItem SelectedFilter
        {
            get => _selectedFilter;
            set => SetProperty(ref _selectedFilter, value, nameof(SelectedFilter));
        }

        public ObservableCollection<string> VariableNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<FilterItem> FilterItems { get; } = new ObservableCollection<FilterItem>();

        public IRelayCommand AddFilterCommand => _addFilterCommand ?? (_addFilterCommand = new RelayCommand(AddFilter, CanAddFilter));

        public IRelayCommand DeleteFilterCommand => _deleteFilterCommand ?? (_deleteFilterCommand = new RelayCommand<string>(DeleteFilter));

        /// <summary>
        /// The new filter starts with an empty value. Clearing SelectedVariableName afterwards
        /// disables the command until another name is picked.
        /// </summary>
        private void AddFilter()
        {
            FilterItems.Add(new FilterItem(SelectedVariableName, ""));
            VariableNames.Remove(SelectedVariableName);
            SelectedVariableName = null;
        }

        public bool CanAddFilter()
        {
            return !string.IsNullOrWhiteSpace(SelectedVariableName);
        }

        private void DeleteFilter(string filterName)
        {
            if (!string.IsNullOrWhiteSpace(filterName))
            {
                // Matches the name exactly and removes only the first match. The name is appended
                // to the end of VariableNames, not restored to its old position.
                var filterToDelete = FilterItems.FirstOrDefault(x => x.FilterName == filterName);
                if (filterToDelete != null)
                {
                    FilterItems.Remove(filterToDelete);
                    VariableNames.Add(filterToDelete.FilterName);
                }
            }
        }

        /// <summary>
        /// Unlike AddFilter, this takes a value and does not need the name to be in VariableNames;
        /// Remove does nothing if the name is absent.
        /// </summary>
        public void AddFilterItem(string name, string value)
        {
            var newFilter = new FilterItem(name, value);
            FilterItems.Add(newFilter);
            VariableNames.Remove(newFilter.FilterName);
        }

        public void ClearFilters()
        {
            // ToList snapshots the names because DeleteFilter removes items from FilterItems
            // during the loop.
            foreach (var name in FilterItems.Select(x => x.FilterName).ToList())
            {
                DeleteFilter(name);
            }

            SelectedFilter = null;
        }

        public void LoadVariableNames(IEnumerable<string> varNames)
        {
            // Replaces the available names but leaves FilterItems untouched.
            VariableNames.Clear();
            foreach (var var in varNames)
            {
                VariableNames.Add(var);
            }
        }
    }
}
