using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.Shared.Settings;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Labels;
using static Logging;

namespace ContentManager.UI.ViewModels.Cloud.Devices
{
	/// <summary>
	/// View model for displaying a list of labels.
	/// The list of labels should contain all the labels which the user can set on the current device,
	/// and their available values.
	/// </summary>
	public class LabelListViewModel : MvvmViewModelBase
	{
		private String _statusText;
		private String _searchString;
		private Boolean _searchBoxEnabled;

		private readonly CloudAccessSettings _cloudSettings;
		private readonly List<LabelDefinition> _labels = new List<LabelDefinition>();


		/// <summary>
		/// Get the collection of ViewModels with possible variables.
		/// </summary>
		public ObservableCollection<LabelViewModel> VariableViewModels { get; } = new ObservableCollection<LabelViewModel>();

		private Boolean _isVisible = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="LabelListViewModel"/> class.
		/// </summary>
		public LabelListViewModel(CloudAccessSettings cloudSettings)
		{
			_cloudSettings = cloudSettings ?? throw new ArgumentNullException(nameof(cloudSettings));
			ApplyCommand = new RelayCommand(Apply);
			ClearAllCommand = new RelayCommand(ClearAllExec);
			// Clear Search is enabled only while the search text is non-empty; SetSearchString
			// refreshes this state on every change.
			ClearSearchCommand = new RelayCommand(ClearSearch, CanClearSearch);
		}

		/// <summary>
		/// Returns true if status message is not empty.
		/// </summary>
		public Boolean HasStatus { get { return !String.IsNullOrWhiteSpace(StatusText); } }

		/// <summary>
		/// The error message or success message text.
		/// </summary>
		public String StatusText
		{
			get
			{
				return _statusText;
			}
			set
			{
				if (value != _statusText)
				{
					_statusText = value;
					OnPropertyChanged(nameof(StatusText));
					OnPropertyChanged(nameof(HasStatus));
				}
			}
		}

		/// <summary>
		/// Gets if this view model's view should be printed.
		/// </summary>
		public Boolean IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				SetProperty(ref _isVisible, value);
			}
		}

		/// <summary>
		/// The search string.
		/// </summary>
		public String SearchString
		{
			get
			{
				return _searchString;
			}
			set
			{
				SetSearchString(value, true);
			}
		}



		/// <inheritdoc/>
		public override void Cleanup()
		{
			base.Cleanup();

			// Each label view model unhooks its handlers from its values here.
			foreach (var viewModel in VariableViewModels)
			{
				viewModel.Cleanup();
			}
		}

		private void SetSearchString(String value, Boolean notifyListeners)
		{
			if (value != _searchString)
			{
				_searchString = value;
				OnPropertyChanged(nameof(SearchString));
				OnPropertyChanged(nameof(SearchIsEmpty));
				if (notifyListeners)
				{
					// A search is requested only for text of three or more characters or for empty
					// text. For example, "ab" updates the property without searching, "abc"
					// searches, and clearing back to "" searches again.
					if (value.Length >= 3 || value.Length == 0)
					{
						OnSearchRequested();
					}
				}
				// Keeps the Clear Search button in step with the new text.
				ClearSearchCommand.NotifyCanExecuteChanged();
			}
		}

		/// <summary>
		/// Gets if <see cref="SearchString"/> is empty.
		/// </summary>
		public Boolean SearchIsEmpty { get { return String.IsNullOrEmpty(SearchString); } }

		/// <summary>
		/// Gets/sets if the search options boxes are enabled.
		/// </summary>
		public Boolean SearchBoxEnabled
		{
			get { return _searchBoxEnabled; }
			private set
			{
				SetProperty(ref _searchBoxEnabled, value);
			}
		}

		private Boolean CanClearSearch()
		{
			return !string.IsNullOrEmpty(SearchString);
		}

		private void ClearSearch()
		{
			SearchString = string.Empty;
		}



		/// <summary>
		/// Load label definitions if <see cref="_labels"/> is empty.
		/// </summary>
		public async Task<String> EnsureLabelDefinitionsLoaded(CancellationToken cancelToken)
		{
			// Null means success; otherwise this holds the exception message. A second call after
			// a successful load returns at once without another request.
			String errorMessage = null;
			// Check if already called.
			if (_labels.Count > 0)
			{
				return errorMessage;
			}
			try
			{
				IEnumerable<LabelDefinition> definitions = await CloudClientFactory.CreateLabelsClient(_cloudSettings.BaseUrl, _cloudSettings.TokenContainer, _cloudSettings.CompanyId).GetAllLabelDefinitions(cancelToken);
				foreach (LabelDefinition definition in definitions)
				{
					// Definitions named "Type" are left out of the filter list.
					if (definition.Name == "Type")
					{
						continue;
					}
					_labels.Add(definition);
				}

				// VariableViewModels is bound to the view, so it is filled on the UI thread; the
				// await above may resume elsewhere.
				DispatcherHelper.CheckBeginInvokeOnUI(LoadVariableViewModels);
				// Search stays disabled if loading failed.
				SearchBoxEnabled = true;
			}
			catch (Exception ex)
			{
				// Errors are not rethrown; the message is logged and returned to the caller.
				errorMessage = ex.Message;
				Logger.Error("Unexpected error in EnsureLabelDefinitionsLoaded.", ex);
			}
			return errorMessage;
		}

		/// <summary>
		/// Get the labels for the search.
		/// </summary>
		public Dictionary<String, List<String>> GetSearchLabels()
		{
			var definitions = new Dictionary<String, List<String>>();
			foreach (LabelViewModel labelVm in VariableViewModels)
			{
				// A label with IsSelected maps to an empty list, standing for any value. Otherwise
				// only the ids of selected values are sent, and a label with none selected is
				// omitted. For example, label A selected and label B with only value x selected
				// gives {A: [], B: [x]}.
				if (labelVm.IsSelected)
				{
					 definitions[labelVm.VariableId.ToString()] = new List<String>();
				}
				else
				{
					var values = new List<String>();
					foreach (LabelValueViewModel valueVm in labelVm.PossibleValues)
					{
						if (valueVm.IsSelected)
						{
							values.Add(valueVm.Id.ToString());
						}
					}
					if (values.Count > 0)
					{
						definitions[labelVm.VariableId.ToString()] = values;
					}
				}
			}
			return definitions;
		}

		/// <summary>
		/// This event is raised when the Apply button is clicked.
		/// </summary>
		public event EventHandler SearchRequested;

		private void OnSearchRequested()
		{
			SearchRequested?.Invoke(this, EventArgs.Empty);
		}

		private void ClearAllExec()
		{
			ClearAllLabels();
			// Searches again so results reflect the cleared filters.
			OnSearchRequested();
		}

		private void ClearAllLabels()
		{
			foreach (var labelViewModel in VariableViewModels)
			{
				labelViewModel.ClearAll();
			}
		}

		/// <summary>
		/// Clears all the settings of <see cref="LabelListViewModel"/>.
		/// </summary>
		public void ClearLabelsAndSearchString()
		{
			ClearAllLabels();
			// Passing false clears the text without raising SearchRequested.
			SetSearchString(string.Empty, false);
		}

		private void Apply()
		{
			OnSearchRequested();
		}

		private void LoadVariableViewModels()
		{
			foreach (var variable in _labels)
			{
				var possibleValues = new List<(Guid Id, String Value)>();

				foreach (var value in variable.Values)
				{
					possibleValues.Add((value.Id, value.DefinitionValue));
				}
				var viewModel = new LabelViewModel(variable.Id, variable.Name, possibleValues);
				VariableViewModels.Add(viewModel);
			}
		}

		/// <summary>
		/// A command that aplies the set labels.
		/// </summary>
		public RelayCommand ApplyCommand { get; }

		/// <summary>
		/// A command that clears all selected labels.
		/// </summary>
		public RelayCommand ClearAllCommand { get; }

		/// <summary>
		/// A command that clears the search string.
		/// </summary>
		public RelayCommand ClearSearchCommand { get; }
	}
}
