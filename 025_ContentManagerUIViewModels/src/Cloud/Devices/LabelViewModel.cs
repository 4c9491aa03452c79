using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Devices
{
    /// <summary>
    /// View model for selecting the labeler of a device.
    /// </summary>
    public class LabelViewModel : MvvmViewModelBase
	{
		public Boolean IsMultiSelect { get; } = true;

		private readonly List<LabelValueViewModel> _possibleValues = new List<LabelValueViewModel>();

        private Boolean _isSelected;

		public LabelViewModel(Guid labelId, String labelName, IEnumerable<(Guid Id, String Value)> possibleValues)
		{
			VariableId = labelId;
			VariableName = labelName;

			IsSelectedCommand = new RelayCommand(SetSelected);
			IsEnabled = true;
			foreach (LabelValueViewModel vm in GetPossibleValuesData(possibleValues))
			{
				_possibleValues.Add(vm);
				vm.PropertyChanged += LabelValue_PropertyChanged;
			}
		}

		/// <summary>
		/// Deselecting a single value clears the label's all-selected flag. SetProperty is called
		/// directly, bypassing the IsSelected setter, so the other values keep their selection.
		/// </summary>
		private void LabelValue_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(LabelValueViewModel.IsSelected))
			{
				var vm = (LabelValueViewModel)sender;
				if (IsSelected && !vm.IsSelected)
				{
					SetProperty(ref _isSelected, false, nameof(IsSelected));
				}
			}
		}

		/// <summary>
		/// Gets if sending is allowed.
		/// </summary>
		public Boolean IsEnabled { get; }

		/// <summary>
		/// Get or set if the current device is should have any value from this variable.
		/// </summary>
		public Boolean IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// The label's flag is pushed to every value, but only when the flag actually
				// changes.
				if (SetProperty(ref _isSelected, value))
				{
					foreach (LabelValueViewModel viewModel in _possibleValues)
					{
						viewModel.IsSelected = _isSelected;
					}
				}
			}
		}

		/// <summary>
		/// Set the <see cref="IsSelected"/> value to false. 
		/// </summary>
		public void ClearAll()
		{
			// When the label is selected, the setter clears every value. Otherwise setting false
			// would change nothing, so each value is cleared directly.
			if (IsSelected)
			{
				IsSelected = false;
			}
			else
			{
				foreach (LabelValueViewModel valueVm in _possibleValues)
				{
					valueVm.IsSelected = false;
				}
			}
		}


		private Boolean HasPossibleValues
		{
			// When a label has no values, ShowListBox is false.
			get { return PossibleValues.Any(); }
		}
		public Guid VariableId { get; }
		public String VariableName { get; }

		/// <summary>
		/// Gets if the possible values listbox should be visible in the view.
		/// </summary>
		public Boolean ShowListBox
		{
			get { return HasPossibleValues; }
		}

		/// <summary>
		/// Get the possible values for the selected label.
		/// </summary>
		public IEnumerable<LabelValueViewModel> PossibleValues
		{
			get { return _possibleValues; }
		}


		public IRelayCommand IsSelectedCommand { get; }

		/// <inheritdoc/>
		public override void Cleanup()
		{
			base.Cleanup();

			// Undoes the subscriptions made in the constructor.
			foreach (LabelValueViewModel vm in _possibleValues)
			{
				vm.PropertyChanged -= LabelValue_PropertyChanged;
			}
		}

		private void SetSelected()
		{

		}

		private static List<LabelValueViewModel> GetPossibleValuesData(IEnumerable<(Guid Id, String Value)> possibleValues)
		{
			var definition = new List<LabelValueViewModel>();
			// Null or empty input gives an empty list.
			if (possibleValues != null && possibleValues.Any())
			{
				var builtinLabels = new List<(Guid Id, String Value)>(possibleValues);
				// Values are shown in String.Compare order, which is culture-sensitive.
				builtinLabels.Sort((value1, value2) => String.Compare(value1.Value, value2.Value));

				foreach ((Guid Id, String Value) value in builtinLabels)
				{
					definition.Add(new LabelValueViewModel(value.Id, value.Value, false));
				}
			}
			return definition;
		}
	}
}
