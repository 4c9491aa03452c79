/*
 * Color parameter editor that keeps a picked Color in sync with the parameter's default value,
 * which is stored as an HTML color string. Setting SelectedColor writes the string back through
 * the base's wrapped setter and refreshes SelectedBrush. Loading parses the string and falls back
 * to the default Color when conversion throws.
 */
using System.Windows.Media;

using ZalvaTro.UtilWpf.ViewModels;

using static Logging;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class ColorParameterEditorViewModel : ParameterEditorViewModelBase
	{
		private Color _selectedColor;

		public ColorParameterEditorViewModel(ParameterViewModel viewModel)
		 : base(viewModel)
		{
		}

		public Color SelectedColor
		{
			get => _selectedColor;
			set
			{
				if (SetProperty(ref _selectedColor, value))
				{
					SetDefaultValueFromStateWrapped();
					OnPropertyChanged(nameof(SelectedBrush));
				}
			}
		}

		/// <summary>
		/// A new brush is built on every read, so a binding gets the current color once the
		/// SelectedBrush change notice is raised.
		/// </summary>
		public Brush SelectedBrush => new SolidColorBrush(SelectedColor);

		protected override bool CanHaveCustomDefaultValue => true;

		protected override void SetDefaultValueFromState()
			=> ViewModel.DefaultValue.Value = ContentManager.Util.ColorTranslator.ToHtml(ColorUtil.Convert(SelectedColor), false);

		protected override void SetStateFromDefaultValue()
		{
			try
			{
				SelectedColor = ColorUtil.Convert(ContentManager.Util.ColorTranslator.FromHtml(ViewModel.DefaultValue.Value!));
			}
			catch (Exception ex)
			{
				Logger.Debug("Error converting color.", ex);
				// Setting the default Color also goes through the setter, so a bad string is
				// rewritten as the default color's HTML form when the value differs.
				SelectedColor = default;
			}
		}
	}
}
