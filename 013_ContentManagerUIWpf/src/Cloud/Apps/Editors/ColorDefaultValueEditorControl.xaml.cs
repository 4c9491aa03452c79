/*
 * Code-behind for the color default-value editor. A button click asks the user for a color and
 * writes it back to the bound view model.
 */
using System.Windows;
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class ColorDefaultValueEditorControl : UserControl
    {
        public ColorDefaultValueEditorControl()
        {
            InitializeComponent();
        }

        private void ColorBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The click does nothing unless the control is bound to a
            // ColorParameterEditorViewModel.
            if (DataContext is not ColorParameterEditorViewModel viewModel)
            {
                return;
            }

            var color = ControlHelper.GetColorFromUser(ColorBtn, viewModel.SelectedColor, "Default Color", viewModel.ViewModel.Settings.UserSettings);

            // A null result leaves SelectedColor unchanged; only a returned color is stored.
            if (color.HasValue)
            {
                viewModel.SelectedColor = color.Value;
            }
        }
    }
}
