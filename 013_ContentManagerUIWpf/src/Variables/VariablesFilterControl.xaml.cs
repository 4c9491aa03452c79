using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Variables
{
	/// <summary>
	/// Interaction logic for VariablesFilterControl.xaml
	/// </summary>
	public partial class VariablesFilterControl : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VariablesFilterControl"/> class.
		/// </summary>
		public VariablesFilterControl()
		{
			InitializeComponent();
		}
	}
}
