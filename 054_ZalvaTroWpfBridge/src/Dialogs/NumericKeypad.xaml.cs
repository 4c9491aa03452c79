/*
 * Forwards the keypad's button clicks to a view model that the control creates for itself and also
 * sets as its data context, so markup bindings and callers reading ViewModel share one instance.
 */
namespace ZalvaTro.WpfBridge.Dialogs {

	using System.Windows.Controls;

	#region Public classes

	/// <summary>
	/// Interaction logic for NumericKeypad.xaml
	/// </summary>
	public partial class NumericKeypad
		: UserControl {

		#region Construction

		public NumericKeypad ( )
		{
			this.InitializeComponent();
			this.DataContext = this._viewModel;
		}

		#endregion

		#region Private Event Handling

		private void DigitButton_Click ( object sender, System.Windows.RoutedEventArgs e )
		{
			var button = (System.Windows.FrameworkElement) e.Source;
			// Each digit button must carry its digit in Tag; the Tag's string form is what the
			// view model receives as the pressed digit.
			var buttonStr = button.Tag.ToString()!;
			this._viewModel.SendDigitClick(buttonStr);
		}

		private void OKButton_Click ( object sender, System.Windows.RoutedEventArgs e )
		{
			this._viewModel.SendOkClick();
		}

		private void CancelButton_Click ( object sender, System.Windows.RoutedEventArgs e )
		{
			this._viewModel.SendCancelClick();
		}

		#endregion

		#region Public properties

		public NumericKeypadViewModel ViewModel {
			get {
				return this._viewModel;
			}
		}

		#endregion

		#region Private variables

		private readonly NumericKeypadViewModel _viewModel = new NumericKeypadViewModel();

		#endregion

	} // end class

	#endregion

} // end namespace
