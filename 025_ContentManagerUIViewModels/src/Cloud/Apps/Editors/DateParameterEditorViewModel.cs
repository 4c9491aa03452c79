/*
 * Date parameter editor that mirrors the parameter's default value as a nullable DateTime. A
 * picked date is written as yyyy-MM-dd text, and loading parses that text back.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class DateParameterEditorViewModel : ParameterEditorViewModelBase
	{
		private DateTime? _selectedDate;

		public DateParameterEditorViewModel(ParameterViewModel viewModel)
			: base(viewModel)
		{
		}

		public DateTime? SelectedDate
		{
			get => _selectedDate;
			set
			{
				if (SetProperty(ref _selectedDate, value))
				{
					SetDefaultValueFromStateWrapped();
				}
			}
		}

		protected override bool CanHaveCustomDefaultValue => true;

		protected override void SetDefaultValueFromState()
			=> ViewModel.DefaultValue.Value = SelectedDate?.ToString("yyyy-MM-dd");

		protected override void SetStateFromDefaultValue()
			=> SelectedDate = DateTime.TryParse(ViewModel.DefaultValue.Value, out var date) ? date : default(DateTime?);
	}
}
